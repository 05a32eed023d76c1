/*
 * Builds one of four connection diagrams inside the grd grid from a Diagram_VM DataContext, and
 * rebuilds it whenever the DataContext changes. Draw empties the grid's children, columns and
 * rows, then picks a builder by vm.context, and each builder returns without drawing when vm.sw is
 * null. Two builders add a single child control bound to a new view model made from vm.sw. The
 * component-block and terminal-wiring builders define their own columns and rows. Their child
 * controls carry grid positions in view-model fields (col, row, colspan, rowspan), while
 * rectangles and text are placed directly with Grid attached properties.
 */
using Telbevex.Base.Objects;
using Telbevex.UI.Core.ActivityDetails.External;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Telbevex.Base.ViewModels.DadConnections;
using System.Windows.Shapes;
using Telbevex.Base.External;
using System.Net.Http.Headers;

namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    /// <summary>
    /// Interaction logic for DiagramControl.xaml
    /// </summary>
    public partial class DiagramControl : UserControl
    {
        public DiagramControl()
        {
            InitializeComponent();
            this.DataContextChanged += DiagramControl_DataContextChanged;
        }

        private void DiagramControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the DataContext becomes null, the previous drawing stays in the grid untouched.
            if (((Diagram_VM)DataContext) == null) { return; }

            // Dispatcher.Invoke runs Draw synchronously on the application's UI thread, which owns
            // grd and every control added to it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Draw();
            }));
        }

        /// <summary>
        /// Casts DataContext to Diagram_VM with no null check, so it needs one to be set when
        /// called directly.
        /// </summary>
        public void Draw()
        {
            var vm = (Diagram_VM)DataContext;
            // Clearing first stops each redraw from stacking on the last layout; a context value
            // not listed in the switch leaves the grid empty.
            grd.Children.Clear();
            grd.ColumnDefinitions.Clear();
            grd.RowDefinitions.Clear();
            switch (vm.context)
            {
                case Diagram_VM.Contexts.ComponentBlock: Init_ComponentBlock(); break;
                case Diagram_VM.Contexts.ConnectorWiring: Init_ConnectorWiring(); break;
                case Diagram_VM.Contexts.ComponentTerminalWiring: Init_ComponentTerminalWiring(); break;
                case Diagram_VM.Contexts.ConnectorBlock: Init_ConnectorBlock(); break;
            }
        }


        /// <summary>
        /// The grid gets no column or row definitions here, so the single CableScheduleControl
        /// fills the whole grid.
        /// </summary>
        private void Init_ConnectorWiring()
        {
            //L4 overload & times not supportad with this diagram type.
            var vm = (Diagram_VM)DataContext;
            if (vm.sw == null) { return; }
            var ccCtrl = new CableScheduleControl();
            ccCtrl.DataContext = new CableWiring_VM(vm.sw.Obj, vm.sw.ConnPnts, vm.sw.Wiring);
            this.grd.Children.Add(ccCtrl);
        }

        private void Init_ConnectorBlock()
        {
            var vm = (Diagram_VM)DataContext;
            if (vm.sw == null) { return; }



            var ccCtrl = new CableBlockControl();
            ccCtrl.DataContext = new DadCableBlockDiagram_VM(vm.sw.Obj, vm.sw.Block);
            this.grd.Children.Add(ccCtrl);
        }

        /// <summary>
        /// Uses five auto-width columns. Column 2 holds the central component, columns 3 and 4 the
        /// sheaths and opposite components from rightSide, and columns 1 and 0 those from leftSide.
        /// </summary>
        private void Init_ComponentBlock()
        {
            var vm = (Diagram_VM)DataContext;
            if (vm.sw == null) { return; }
            var cblockComp = new DadComponentBlock_VM(vm.sw.Obj, vm.sw.Block);

            this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });
            this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });
            this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });
            this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });
            this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });

            // Row 0 is a fixed 24-pixel leading row; Init_ComponentBlock_AddCables starts placing
            // cables at row 1.
            GridLength gridLength = new GridLength(24);
            this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });

            // rightSide is passed as 0 and leftSide as 1; the second call starts again at row 1
            // and reuses rows the first call created.
            Init_ComponentBlock_AddCables(0, cblockComp.rightSide);
            Init_ComponentBlock_AddCables(1, cblockComp.leftSide);
            // Added last, so RowDefinitions.Count already covers both sides and the central
            // component spans from row 0 to the bottom.
            Init_ComponentBlock_AddComp(2, vm.sw.Obj, 0, this.grd.RowDefinitions.Count);

        }

        /// <summary>
        /// No Grid attached properties are set here; the position travels only through col, row and
        /// rowspan on the new DadBase_VM.
        /// </summary>
        private void Init_ComponentBlock_AddComp(int col, XObj xo, int row, int rowSpan)
        {
            BlockComponentControl grid = new BlockComponentControl();
            grid.DataContext = new DadBase_VM(xo) { col = col, row = row, rowspan = rowSpan };
            this.grd.Children.Add(grid);
        }

        /// <summary>
        /// Example on a grid holding only row 0: components with 2 and 1 cables put cables on rows
        /// 1, 2 and 4, place the components at row 1 span 2 and row 4 span 1, and leave the grid
        /// with 6 rows.
        /// </summary>
        private void Init_ComponentBlock_AddCables(int side, List<ComponentBlock_OppositeComponent> oppositeComponents)
        {
            int row = 1;
            GridLength gridLength = new GridLength(24);

            int column, compColumn;
            if (side == 1)
            {
                compColumn = 0; //left
                column = 1;
            }
            else
            {
                compColumn = 4; //right
                column = 3;
            }

            foreach (ComponentBlock_OppositeComponent oc in oppositeComponents)
            {
                foreach (XHighLevelConn conn in oc.cables)
                {
                    // Rows are added only when this index does not exist yet, so the other side's
                    // rows are reused.
                    if (this.grd.RowDefinitions.Count <= row)
                    {
                        this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });
                    }
                    var cableSheathControl = new CableSheathControl();
                    cableSheathControl.DataContext = new DadBase_VM(conn) { col = column, d = conn.Connector_Description, row = row };
                    this.grd.Children.Add(cableSheathControl);
                    row++;
                }
                // row has already moved past this component's cables, so subtracting their count
                // gives the first cable's row.
                Init_ComponentBlock_AddComp(compColumn, oc.comp, row - oc.cables.Count, oc.cables.Count);
                // Skipping a row and then appending one leaves an empty gap row after each
                // opposite component, rows 3 and 5 in the example above.
                row++;
                this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });
            }
        }

        /// <summary>
        /// Stacks terminals down a central column, with left wires running in to it and right wires
        /// out from past the jumper columns, plus a vertical rectangle and a CableSheathControl for
        /// each cable on each side.
        /// </summary>
        private void Init_ComponentTerminalWiring()
        {
            //L4 overload & times not supportad with this diagram type.
            var vm = (Diagram_VM)DataContext;
            if (vm.sw == null) { return; }

            var wd = new DadComponentTerminalWiring_VM(vm.sw.ConnPnts, vm.sw.Wiring);


            ComponentTerminalWiring_CableDetails cd;

            // Column groups in order: 1, left bar columns, 3, terminal, jumper columns, 3, right
            // bar columns, 1. For example, 2 left, 1 jumper and 2 right give 14 columns with the
            // terminal at column 6.
            int colCount = 1 + wd.colsNeededForVBars_Left + 3 + 1 + wd.colsNeededForJumpers + 3 + wd.colsNeededForVBars_Right + 1;
            int colIndexForTerminal = 1 + wd.colsNeededForVBars_Left + 3;
            for (int i = 0; i < colCount; i++)
            {
                this.grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 20 });
            }
            GridLength gridLength = new GridLength(22);
            // Each terminal row reserves maxWireCount rows, and tr.index is used directly as the
            // first of them below.
            foreach (ComponentTerminalWiring_TerminalRow tr in wd.termsAndWiring)
            {
                for (int i = 0; i < tr.maxWireCount; i++)
                {
                    this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });
                }
            }
            this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength }); //[[NB]] The terminal wiring diagram coordinates start on row 1
            this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });
            this.grd.RowDefinitions.Add(new RowDefinition() { Height = gridLength });


            // b is the first column right of the terminal rectangle, which covers the terminal
            // column plus the jumper columns: 6 + 1 + 1 = 8 in the example.
            int b = colIndexForTerminal + wd.colsNeededForJumpers + 1;

            foreach (ComponentTerminalWiring_TerminalRow tr in wd.termsAndWiring)
            {
                // The -1 top and bottom margins make the 2-pixel borders of stacked terminals
                // overlap.
                Rectangle rect = new Rectangle()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 2,
                    Margin = new Thickness(0, -1, 0, -1),
                    MinWidth = 50
                };
                this.grd.Children.Add(rect);
                Grid.SetColumn(rect, colIndexForTerminal);
                Grid.SetColumnSpan(rect, wd.colsNeededForJumpers + 1);
                Grid.SetRow(rect, tr.index);
                Grid.SetRowSpan(rect, tr.maxWireCount);

                TextBlock tb = new TextBlock()
                {
                    Text = tr.term.D,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                this.grd.Children.Add(tb);
                Grid.SetColumn(tb, colIndexForTerminal);
                Grid.SetRow(tb, tr.index);
                Grid.SetRowSpan(tb, tr.maxWireCount);

                // i gives each wire of this terminal its own row below tr.index; it restarts at 0
                // for the right side.
                int i = 0;
                foreach (DadWire_VM wire_vm in tr.leftWires)
                {
                    cd = wd.ContainsCable(wd.cableDetails_left, wire_vm.llc.Connector_id);
                    // Each left wire ends just before the terminal column: with the terminal at 6
                    // and colIndex 1 it starts at column 2 and spans 4 columns.
                    int a = colIndexForTerminal - 3 - cd.colIndex;
                    wire_vm.col = a;
                    wire_vm.colspan = colIndexForTerminal - a;
                    wire_vm.row = tr.index + i;
                    // Left wires of one object share a group name built from its id; right wires
                    // get a separate name.
                    wire_vm.SharedSizeGroup = $"left{vm.sw.Obj.id}";
                    WireControlLeft wireControl = new WireControlLeft() { DataContext = wire_vm };
                    this.grd.Children.Add(wireControl);
                    i++;
                }
                i = 0;
                foreach (DadWire_VM wire_vm in tr.rightWires)
                {
                    cd = wd.ContainsCable(wd.cableDetails_right, wire_vm.llc.Connector_id);
                    int a = colIndexForTerminal + wd.colsNeededForJumpers + 3 + cd.colIndex;
                    // Every right wire starts at b, and its span grows with colIndex: b 8 and
                    // colIndex 1 cover columns 8 to 11.
                    wire_vm.col = b;
                    wire_vm.colspan = cd.colIndex + 3;
                    wire_vm.row = tr.index + i;
                    wire_vm.SharedSizeGroup = $"right{vm.sw.Obj.id}";
                    WireControlRight wireControl = new WireControlRight() { DataContext = wire_vm };
                    this.grd.Children.Add(wireControl);
                    i++;
                }
            }
            foreach (ComponentTerminalWiring_CableDetails cd_ in wd.cableDetails_left)
            {
                // One column left of where this cable's wires start: 6 - 3 - 1 - 1 = 1 in the
                // example.
                int ccolIndex = colIndexForTerminal - 3 - cd_.colIndex - 1;// 1 is for the connector
                // The 11-pixel margins are half the 22-pixel row height, so the rectangle runs
                // from the middle of its top row to the middle of its bottom row.
                Rectangle rect_ccl = new Rectangle()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(10, 11, 0, 11),
                };
                Grid.SetColumn(rect_ccl, ccolIndex);
                Grid.SetRow(rect_ccl, cd_.rowIndex_Top);
                Grid.SetRowSpan(rect_ccl, cd_.rowIndex_Bottom - cd_.rowIndex_Top + 1);
                this.grd.Children.Add(rect_ccl);

                var cableSheathControl = new CableSheathControl();
                var baseVm = cd_.ReturnDadBaseVM();
                baseVm.col = 0;
                // The sheath ends at the rectangle's column: 2 left bar columns and colIndex 1
                // give columns 0 to 1.
                baseVm.colspan = wd.colsNeededForVBars_Left - cd_.colIndex + 1;
                baseVm.row = cd_.rowIndex_Top;
                cableSheathControl.DataContext = baseVm;
                this.grd.Children.Add(cableSheathControl);
            }
            foreach (ComponentTerminalWiring_CableDetails cd_ in wd.cableDetails_right)
            {
                // One column past the end of this cable's wires: b 8 and colIndex 1 give column
                // 12.
                int ccolIndex = b + 3 + cd_.colIndex;
                Rectangle rect_ccl = new Rectangle()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 11, 10, 11),
                };
                Grid.SetColumn(rect_ccl, ccolIndex);
                Grid.SetRow(rect_ccl, cd_.rowIndex_Top);
                this.grd.Children.Add(rect_ccl);
                Grid.SetRowSpan(rect_ccl, cd_.rowIndex_Bottom - cd_.rowIndex_Top + 1);
                var cableSheathControl = new CableSheathControl();
                var baseVm = cd_.ReturnDadBaseVM();
                baseVm.col = ccolIndex;
                // ColumnDefinitions.Count equals colCount because Draw cleared the grid first, so
                // the sheath runs to the last column: 14 - 12 = 2.
                baseVm.colspan = this.grd.ColumnDefinitions.Count - ccolIndex;
                baseVm.row = cd_.rowIndex_Top;
                cableSheathControl.DataContext = baseVm;
                this.grd.Children.Add(cableSheathControl);



            }
        }

        private void Debug_ShowRows()
        {
            bool alt = true;
            for (int i = 0; i < this.grd.RowDefinitions.Count; i++)
            {
                if (alt)
                {
                    Rectangle rect = new Rectangle
                    {
                        Fill = new SolidColorBrush(Color.FromArgb(Convert.ToByte(30), Convert.ToByte(30), Convert.ToByte(30), Convert.ToByte(30)))
                    };
                    Grid.SetColumnSpan(rect, 100);
                    Grid.SetRow(rect, i);
                    this.grd.Children.Insert(0, rect);
                }
                alt = !alt;
            }
            for (int i = 0; i < this.grd.ColumnDefinitions.Count; i++)
            {
                if (alt)
                {
                    Rectangle rect = new Rectangle
                    {
                        Fill = new SolidColorBrush(Color.FromArgb(Convert.ToByte(30), Convert.ToByte(10), Convert.ToByte(30), Convert.ToByte(10)))
                    };
                    Grid.SetColumn(rect, i);
                    Grid.SetRowSpan(rect, 100);
                    this.grd.Children.Insert(0, rect);
                }
                alt = !alt;
            }
        }
    }
}
