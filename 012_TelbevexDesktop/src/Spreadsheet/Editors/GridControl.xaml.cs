/*
 * Builds the grid around a GridControl_VM: column headers with sort arrows and resize thumbs, 1px
 * divider lines between columns, and a dashed line marking the printable page width. When the
 * DataContext becomes a GridControl_VM, and again on Loaded, it first pushes measured cell widths
 * into the view model. It then rebuilds the headers and dividers, with their widths bound to each
 * column's Size. The header, divider and cell scroll viewers are tied to shared scroll bars once,
 * the first time the named parts are found. Right-clicks on a header and drags on its thumb are
 * passed to the view model.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Exporting;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Spreadsheet.CellContextFunctions;
using Telbevex.Desktop.Spreadsheet.Editors.ColumnHeaderContextFunctions;
using Telbevex.WpfInterop;
using Material.Icons;
using Material.Icons.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
    /// <summary>
    /// Interaction logic for GridControl.xaml
    /// </summary>
    public partial class GridControl : Grid
    {
        /// <summary>
        /// Set true on Loaded and cleared by NeedsGridReload, so it shows whether a reload was
        /// asked for since the control last loaded.
        /// </summary>
        private bool HasBeenLoaded { get; set; }

        public GridControl()
        {
            InitializeComponent();
            this.DataContextChanged += GridControl_DataContextChanged;
            this.Loaded += GridControl_Loaded;
        }

        //informs the Xaml when a grid needs reloading
        public void NeedsGridReload()
        {
            // Only clears the flag and asks for a re-render; column sizing and header rebuilding
            // run from the DataContextChanged and Loaded handlers, not from here.
            HasBeenLoaded = false;
            InvalidateVisual();
        }

        /// <summary>
        /// Widths go into the view model before the header and divider grids are rebuilt, and both
        /// steps run on each DataContext change and each Loaded.
        /// </summary>
        private void AutoSizeColumnsAndBindScrolls()
        {
            AutoSizeColumns();
            ProcessDividerLinesAndScrolls();
        }

        private void GridControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null or other DataContext is ignored, so the casts to GridControl_VM in the layout
            // methods only run against a real view model.
            if (DataContext == null || DataContext is not GridControl_VM)
            {
                if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.GridControl_DataContextChanged {0}", 2);
                return;
            }
            if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.GridControl_DataContextChanged {1}", 2);
            AutoSizeColumnsAndBindScrolls();
        }

        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before the type check, so it is true after Loaded even when no view
            // model is attached yet.
            HasBeenLoaded = true;
            if (DataContext == null || DataContext is not GridControl_VM)
            {
                if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.GridControl_Loaded {0}", 2);
                return;
            }
            AutoSizeColumnsAndBindScrolls();
        }

        public void AutoSizeColumns()
        {
            // Holds one width list per row, in row order. A row whose GetMyCellWidths returns null
            // still adds a null entry; the ?? below only keeps the debug line from failing.
            var set = new List<List<double>>();
            var view_model = (GridControl_VM)DataContext;

            var rownum = 0;
            foreach (var row in view_model.Rows)
            {
                var mywids = ((ColumnarRow_VM)row).GetMyCellWidths();

                if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.AutoSizeColumns: row={rownum}, cells={string.Join(',', mywids ?? new List<double>())}", 4);

                set.Add(mywids);
                rownum++;
            }

            var colminwids = new List<double>();
            // Without a spreadsheet or its query, this list stays empty and only the measured row
            // widths are passed on.
            if (view_model.spreadsheet != null && view_model.spreadsheet._qq != null)
            {
                foreach (var c in view_model.spreadsheet._qq.Columns)
                {
                    // Numbering columns add no entry, so with one numbering column among five
                    // query columns this list holds four widths.
                    if (c.qab.colType != Base.DataResults.SpreadsheetQuery.QueryColumn.ColTypes.Numbering)
                        colminwids.Add(c.qab.Width);
                }
            }

            view_model.ApplyLargestColWidths(set, colminwids);
        }

        private void ProcessDividerLinesAndScrolls()
        {
            var view_model = (GridControl_VM)DataContext;
            // scrollCells and grdContent are looked up by name in the visual tree rather than used
            // as generated fields, so they are only found once the parts that hold them have been
            // created.
            var sv_for_rows = VisualTreeHelpers.FindVisualChildren<ScrollViewer>(this).ToList();
            ScrollViewer sv_cells = null;
            if (sv_for_rows != null)
            {
                foreach (var s in sv_for_rows)
                {
                    if (s.Name == "scrollCells")
                    {
                        if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.ProcessDividerLinesAndScrolls {0}", 2);
                        sv_cells = s;
                        break;
                    }
                }
            }

            var grids = VisualTreeHelpers.FindVisualChildren<Grid>(this).ToList();
            Grid grdContent = null;
            if (grids != null)
            {
                foreach (var s in grids)
                {
                    if (s.Name == "grdContent")
                    {
                        if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.ProcessDividerLinesAndScrolls {1}", 2);
                        grdContent = s;
                        break;
                    }
                }
            }

            // If either part is not in the tree yet, the method returns before binding scrolls or
            // building headers, so the previous headers stay in place.
            if (sv_cells == null || grdContent == null)
            {
                if (GeneralContext.pipeAE.debugConstants.Desktop_GridLayout) Debug.WriteLine($"GridControl.ProcessDividerLinesAndScrolls {3}", 2);
                return;
            }

            // Horizontal scrolling moves the header, the divider lines and the cells together. The
            // null check binds the viewers only on the first successful call, so later rebuilds do
            // not add them twice.
            if (this.hScroll.BoundScrollViewers == null)
            {
                hScroll.BoundScrollViewers = new List<ScrollViewer>();
                hScroll.BoundScrollViewers.Add(this.scrollHeader);
                hScroll.BoundScrollViewers.Add(this.scollColDividers);
                hScroll.BoundScrollViewers.Add(sv_cells);
                hScroll.UpdateBindings();
            }

            // Vertical scrolling applies to the cells alone, so the headers stay fixed.
            if (this.vScroll.BoundScrollViewers == null)
            {
                vScroll.BoundScrollViewers = new List<ScrollViewer>();
                vScroll.BoundScrollViewers.Add(sv_cells);
                vScroll.UpdateBindings();
            }

            var colcount = view_model.ColDefs.Count;

            var colnum = 0;
            var style_to_use = Application.Current.FindResource("SpreadsheetHeaderStyle") as Style;

            // Both grids are emptied and rebuilt from ColDefs on every call, which also removes
            // the previous page-width line.
            grdContent.ColumnDefinitions.Clear();
            grdContent.Children.Clear();
            grdHeaders.ColumnDefinitions.Clear();
            grdHeaders.Children.Clear();
            foreach (var colvm in view_model.ColDefs)
            {
                // One binding serves both ColumnDefinitions, so a header column and its divider
                // column always take the same width from the column's Size.
                Binding b = new()
                {
                    Path = new PropertyPath(nameof(RowCol_VM.Size)),
                    Source = colvm
                };
                {//header version for the column headers
                    var cd = new ColumnDefinition();
                    BindingOperations.SetBinding(cd, ColumnDefinition.WidthProperty, b);
                    this.grdHeaders.ColumnDefinitions.Add(cd);
                }
                {//line version for the 1px lines between columns
                    var cd = new ColumnDefinition();
                    BindingOperations.SetBinding(cd, ColumnDefinition.WidthProperty, b);
                    grdContent.ColumnDefinitions.Add(cd);
                }
                Label l = new()
                {
                    Style = style_to_use,
                };
                l.PreviewMouseDown += OnHeader_PreviewMouseDown;
                l.Tag = colvm;
                l.Content = colvm.Caption;
                l.ToolTip = colvm.Caption;

                // Unsorted columns get the bare label. The label keeps its Tag and mouse handler
                // either way, so right-clicks also work on sorted headers.
                if (colvm.qab?.Sort_dir == QueryAttributes.Sort_dir_enum.none)
                {
                    this.grdHeaders.Children.Add(l);
                    Grid.SetColumn(l, colnum);
                }
                else
                { // Add the sort indicator if necessary
                    var sp = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                    sp.Children.Add(l);
                    var arrow = new MaterialIcon();
                    // Ascending shows an up arrow. Any other direction, including a null qab (the
                    // ?. comparisons are then false), shows a down arrow.
                    if (colvm.qab?.Sort_dir == QueryAttributes.Sort_dir_enum.asc)
                        arrow.Kind = MaterialIconKind.ArrowUp;
                    else
                        arrow.Kind = MaterialIconKind.ArrowDown;
                    arrow.Margin = new Thickness(0, 0, 0, 0);
                    arrow.VerticalAlignment = VerticalAlignment.Center;
                    arrow.Width = 16;
                    arrow.Foreground = Brushes.DarkGray;
                    sp.Children.Add(arrow);
                    this.grdHeaders.Children.Add(sp);
                    Grid.SetColumn(sp, colnum);
                }

                // A 4px grip on the right edge of each header cell. Its Tag holds the zero-based
                // column position, which the drag handlers pass to the view model as the column
                // index.
                Thumb th = new()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Cursor = Cursors.SizeWE,
                    Tag = colnum
                };
                th.DragDelta += Thumb_DragDelta;
                th.DragCompleted += Thumb_DragCompleted;
                th.Width = 4;
                this.grdHeaders.Children.Add(th);
                Grid.SetColumn(th, colnum);

                // The 1px divider sits at the right edge of its column, inset by one pixel.
                var r = new Rectangle()
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 0, 1, 0),
                    Stroke = Brushes.LightGray,
                    Width = 1,
                };
                grdContent.Children.Add(r);
                Grid.SetColumn(r, colnum);

                colnum++;
            }

            //do the page widths line
            Spreadsheet_VM ssvm = view_model.spreadsheet.DataContext as Spreadsheet_VM;
            // Export options and an export document are built only to read the page width, margins
            // and scale for the marker line.
            var ssoptions = new SpreadsheetExportOptions_VM(this, ssvm.subset.DataSourceIsPivotTreeAndHasAnotherLevel);
            var doc = new SpreadsheetDocumentForExport_VM(ssoptions);
            double z = ssoptions.Scale_of_dip_to_mm * (doc.PageWidth_in_dip - (2.0 * BaseExporter.MmToDip(ssoptions.Margins_in_mm)));
            var r2 = new Rectangle()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(z, 0, 1, 0),
                Stroke = new SolidColorBrush(Color.FromArgb(128, 0, 0, 255)),
                StrokeDashArray = [12, 6],
                Width = 1,
            };
            grdContent.Children.Add(r2);
            // Spanning 100 columns lets the left-aligned marker reach across the columns instead
            // of being clipped to the first one.
            Grid.SetColumnSpan(r2, 100);
        }

        private async void OnHeader_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only right-button presses open the menu. SelectedColumn is set from the label's Tag
            // first, so the menu and actions such as FillDown know which column was clicked.
            if (e.RightButton != MouseButtonState.Pressed)
                return;

            ((GridControl_VM)this.DataContext).SelectedColumn = (RowCol_VM)((Label)sender).Tag;

            // The menu is prepared with an empty activity list before it opens.
            var mnu = new ColumnHeaderContextFunctions.Menu(this);
            await mnu.PrepForPopupAsync(new List<ActivityInstance>());
            mnu.IsOpen = true;
            // Marking the event handled stops the press from going on to the header's ordinary
            // mouse-down handling.
            e.Handled = true;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The Tag set when the thumb was created gives the column index. Each drag step's
            // horizontal change goes to the view model as it happens.
            var col = (int)((Thumb)sender).Tag;
            var view_model = (GridControl_VM)DataContext;
            view_model.ColumnResizingByDelta(col, e.HorizontalChange);
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var col = (int)((Thumb)sender).Tag;
            var view_model = (GridControl_VM)DataContext;
            // Called once when the drag ends, after all the delta updates for that column.
            view_model.ColumnResizingCompleted(col);
        }
    }
}
