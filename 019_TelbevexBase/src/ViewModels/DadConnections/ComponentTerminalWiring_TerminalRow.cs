/*
 * Holds one terminal row: its terminal, index, and the wire views drawn to its left and right.
 */
using System.Collections.Generic;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class ComponentTerminalWiring_TerminalRow
{
    public int index;

    public List<DadWire_VM> leftWires;
    public int maxWireCount;
    public List<DadWire_VM> rightWires;
    public XObj term;
}
