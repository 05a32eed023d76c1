/*
 * Lays out a terminal-by-terminal wiring grid for one component. Connections are wrapped as wire
 * view models, split per terminal into left (Position 1) and right sides, and marked as first or
 * last within their connector. Each terminal then gets a starting row tall enough for its busier
 * side. The row span of every cable on each side is recorded, and each cable is assigned a
 * vertical bar column that does not overlap earlier cables. The column counts tell the view how
 * many bar columns to reserve on each side.
 */
using Telbevex.Base.External;
using Telbevex.Base.Objects.Dad;
using static Telbevex.Base.TelbevexConstants;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;

namespace Telbevex.Base.ViewModels.DadConnections
{
    public class DadComponentTerminalWiring_VM
    {
        public List<XObj>? ConnPnts { get; set; }
        public List<DadWire_VM>? Wiring { get; set; }

        /// <summary>
        /// One entry per distinct cable per side, holding its row span and bar column.
        /// </summary>
        public List<ComponentTerminalWiring_CableDetails> cableDetails_left = new();
        public List<ComponentTerminalWiring_CableDetails> cableDetails_right = new();

        // stores our terminal rows
        public List<ComponentTerminalWiring_TerminalRow> termsAndWiring = new();

        /// <summary>
        /// Number of bar columns needed, which is the highest assigned column index plus one.
        /// </summary>
        public int colsNeededForVBars_Left;
        public int colsNeededForVBars_Right;
        public int colsNeededForJumpers;
        public DadComponentTerminalWiring_VM()
        {
            
        }
        public DadComponentTerminalWiring_VM(List<XObj> connPnts, List<XLowLevelConn> wiring)
        {
            ConnPnts = connPnts;
            Wiring = new List<DadWire_VM>();
            int currRow;
            ComponentTerminalWiring_CableDetails ccd;
            
            //convert low-level connections to wire view models
            foreach(var wire in wiring)
            {
                Wiring.Add(new DadWire_VM(wire));
            }

            foreach(var term in connPnts)
            {
                termsAndWiring.Add(new ComponentTerminalWiring_TerminalRow()
                {
                    term = term,
                    leftWires = Wiring.Where(q => q.llc.Component_ConnPnt_id == term.id && q.llc.Position == 1).ToList(),
                    rightWires = Wiring.Where(q => q.llc.Component_ConnPnt_id == term.id && q.llc.Position != 1).ToList()
                });
            }

            // First and last follow the order of Wiring within each connector; a connector with
            // one wire gets both flags.
            foreach(var wireGroup in Wiring.GroupBy(q=>q.llc.Connector_id))
            {
                var wires = wireGroup.ToList();
                wires[0].IsFirstWire = true;
                wires[wires.Count()-1].IsLastWire = true;
            }

            // Rows start at 2, and each terminal spans max(left, right, 1) rows; for example, 3
            // left and 1 right wires take 3 rows, so the next terminal starts 3 rows lower.
            currRow = 2;
            //determine how tall each row should be
            foreach (var trow in termsAndWiring)
            {
                trow.index = currRow;
                if(trow.leftWires.Count > trow.rightWires.Count)
                {
                    trow.maxWireCount = trow.leftWires.Count;
                }
                else if(trow.rightWires.Count > trow.leftWires.Count)
                {
                    trow.maxWireCount = trow.rightWires.Count;
                }
                else
                {
                    // Equal sides give that count, but a terminal with no wires still takes one
                    // row.
                    trow.maxWireCount = Math.Max(1, trow.leftWires.Count);
                }
                currRow += trow.maxWireCount;
            }

            //determine top and bottom rows for each cable
            foreach (var trow in termsAndWiring)
            {
                // Each wire takes the next row down from the terminal's start. A cable's top is
                // fixed by its first wire and its bottom by its latest one, which assumes
                // terminals are visited in increasing row order.
                currRow = trow.index;
                foreach(var lw in trow.leftWires)
                {
                    ccd = ContainsCable(cableDetails_left, lw.llc.Connector_id);
                    if(ccd == null)
                    {
                        cableDetails_left.Add(new ComponentTerminalWiring_CableDetails { cable_id = lw.llc.Connector_id, cable_Desc = lw.llc.Connector_Description, rowIndex_Bottom = currRow, rowIndex_Top = currRow });
                    }
                    else
                    {
                        ccd.rowIndex_Bottom = currRow;
                    }
                    currRow++;
                }

                currRow = trow.index;
                foreach (var rw in trow.rightWires) 
                {
                    ccd = ContainsCable(cableDetails_right, rw.llc.Connector_id);
                    if (ccd == null)
                    {
                        cableDetails_right.Add(new ComponentTerminalWiring_CableDetails { cable_id = rw.llc.Connector_id, cable_Desc = rw.llc.Connector_Description, rowIndex_Bottom = currRow, rowIndex_Top = currRow });
                    }
                    else
                    {
                        ccd.rowIndex_Bottom = currRow;
                    }
                    currRow++;
                }
            }

            //determine colIndexes for each cable group
            var existingRectsL = new List<RectangleF>();
            foreach (var cable in cableDetails_left)
            {
                // Cables are placed greedily in list order, so an earlier cable keeps the leftmost
                // free column.
                cable.colIndex = GetFirstIndexForRange(existingRectsL, cable.rowIndex_Top, cable.rowIndex_Bottom);
                if(cable.colIndex > colsNeededForVBars_Left)
                {
                    colsNeededForVBars_Left = cable.colIndex;
                }
            }
            colsNeededForVBars_Left++;

            var existingRectsR = new List<RectangleF> ();
            foreach (var cable in cableDetails_right)
            {
                cable.colIndex = GetFirstIndexForRange(existingRectsR, cable.rowIndex_Top, cable.rowIndex_Bottom);
                if (cable.colIndex > colsNeededForVBars_Right)
                {
                    colsNeededForVBars_Right = cable.colIndex;
                }
            }
            colsNeededForVBars_Right++;
        }


        /// <summary>
        /// Linear search by id that returns the first matching entry, or null so the caller creates
        /// one.
        /// </summary>
        public ComponentTerminalWiring_CableDetails? ContainsCable(List<ComponentTerminalWiring_CableDetails> cableDetails, int cable_id)
        {
            foreach(var cd in cableDetails)
            {
                if (cd.cable_id == cable_id)
                    return cd;
            }
            return null;
        }
        private int GetFirstIndexForRange(List<RectangleF> existing, int top, int bot)
        {
            // The rectangle is half a column wide, centred on column X, and covers top-0.5 to
            // bot+0.5. Spans that only touch, such as rows 2–4 and 5–5, intersect with zero
            // height, count as empty and may share a column.
            var rArea = new RectangleF(-0.25f, top-0.5f, 0.5f, bot - top+1);
            RectangleF inter;
            bool flag = true;
            do
            {
                flag = false;
                foreach (var r in existing)
                {
                    inter = RectangleF.Intersect(rArea, r);
                    if (inter.IsEmpty == false) //intersect so move 1 col right and try again
                    {
                        rArea.X += 1;
                        flag = true;
                        break;
                    }
                }
            } while (flag);
            // The placed rectangle is kept so later cables on the same side avoid it.
            existing.Add(rArea);
            return Convert.ToInt32(rArea.X);
        }
    }

    /// <summary>
    /// Holds one connector object with left and right lists of opposite components; the constructor
    /// sets both lists to empty.
    /// </summary>
    public class DadConnectorBlock_VM
    {
        public XObj xo { get; set; }
        public List<ComponentBlock_OppositeComponent>? leftSide { get; set; }
        public List<ComponentBlock_OppositeComponent>? rightSide { get; set; }

        public DadConnectorBlock_VM()
        {
            
        }
        public DadConnectorBlock_VM(XObj xo, List<XHighLevelConn> block)
        {
            this.xo = xo;
            leftSide = new List<ComponentBlock_OppositeComponent>();
            rightSide = new List<ComponentBlock_OppositeComponent>();
        }
        
    }


}
