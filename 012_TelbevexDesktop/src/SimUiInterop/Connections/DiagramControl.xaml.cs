/*
 * Draws one connection diagram from a Diagram_VM into the grid named grd. Each DataContext change
 * runs Draw on the UI dispatcher, and Draw clears the grid and picks a builder by the view model's
 * context. The block builders add child controls whose SimBase_VM data contexts carry row, column
 * and span values. The terminal wiring builder sizes its columns from the counts in
 * SimComponentTerminalWiring_VM and adds rows for each terminal. It then places terminal
 * rectangles, left and right wire controls, vertical cable bars and cable sheath controls. Every
 * builder reads d.sw and draws nothing when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public partial class DiagramControl : UserControl
    {
        public DiagramControl()
        {
            InitializeComponent();

            // Subscribed once here, so every new DataContext, including the first one, rebuilds
            // the diagram from scratch.
            DataContextChanged += DiagramControl_DataContextChanged;
        }

        private void DiagramControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Stops before drawing when the context is cleared, for example while a child window
            // closes. Draw would otherwise read vm.context from null.
            if ((Diagram_VM)DataContext is null) { return; }      // Handles case when child window is closed.

            // Invoke runs Draw synchronously on the UI thread, which owns grd and its children.
            Application.Current.Dispatcher.Invoke(() => { Draw(); });
        }

        public void Draw()
        {
            Diagram_VM vm = (Diagram_VM)DataContext;

            // Clean first
            this.grd.Children.Clear();
            // Every builder adds its own columns and rows, so all of them must be removed here.
            // Leftover definitions from an earlier draw would shift every Grid index.
            this.grd.ColumnDefinitions.Clear();
            this.grd.RowDefinitions.Clear();

            // ComponentTerminalList and ConnectorWireList have no case here, so for those contexts
            // the grid is left empty.
            switch (vm.context)
            {
                case Diagram_VM.Contexts.ComponentBlock:
                    Init_ComponentBlock();
                    break;
                case Diagram_VM.Contexts.ComponentTerminalWiring:
                    Init_ComponentTerminalWiring();
                    break;
                case Diagram_VM.Contexts.ConnectorBlock:
                    Init_ConnectorBlock();
                    break;
                case Diagram_VM.Contexts.ConnectorWiring:
                    Init_ConnectorWiring();
                    break;
            }
        }

        private void Init_ConnectorWiring()
        {
            Diagram_VM d = (Diagram_VM)DataContext;

            // With no wrapped object there is nothing to schedule, and the grid stays cleared.
            if (d.sw is null) { return; }

            CableScheduleControl scheduleControl = new CableScheduleControl();
            // The schedule control gets the object, its connection points and its wiring.
            scheduleControl.DataContext = new CableWiring_VM(d.sw.Obj, d.sw.ConnPnts, d.sw.Wiring);


            this.grd.Children.Add(scheduleControl);
        }

        private void Init_ConnectorBlock()
        {
            Diagram_VM d = (Diagram_VM)DataContext;

            if (d.sw is null) { return;}

            CableBlockControl cbc = new CableBlockControl();
            // The cable block control draws from the object and its block data.
            cbc.DataContext = new SimCableBlockDiagram_VM(d.sw.Obj, d.sw.Block);

            this.grd.Children.Add(cbc);
        }

        private void Init_ComponentBlock()
        {
            Diagram_VM d = (Diagram_VM)DataContext;

            if (d.sw is null) { return; }

            // The block view model splits the opposite components into leftSide and rightSide
            // lists.
            SimComponentBlock_VM blockVm = new SimComponentBlock_VM(d.sw.Obj, d.sw.Block);


            ColumnDefinition cd;
            RowDefinition rd;
            GridLength gl;

            // Left Cables
            cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
            // This layout uses five auto-sized columns: 0 for left components, 1 for left cables,
            // 2 for the central component, 3 for right cables and 4 for right components. Each
            // column is at least 20 wide.
            grd.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
            grd.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
            grd.ColumnDefinitions.Add(cd);

            //Right Cables
            cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
            grd.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
            grd.ColumnDefinitions.Add(cd);

            //Default Row
            gl = new GridLength(24);
            // Row 0 is a fixed 24-pixel header row, so cable rows start at 1.
            rd = new RowDefinition() { Height = gl};
            grd.RowDefinitions.Add(rd);


            // Side 0 sends rightSide into columns 3 and 4, and side 1 sends leftSide into columns
            // 0 and 1. Both sides start at row 1 and share the same rows.
            Init_ComponentBlock_AddCables(0, blockVm.rightSide);
            Init_ComponentBlock_AddCables(1, blockVm.leftSide);

            // This runs after both sides are built so that RowDefinitions.Count covers every added
            // row and the central component spans the whole height.
            Init_ComponentBlock_AddComp(2, d.sw.Obj, 0, grd.RowDefinitions.Count);
        }

        /// <summary>
        /// Wraps an object in a SimBase_VM that carries its grid position and row span, then shows
        /// it as a BlockComponentControl.
        /// </summary>
        private void Init_ComponentBlock_AddComp(int col, XObj xo, int row, int rowSpan)
        {
            SimBase_VM b;
            BlockComponentControl c;

            b = new SimBase_VM(xo);
            b.col = col;
            b.row = row;
            b.rowspan = rowSpan;

            c = new BlockComponentControl();
            c.DataContext = b;
            this.grd.Children.Add(c);
        }

        private void Init_ComponentBlock_AddCables(int side, List<ComponentBlock_OppositeComponent> oppositeComponents)
        {
            SimBase_VM b;
            CableSheathControl c;
            RowDefinition rd;
            GridLength gl;

            // Row 0 is the header row, so placement starts one row below it.
            int row = 1;
            int col_conn, col_comp;

            gl = new GridLength(24);

            // This moves to the left or to the right
            if (side == 1) { col_comp = 0; col_conn = 1; } else { col_conn = 3; col_comp = 4; };

            // Each opposite component gets one row per cable, followed by one spacer row.
            foreach (ComponentBlock_OppositeComponent coc in oppositeComponents)
            {
                // Cables
                foreach (XHighLevelConn c1 in coc.cables)
                {
                    // A row is added only when this index is not in the grid yet, so the second
                    // side reuses the rows that the first side created.
                    if (grd.RowDefinitions.Count <= row) { rd = new RowDefinition() { Height = gl}; grd.RowDefinitions.Add(rd); }
                    b = new SimBase_VM(c1);
                    b.col = col_conn; // For Left-Side cables use col 1, Right-side cables use Col 3.
                    b.d = c1.Connector_Description;
                    b.row = row;
                    c = new CableSheathControl();
                    c.DataContext = b;
                    grd.Children.Add(c);
                    row++;
                }

                // Component
                Init_ComponentBlock_AddComp(col_comp, coc.comp, row - coc.cables.Count, coc.cables.Count);
                row++;

                // Empty row after component
                rd = new RowDefinition() { Height = gl};
                // This spacer row is appended every time without checking, so each component on
                // either side adds one more row definition.
                grd.RowDefinitions.Add(rd);
            }

        }

        private void Init_ComponentTerminalWiring()
        {
            Diagram_VM d = (Diagram_VM)DataContext;

            if (d.sw is null) { return; }

            // Provides the column counts for vertical bars and jumpers, plus one row entry per
            // terminal.
            SimComponentTerminalWiring_VM twire = new SimComponentTerminalWiring_VM(d.sw.ConnPnts, d.sw.Wiring);

            // Total number of columns needed
            int tcols_needed = (1 + twire.colsNeededForVBars_Left + 3 // Left VBars
                + 1 + twire.colsNeededForJumpers + 3 // Jumpers
                + twire.colsNeededForVBars_Right + 1); // Right VBars

            //Left Wires - Place from right to left
            int left_ind = 1 + twire.colsNeededForVBars_Left + 3;

            // Add cols to grid
            for (int cols = 0; cols < tcols_needed; cols++)
            {
                // Total columns are L + J + R + 9, and left_ind is L + 4. For example, with L=2,
                // J=1 and R=2 that gives 14 columns and left_ind 6, and right_ind below is 8.
                ColumnDefinition cd = new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20};
                grd.ColumnDefinitions.Add(cd);
            }





            GridLength gl = new GridLength(22);

            // Terminal Rows
            foreach (ComponentTerminalWiring_TerminalRow tr in twire.termsAndWiring)
            {
                // Each terminal takes as many 22-pixel rows as its side with the most wires.
                for (int i = 0; i < tr.maxWireCount; i++)
                {
                    RowDefinition rd = new RowDefinition() { Height = gl};
                    grd.RowDefinitions.Add(rd);
                }
            }

            // Now just add some rows for vertical bars
            for (int i = 0; i < 3; i++)
            {
                // Three extra rows at the bottom give the vertical cable bars room to run past the
                // last terminal.
                RowDefinition rd = new RowDefinition() { Height = gl};
                grd.RowDefinitions.Add(rd);
            }


            // TERMINAL SECTION AND JUMPER

            //Right Wires - Place from left to right
            int right_ind = left_ind + twire.colsNeededForJumpers + 1;

            foreach (ComponentTerminalWiring_TerminalRow tr in twire.termsAndWiring)
            {
                // Terminal rectangle
                Rectangle r = new Rectangle() { Stroke = Brushes.Black, StrokeThickness = 2, MinWidth = 50};
                // Negative top and bottom margins stretch the outline one pixel past its cells, so
                // neighbouring terminals overlap their borders instead of leaving a gap.
                r.Margin = new Thickness(0, -1, 0, -1);
                grd.Children.Add(r);
                Grid.SetColumn(r, left_ind);
                // The terminal spans the jumper columns plus one, ending just before right_ind.
                Grid.SetColumnSpan(r, twire.colsNeededForJumpers + 1);
                Grid.SetRow(r, tr.index);
                Grid.SetRowSpan(r, tr.maxWireCount);

                // Terminal code
                TextBlock tb = new TextBlock()
                {
                    Text = tr.term.D,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                grd.Children.Add(tb);
                Grid.SetColumn(tb, left_ind);
                Grid.SetRow(tb, tr.index);
                Grid.SetRowSpan(tb, tr.maxWireCount);


                // Wires
                int wire_row_ind;

                // Left Wires
                wire_row_ind = 0;

                foreach (SimWire_VM llc in tr.leftWires)
                {
                    ComponentTerminalWiring_CableDetails ccc = twire.ContainsCable(twire.cableDetails_left, ((XHighLevelConn)llc.llc).Connector_id);
                    // A left wire runs from its cable's bar column up to the terminal. With
                    // left_ind 6 and colIndex 1, it starts at column 2 and spans 4 columns.
                    int col_ind = left_ind - 3 - ccc.colIndex;
                    llc.col = col_ind;
                    llc.colspan = left_ind - col_ind;
                    llc.row = tr.index + wire_row_ind;
                    // The group name includes the object's id, so each object gets its own left
                    // wire group.
                    llc.SharedSizeGroup = $"left{d.sw.Obj.id}";

                    WireControlLeft wc = new WireControlLeft() ;
                    wc.DataContext = llc;
                    grd.Children.Add(wc);

                    wire_row_ind++;
                }

                // Right Wires
                wire_row_ind = 0;
                foreach (SimWire_VM rwrec in tr.rightWires)
                {
                    ComponentTerminalWiring_CableDetails ccc = twire.ContainsCable(twire.cableDetails_right, ((XHighLevelConn)rwrec.llc).Connector_id);

                    rwrec.col = right_ind;
                    // A right wire starts at right_ind and spans 3 plus its cable's colIndex,
                    // stopping just before that cable's bar column at right_ind + 3 + colIndex.
                    rwrec.colspan = ccc.colIndex + 3;
                    rwrec.row = tr.index + wire_row_ind;
                    rwrec.SharedSizeGroup = $"right{d.sw.Obj.id}";

                    WireControlRight wc = new WireControlRight() ;
                    wc.DataContext = rwrec;
                    grd.Children.Add(wc);

                    wire_row_ind++;
                }
            }


            // Vertical cable bars
            // LEFT CABLES
            int col_ind_left;
            foreach (ComponentTerminalWiring_CableDetails ccd in twire.cableDetails_left)
            {
                // The bar sits one column left of where that cable's wires start. With left_ind 6,
                // colIndex 0 gives column 2 and colIndex 1 gives column 1.
                col_ind_left = left_ind - 3 - ccd.colIndex - 1;
                // Vertical Line and Cable
                Rectangle r = new Rectangle()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(10, 11, 0, 11),
                };
                // A stroked rectangle with no width draws as a thin vertical line on the right
                // edge of its column. The 11-pixel top and bottom margins start and end it mid-row
                // in 22-pixel rows.
                Grid.SetColumn(r, col_ind_left);
                Grid.SetRow(r, ccd.rowIndex_Top);
                Grid.SetRowSpan(r, ccd.rowIndex_Bottom - ccd.rowIndex_Top + 1);
                grd.Children.Add(r);

                CableSheathControl b = new CableSheathControl();
                SimBase_VM sim_vm = ccd.ReturnSimBaseVM();
                sim_vm.col = 0;
                // The sheath starts at column 0 and spans L - colIndex + 1 columns, which ends in
                // the column that holds this cable's bar.
                sim_vm.colspan = twire.colsNeededForVBars_Left - ccd.colIndex + 1;
                sim_vm.row = ccd.rowIndex_Top;
                b.DataContext = sim_vm;
                grd.Children.Add(b);
            }

            // RIGHT CABLES
            foreach (ComponentTerminalWiring_CableDetails ccd in twire.cableDetails_right)
            {
                // These mirror the left side: the bar sits just after where this cable's right
                // wires end.
                int col_ind = right_ind + 3 + ccd.colIndex;
                // Vertical Line and Cable
                Rectangle r = new Rectangle()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 11, 10, 11),
                };
                Grid.SetColumn(r, col_ind);
                Grid.SetRow(r, ccd.rowIndex_Top);
                Grid.SetRowSpan(r, ccd.rowIndex_Bottom - ccd.rowIndex_Top + 1);
                grd.Children.Add(r);

                CableSheathControl b = new CableSheathControl();

                SimBase_VM sim_vm = ccd.ReturnSimBaseVM();
                sim_vm.col = col_ind;
                // The sheath stretches from the bar column to the last column of the grid.
                sim_vm.colspan = grd.ColumnDefinitions.Count - col_ind;
                sim_vm.row = ccd.rowIndex_Top;
                b.DataContext = sim_vm;

                grd.Children.Add(b);
            }
        }


        private void Debug_ShowRows()
        {
            Rectangle r;
            bool shade = true;
            for (int i = 0; i < grd.RowDefinitions.Count; i++)
            {
                if (shade)
                {
                    r = new Rectangle() { Fill = new SolidColorBrush(Color.FromArgb(Convert.ToByte(30), Convert.ToByte(30), Convert.ToByte(30), Convert.ToByte(30)))};
                    Grid.SetColumnSpan(r, 100);
                    Grid.SetRow(r, i);
                    grd.Children.Insert(0, r);
                }
                shade = !shade;
            }
            for (int i = 0; i < grd.ColumnDefinitions.Count; i++)
            {
                if (shade)
                {
                    r = new Rectangle() { Fill = new SolidColorBrush(Color.FromArgb(Convert.ToByte(30), Convert.ToByte(10), Convert.ToByte(30), Convert.ToByte(10)))};
                    Grid.SetColumn(r, i);
                    Grid.SetRowSpan(r, 100);
                    grd.Children.Insert(0, r);
                }
                shade = !shade;
            }
        }

    }  // end class DiagramControl
}
