/*
 * Holds a cable's description, id and grid span between two terminal rows; ReturnDadBaseVM turns
 * the id and description into a diagram cell.
 */
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class ComponentTerminalWiring_CableDetails
{
    public string cable_Desc;
    public int cable_id;
    public int colIndex;
    public int rowIndex_Bottom;
    public int rowIndex_Top;

    public DadBase_VM ReturnDadBaseVM()
    {
        return new DadBase_VM(new XObj { id = cable_id, B = 10, D = cable_Desc });
    }
}
