using System;
using System.Windows;
using Material.Icons.WPF;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using ZXing.Common;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using Telbevex.Desktop.BindableMVVMGrid;
using ClosedXML.Excel;
using System.Printing;
using Key = System.Windows.Input.Key;
using MediaColor = System.Windows.Media.Color;
using Keyboard = System.Windows.Input.Keyboard;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using Telbevex.Desktop.Spreadsheet.Editors.ColumnHeaderContextFunctions;
using Telbevex.WpfInterop;
using Telbevex.Api.ActivityExchange;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.UI.Core.Cells;
using BaseCell_VM = Telbevex.UI.Core.Cells.BaseCell_VM;


namespace Telbevex.Desktop.Spreadsheet.Editors
{
    /// <summary>
    /// Logica di interazione per EditorGrid.xaml
    /// </summary>
    public partial class EditorGrid : Grid
    {
        // Current zoom shared by all instances, read from the settings on
        // first use. 0 = not yet read from settings this session.
        private static int s_zoomPercent;

        // While set (printing/exporting), the grid is rendered at 100%
        // regardless of the on-screen zoom.
        private bool _zoomSuspended;

        // Cached references to panel grids for runtime column-def injection.
        private Grid _headerPanel;
        private Grid _dividerPanel;
        private Grid _bandPanel;
        private Grid _sectionHeaderPanel;
        private Grid _sectionCellsPanel;

        public static int ZoomPercent
        {
            get
            {
                // A value of 0 or below means settings have not been read yet. Every stored value
                // passes through ClampZoom, so the cache stays above zero after the first read.
                if (s_zoomPercent <= 0)
                {
                    try
                    {
                        s_zoomPercent = SpreadsheetSheetRules.ClampZoom(
                            global::Telbevex.Desktop.Properties.Settings.Default.SpreadsheetZoomPercent);
                    }
                    catch
                    {
                        // Unreadable or corrupt settings fall back to 100% and are not retried
                        // this session.
                        s_zoomPercent = 100;
                    }
                }
                return s_zoomPercent;
            }
        }

        public static void SetZoomPercent(int percent)
        {
            percent = SpreadsheetSheetRules.ClampZoom(percent);
            // Reading ZoomPercent here forces the lazy load first. Without it, a first call could
            // compare against the unloaded 0 and save and raise the event when nothing changed.
            if (percent == ZoomPercent) return;
            s_zoomPercent = percent;
            // Persisted so the next launch starts at the same zoom.
            try { global::Telbevex.Desktop.Properties.Settings.Default.SpreadsheetZoomPercent = percent; global::Telbevex.Desktop.Properties.Settings.Default.Save(); } catch { }
            // Raised only on a real change. Every loaded EditorGrid is subscribed, so all
            // instances rescale together.
            ZoomChanged?.Invoke();
        }

        /// <summary>
        /// The event is static, so each instance unsubscribes on Unload. Otherwise the event would
        /// keep unloaded grids alive and keep rescaling them.
        /// </summary>
        private static event Action ZoomChanged;

        public EditorGrid()
        {
            InitializeComponent();

            // Reserve room for the vertical scrollbar on the right so it
            // doesn't sit on content.
            double vw = SystemParameters.VerticalScrollBarWidth;
            // The same right margin on the header and the content keeps their columns aligned with
            // each other.
            grdHeaderContainer.Margin = new Thickness(0, 0, vw, 0);
            grdContent.Margin = new Thickness(0, 0, vw, 0);

            // Uniform zoom on both scroll containers.
            grdHeaderContainer.LayoutTransform = ZoomTransform;
            // One shared transform instance scales both containers, so a single change in
            // ApplyZoom keeps them in step.
            grdContent.LayoutTransform = ZoomTransform;
            ApplyZoom();

            this.DataContextChanged += EditorGrid_DataContextChanged;
            this.Loaded += EditorGrid_Loaded;
            this.Unloaded += EditorGrid_Unloaded;

            // Enter/Down moves to the same column in the next row, Up to the
            // previous row.
            this.PreviewKeyDown += EditorGrid_PreviewKeyDown;

            // Ctrl+wheel steps the zoom (see SetZoomPercent).
            this.PreviewMouseWheel += EditorGrid_PreviewMouseWheel;
        }
        public System.Windows.Media.ScaleTransform ZoomTransform { get; } =
            new System.Windows.Media.ScaleTransform(1.0, 1.0);

        private void ApplyZoom()
        {
            double scale = _zoomSuspended ? 1.0 : ZoomPercent / 100.0;
            // The value is written only when it differs, which avoids layout invalidation when
            // nothing changed.
            if (ZoomTransform.ScaleX != scale)
                ZoomTransform.ScaleX = scale;
            if (ZoomTransform.ScaleY != scale)
                ZoomTransform.ScaleY = scale;
        }

        public void SuspendZoomForPrint()
        {
            _zoomSuspended = true;
            ApplyZoom();
            // The layout is forced now so that measuring or printing right after this call sees
            // 100% sizes. Callers pair this with ResumeZoom.
            this.UpdateLayout();
        }

        public void ResumeZoom()
        {
            _zoomSuspended = false;
            ApplyZoom();
        }

        private void EditorGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            ZoomChanged -= OnZoomChanged;
        }

        private void OnZoomChanged()
        {
            ApplyZoom();
        }

        private void EditorGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Without Ctrl the wheel is left alone and scrolls normally.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
            if (e.Delta == 0) return;
            // StepZoom computes the next level from the sign or size of the delta. SetZoomPercent
            // then clamps it.
            SetZoomPercent(SpreadsheetSheetRules.StepZoom(ZoomPercent, e.Delta));
            e.Handled = true;
        }

        private double _dragStartWidth = double.NaN;

        // Set while the deferred focus retry runs, so it is attempted only once.
        private bool _focusRetrying;

        public void RefreshPageEdge()
        {
            EditorGrid_VM svm = this.DataContext as EditorGrid_VM;
            if (svm == null) return;
            Spreadsheet_VM sspvm = svm.spreadsheet?.DataContext as Spreadsheet_VM;
            if (sspvm == null) return;
            SpreadsheetExportOptions_VM options = new SpreadsheetExportOptions_VM(this, sspvm.subset.DataSourceIsPivotTreeAndHasAnotherLevel, sspvm.subset.DataSourceIsPivotTree);
            svm.PageBreakOffsetDip = SpreadsheetPdfRules.PageBreakOffsetDip(options.PageSetup);
        }

        private void BindScrollersAndPageBreak()
        {
            RefreshPageEdge();
            // The cells ScrollViewer is inside a template, so it is found by name in the visual
            // tree. It is absent until the template is applied, and the method simply returns in
            // that case.
            var sv = VisualTreeHelpers.FindVisualChildren<ScrollViewer>(this).FirstOrDefault(s => s.Name == "scrollCells");
            if (sv == null) return;
            // Binding happens once per scrollbar. Repeated DataContext or Loaded calls do not
            // re-add the viewers.
            if (hScroll.BoundScrollViewers == null)
            {
                // The header, dividers and cells scroll horizontally together. Only the cells
                // scroll vertically.
                hScroll.BoundScrollViewers = new() { scrollHeader, scollColDividers, sv };
                hScroll.UpdateBindings();
            }
            if (vScroll.BoundScrollViewers == null)
            {
                vScroll.BoundScrollViewers = new() { sv };
                vScroll.UpdateBindings();
            }
        }

        private void EditorGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Apply the per-cell single-line flags before the auto fit.
            if (!(this.DataContext is EditorGrid_VM _svmN)) return;
            _svmN.ApplyColumnSingleLines();

            AutoSizeColumnsAndBindScrolls();
        }

        private void ApplyColumnDefsToPanels()
        {
            if (!(this.DataContext is BaseColDefs_VM eg_vm)) return;

            // Each panel can initialize before or after the DataContext arrives. Both paths call
            // this method, and a panel not yet initialized is skipped and picked up later.
            if (null != _headerPanel)
                eg_vm.AddColumnsToGrid(_headerPanel, includeFirstCol: true);

            if (null != _dividerPanel)
                eg_vm.AddColumnsToGrid(_dividerPanel, includeFirstCol: true);

            if (null != _bandPanel)
                eg_vm.AddColumnsToGrid(_bandPanel, includeFirstCol: true);

            if (null != _sectionHeaderPanel)
                eg_vm.AddColumnsToGrid(_sectionHeaderPanel, includeFirstCol: true);

            if (null != _sectionCellsPanel)
                eg_vm.AddColumnsToGrid(_sectionCellsPanel, includeFirstCol: true);
        }

        private void EditorGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Pick up the current (possibly global) zoom for this instance.
            ZoomChanged -= OnZoomChanged;
            ZoomChanged += OnZoomChanged;
            ApplyZoom();
            if (!(this.DataContext is EditorGrid_VM eg_vm)) return;
            AutoSizeColumnsAndBindScrolls();
        }

        private void AutoSizeColumnsAndBindScrolls() {
            // Size the columns and apply the same sizes to the header/divider/
            // band/section def panels before binding scrollers/page-break.
            AutoSizeColumns();
            ApplyColumnDefsToPanels();
            BindScrollersAndPageBreak();
        }
        public void AutoSizeColumns()
        {
            List<List<double>> _dataRowsHeaderDivs = new List<List<double>>();
            // This assumes an EditorGrid_VM DataContext. Callers check the type before calling.
            EditorGrid_VM svm = this.DataContext as EditorGrid_VM;
            int r = 0;
            foreach (ColumnarRow_VM item in svm.Rows)
            {
                // Only the first 20 rows are measured, which bounds the cost on large sheets.
                // Wider content further down does not widen the column.
                if (20 <= r)
                    break;
                var itmWiths = item.GetMyCellWidths();
                _dataRowsHeaderDivs.Add(itmWiths);
                r++;
            }

            // Pass the user's stored widths for the grid's columns to the
            // unified autofit.
            var userCols = new List<double>();
            if (svm.spreadsheet != null && svm.spreadsheet._qq != null)
            {
                foreach (QueryColumn qc in svm.spreadsheet._qq.Columns)
                {
                    // The Icon column is skipped, as it is in ColDefs, so userCols lines up with
                    // ColDefs.
                    if (qc.qab.colType != QueryColumn.ColTypes.Icon)
                        userCols.Add(qc.qab.Width);
                }
            }
            svm.ApplyLargestColWidths(_dataRowsHeaderDivs, userCols);
            // Widen columns where needed so every band fits its text.
            svm.ApplyBandMinimumWidths(HeaderTypeface);
        }

        internal Typeface HeaderTypeface =>
            new Typeface(TextElement.GetFontFamily(this), FontStyles.Normal, FontWeights.DemiBold, FontStretches.Normal);

        private void SectionHeaderPanel_Initialized(object sender, EventArgs e)
        {
            _sectionHeaderPanel = (Grid)sender;
            ApplyColumnDefsToPanels();
        }

        private void SectionCellsPanel_Initialized(object sender, EventArgs e)
        {
            _sectionCellsPanel = (Grid)sender;
            ApplyColumnDefsToPanels();
        }

        private void BandPanel_Initialized(object sender, EventArgs e)
        {
            _bandPanel = (Grid)sender;
            ApplyColumnDefsToPanels();
        }

        private void Band_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // A truncated band shows its label (plus the set name, if any);
            // otherwise only the set name. Nothing to show => suppress.
            var tb = sender as TextBlock;
            if (tb?.DataContext is not SheetBand_VM bandVm) return;
            var full = TrimmedToolTip.IsTrimmed(tb)
                ? string.IsNullOrWhiteSpace(bandVm.SetName) ? bandVm.Label : bandVm.Label + Environment.NewLine + bandVm.SetName
                : bandVm.SetName;
            // Marking the event handled with nothing to show stops an empty tooltip from
            // appearing.
            if (string.IsNullOrWhiteSpace(full)) { e.Handled = true; return; }
            tb.ToolTip = full;
        }

        private void HeaderPanel_Initialized(object sender, EventArgs e)
        {
            _headerPanel = (Grid)sender;
            ApplyColumnDefsToPanels();
        }

        private void DividerPanel_Initialized(object sender, EventArgs e)
        {
            _dividerPanel = (Grid)sender;
            ApplyColumnDefsToPanels();
        }

        private async void OnHeader_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed)
                return;

            try
            {
                EditorGrid_VM egvm = (EditorGrid_VM)this.DataContext;
                egvm.SelectedColumn = (RowCol_VM)((Label)sender).Tag;
                ColumnHeaderContextFunctions.Menu mnu = new ColumnHeaderContextFunctions.Menu(this);
                // The menu is prepared with an empty activity list. It opens only after that
                // preparation finishes.
                await mnu.PrepForPopupAsync(new List<global::Telbevex.Base.Objects.ActivityInstance>());
                mnu.IsOpen = true;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a DataContext or Tag of the wrong type, is shown as a
                // notification rather than thrown out of the async void handler.
                Display.Notify("Column header error", ex.Message, Display2.Category.Error);
            }
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            RowCol_VM cvm = (RowCol_VM)((Thumb)sender).Tag;
            _dragStartWidth = cvm.Size.Value;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            RowCol_VM cvm = (RowCol_VM)((Thumb)sender).Tag;
            ((EditorGrid_VM)this.DataContext).ColumnResizingByDelta(cvm.Col, e.HorizontalChange);
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            RowCol_VM cvm = (RowCol_VM)((Thumb)sender).Tag;
            EditorGrid_VM eg_vm = (EditorGrid_VM)this.DataContext;
            // A drag counts as a change only if it was not cancelled and the width actually moved.
            // A drag that returns to its start width is reported as not committed.
            bool committed = !e.Canceled && cvm.Size.Value != _dragStartWidth;
            // NaN marks that no drag is running. It is set again here so a later comparison never
            // uses a stale start width.
            _dragStartWidth = double.NaN;
            eg_vm.ColumnResizingCompleted(cvm.Col, committed);
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            if (this.DataContext is not EditorGrid_VM eg_vm) return;
            var thumb = (Thumb)sender;
            RowCol_VM cvm = (RowCol_VM)thumb.Tag;
            // Cancel any resize state for the column before fitting, and keep
            // this gesture scoped to its own column.
            thumb.CancelDrag();
            eg_vm.AutoFitColumn(cvm.Col, HeaderTypeface);
            e.Handled = true;
        }

        // Enter/Down moves to the next row, Up to the previous row, staying on
        // the same column; both while reading and while editing.
        private void EditorGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Up && e.Key != Key.Down) return;
            if (Keyboard.FocusedElement is not DependencyObject focused) return;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // Plain Enter in the multi-line note editor = newline, not navigation.
            if (focused is TextBox tb && tb.AcceptsReturn && !ctrl) return;
            if (VisualTreeHelpers.FindParent<ColumnarRow>(focused)?.DataContext is not ColumnarRow_VM currentRow) return;
            var cellVm = FindCellVmForFocused(focused);
            if (cellVm == null) return;
            var vm = (EditorGrid_VM)this.DataContext;
            int idx = vm.Rows.IndexOf(currentRow);
            // The row may no longer be in Rows (for example, after a refresh). In that case the
            // key is ignored.
            if (idx < 0) return;
            int target = e.Key == Key.Up ? idx - 1 : idx + 1;
            // The first and last rows are edges. Pressing Up on row 0 or Down on the last row
            // leaves the key unhandled, so the focused control gets it.
            if (target < 0 || target >= vm.Rows.Count) return;
            FocusCellInRow(target, cellVm.Col);
            e.Handled = true;
        }

        // Walks up from the focused element to the first ancestor
        // FrameworkElement whose DataContext is a cell VM.
        private static BaseCell_VM? FindCellVmForFocused(DependencyObject? d)
        {
            while (d != null)
            {
                // The nearest cell VM wins, which gives the column of the innermost cell around
                // the focus.
                if (d is FrameworkElement fe && fe.DataContext is BaseCell_VM cellVm) return cellVm;
                d = VisualTreeHelper.GetParent(d);
            }
            return null;
        }

        private void FocusCellInRow(int rowIndex, int col)
        {
            var vm = (EditorGrid_VM)this.DataContext;
            // This guards the deferred retry, since Rows may shrink before it runs.
            if (rowIndex >= vm.Rows.Count) return;
            var targetRow = vm.Rows[rowIndex];
            // Layout is forced so the ItemContainerGenerator has containers for the rows currently
            // in view.
            rowItemsPanel.UpdateLayout();
            var currentContainer = rowItemsPanel.ItemContainerGenerator
                .ContainerFromItem(targetRow) as FrameworkElement;
            if (currentContainer == null)
            {
                // The row is not realized yet: scroll it into view and retry
                // after the layout pass.
                if (_focusRetrying) return;
                if (rowItemsPanel.Items.Count > rowIndex)
                {
                    var sv = VisualTreeHelpers.FindVisualChildren<ScrollViewer>(rowItemsPanel).FirstOrDefault(s => s.Name == "scrollCells");
                    // Rows are not realized, so a single retry runs on the dispatcher once a
                    // container may have appeared. The offset passed here is the row index, which
                    // gives a row position only under item-based scrolling.
                    if (sv != null) sv.ScrollToVerticalOffset(rowIndex);
                }
                // Background priority runs the retry after the pending layout and render passes,
                // so the scrolled-to row has had a chance to generate its container.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                _focusRetrying = true;
                try { FocusCellInRow(rowIndex, col); }
                finally { _focusRetrying = false; }
                }), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            var colRow = currentContainer as ColumnarRow
                ?? VisualTreeHelpers.FindVisualChildren<ColumnarRow>(currentContainer).FirstOrDefault();
            if (colRow == null) return;

            // Focus the editable leaf of the cell in the same column.
            var cell = VisualTreeHelpers.FindVisualChildren<FrameworkElement>(colRow)
                .FirstOrDefault(fe => fe.DataContext is BaseCell_VM bvm
                    && bvm.Col == col
                    && fe is (TextBoxBase or CheckBox or ComboBox or DatePicker));
            cell?.Focus();
        }

    }
}
