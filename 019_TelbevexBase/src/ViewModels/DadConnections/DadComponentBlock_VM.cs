/*
 * Splits a component's high-level connections into a left side and a right side. Within each side
 * it groups them by the opposite component they reach, in order of first appearance.
 */
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class DadComponentBlock_VM
{
    public XObj xo { get; set; }

    public List<ComponentBlock_OppositeComponent> leftSide { get; set; }
    public List<ComponentBlock_OppositeComponent> rightSide { get; set; }

    public DadComponentBlock_VM()
    {
    }

    public DadComponentBlock_VM(XObj xo, List<XHighLevelConn> block)
    {
        this.xo = xo;

        leftSide = [];
        rightSide = [];

        // A null block still leaves both sides as empty lists.
        if (block == null)
            return;

        foreach (var hlc in block)
            if (hlc.Side == 0)
                AddHlc(rightSide, hlc);
            else
                AddHlc(leftSide, hlc);
    }

    private void AddHlc(List<ComponentBlock_OppositeComponent> side, XHighLevelConn hlc)
    {
        // Finds an existing group by opposite component id and creates one only on first sight, so
        // each id appears once per side.
        var a = side.FirstOrDefault(q => q.id == hlc.OppositeComponent_id);
        if (a == null)
        {
            a = new ComponentBlock_OppositeComponent(hlc.OppositeComponent_id, hlc.OppositeComponent_Description);
            side.Add(a);
        }

        a.cables.Add(hlc);
    }
}
