using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class DadBase_VM
{
    /// <summary>
    /// Data string
    /// </summary>
    public string d { get; set; }

    public object xo { get; set; }
    public int col { get; set; }
    public int row { get; set; }
    public int colspan { get; set; } = 1;
    public int rowspan { get; set; } = 1;

    /// <summary>
    /// [!!] This property will determine whether or not this
    /// diagram brick can be seen or not
    /// </summary>
    public bool isVisible { get; set; } = true;

    /// <summary>
    /// d takes xo.D, or null when xo is null.
    /// </summary>
    public DadBase_VM(XObj xo)
    {
        this.xo = xo;
        d = xo?.D;
    }

    /// <summary>
    /// d is left unset here; callers assign it.
    /// </summary>
    public DadBase_VM(XHighLevelConn xo)
    {
        this.xo = xo;
    }
}
