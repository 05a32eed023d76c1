/*
 * Describes one cable block: a connector cell plus the components at its two ends, taken from the
 * high-level connections in list order.
 */
using System.Collections.Generic;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class DadCableBlockDiagram_VM
{
    public DadBase_VM connector { get; set; }
    private List<XHighLevelConn> conns { get; set; }

    public DadBase_VM comp_left { get; set; }
    public DadBase_VM comp_right { get; set; }

    public DadCableBlockDiagram_VM()
    {
    }

    public DadCableBlockDiagram_VM(XObj connector, List<XHighLevelConn> conns)
    {
        this.connector = new DadBase_VM(connector);
        this.conns = conns;


        // Only an exact pair fills comp_left and comp_right; null, empty or longer lists leave
        // both null.
        if (conns is not { Count: 2 })
            return;

        // The XHighLevelConn constructor sets no d, so the component description is copied in
        // here.
        comp_left = new DadBase_VM(conns[0]) { d = conns[0].Component_Description };
        comp_right = new DadBase_VM(conns[1]) { d = conns[1].Component_Description };
    }
}
