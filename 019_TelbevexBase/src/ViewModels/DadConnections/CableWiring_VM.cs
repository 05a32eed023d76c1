/*
 * Turns a connector and its wires into display rows. Each wire yields one row with a connector
 * cell and two wire views, one per side, built from that wire's low-level wiring records. The
 * first and last rows are then flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.DadConnections;

public class CableWiring_VM : DadBase_VM
{
    public List<XObj> wires { get; set; }
    public List<Tuple<DadBase_VM, DadWire_VM, DadWire_VM>> cable_and_wiring { get; set; }

    public CableWiring_VM(XObj connector) : base(connector)
    {
    }

    public CableWiring_VM(XObj connector, List<XObj> wires, List<XLowLevelConn> wiring) : base(connector)
    {
        d = connector.D;
        this.wires = wires;

        cable_and_wiring = [];
        // Returning here leaves the list empty, which also guards the [0] and Count - 1 indexing
        // below.
        if (wires == null || wires.Count == 0)
            return;

        var firstCableSide = true;

        foreach (var wire in wires)
        {
            // The record with Side 1 feeds the first view; the first record with any other side
            // value feeds the second.
            var a = wiring.FirstOrDefault(q => q.ConnectorWire_id == wire.id && q.Side == 1);
            var c = new DadWire_VM(wire, a) { ShowVerticalSheathBar = true };
            var b = wiring.FirstOrDefault(q => q.ConnectorWire_id == wire.id && q.Side != 1);
            var e = new DadWire_VM(wire, b) { ShowVerticalSheathBar = true };

            // Every row gets its own connector cell in column 3, but only the first one is
            // visible, so the label shows once.
            cable_and_wiring.Add(new Tuple<DadBase_VM, DadWire_VM, DadWire_VM>(new DadBase_VM(connector)
            {
                isVisible = firstCableSide,
                col = 3
            }, c, e));
            firstCableSide = false;
        }

        // With a single wire, the same pair gets both the first and last flags.
        cable_and_wiring[0].Item2.IsFirstWire = true;
        cable_and_wiring[0].Item3.IsFirstWire = true;

        cable_and_wiring[cable_and_wiring.Count - 1].Item2.IsLastWire = true;
        cable_and_wiring[cable_and_wiring.Count - 1].Item3.IsLastWire = true;
    }
}
