/*
 * View models for a grid whose rows are each laid out in their own WPF Grid. The grid view model
 * holds the master widths in ColDefs and copies every width change by column index into each row's
 * own ColDefs, which keeps the rows aligned. Finished resizes are also written to the column's
 * qab. Auto-fit waits for ContextIdle, measures up to 21 rendered rows, and gives each column its
 * widest measurement plus 20. Disposal clears ColDefs in the base first, then disposes the rows
 * and, through them, their cells.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using System; 
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Telbevex.UI.Core.Cells;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.BindableMVVMGrid
{
    public class BaseGrid_VM : BaseColDefs_VM, IDisposable
    {
        public ObservableCollection<BaseRow_VM> Rows { get; private set; } = new ObservableCollection<BaseRow_VM>();

        // Dispose pattern
        protected override void Dispose(bool disposing)
        {
            // Each class keeps its own private disposedValue, so a second Dispose call is skipped
            // independently at every level.
            base.Dispose(disposing);  
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Rows != null)
                        foreach (var x in Rows)
                            x.Dispose();
                    // After disposal Rows is null. The resize methods loop over Rows, so they must
                    // not be called on a disposed grid.
                    Rows = null;
                }
                disposedValue = true;
            }
        }
        private bool disposedValue;
        //

        public void ApplyLargestColWidths(List<List<double>> col_widths, List<double> existing_col_widths)
        {
            // col_widths holds one list per measured row, each giving widths by column index. Null
            // or empty input leaves every column as it is.
            if (col_widths == null || col_widths.Count == 0)
                return;
            for (int i = 0; i < ColDefs.Count; i++)
            {
                // An exception for one column, such as a later row with fewer entries than the
                // first, leaves that column unchanged, and the loop continues with the next.
                try
                {
                    // The first row's entry count bounds which columns are handled. Columns past
                    // it keep their current size.
                    if (i < col_widths[0].Count)
                    {
                        // A positive existing width wins over any measurement.
                        if (existing_col_widths != null && existing_col_widths.Count > i && existing_col_widths[i] > 0)
                        {
                            ColDefs[i].Size = new GridLength(existing_col_widths[i]);
                            ColumnResizingCompleted(i, false);
                        }
                        else
                        {
                            // Example: if column 2 measures 80, 135 and 110 in three rows, the
                            // widest is 135, so the column becomes 155 pixels.
                            var byWidth = col_widths.OrderByDescending(x => x[i]).ToList();
                            if (byWidth != null && byWidth.Count > 0)
                            {
                                var widest = byWidth[0];
                                ColDefs[i].Size = new GridLength(widest[i] + 20);
                                ColumnResizingCompleted(i, false);
                            }
                        }
                    }
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Used during a live drag. It adds the delta to the current width and pushes it to every
        /// row, but does not touch qab. ColumnResizingCompleted records the width.
        /// </summary>
        public void ColumnResizingByDelta(int col /*0-based*/, double change_value)
        {
            var new_col_width = new GridLength(ColDefs[col].Size.Value + change_value);
            ColDefs[col].Size = new_col_width;
            foreach (var row in Rows)
                row.ColumnResizeTo(col, new_col_width.Value);
        }

        public void ColumnResizingCompleted(int col, bool byUser = false)
        {
            var new_col_width = ColDefs[col].Size.Value;
            // With no qab the width only reaches the rows. byUser marks the width as chosen so it
            // is kept.
            if (ColDefs[col].qab != null)
            {
                ColDefs[col].qab.Width = new_col_width;
                if (byUser) ColDefs[col].qab.WidthIsChosen = true;
            }
            foreach (var row in Rows)
                row.ColumnResizeTo(col, new_col_width);
        }

        #region Auto Fit
        public void AutoSizeColumns(ItemsControl itemsPanel)
        {
            // Use Dispatcher to measure after items are rendered
            itemsPanel.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ContextIdleCall(itemsPanel);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public void ContextIdleCall(ItemsControl itemsPanel)
        {
            var col_widths = new List<List<double>>();
            // Samples rows 0 to 20, so at most 21 rows.
            for (int row = 0; row < itemsPanel.Items.Count && row <= 20; row++)
            {
                // Get the item's container (a ContentPresenter)
                var container = (ContentPresenter)itemsPanel.ItemContainerGenerator.ContainerFromItem(itemsPanel.Items[row]);
                // Containers that are not realised come back null and are skipped.
                if (container != null && container.ContentTemplate != null && container.ContentTemplate.HasContent)
                {
                    container.ApplyTemplate();
                    // Find the child control with binding to "rowItem"
                    var row_control = (IRowControl)container.ContentTemplate.FindName("rowItem", container);
                    // The row template is expected to hold an element named rowItem that
                    // implements IRowControl.
                    var col_sizes = row_control.GetAutoFitColumnMeasurements();
                    col_widths.Add(col_sizes);
                }
            }
            // No existing widths are passed, so every handled column takes its measured width.
            ApplyLargestColWidths(col_widths, null);
        }
        #endregion
    }

    public class BaseRow_VM : BaseColDefs_VM, IDisposable
    {
        public ObservableCollection<BaseCell_VM> Cells { get; private set; } = new ObservableCollection<BaseCell_VM>();
        private int _row;
        public int row { get { return _row; } }

        public BaseRow_VM(int row, int colCount)
        {
            _row = row;

            // Column captions run "0" to colCount-1, and each column starts at the RowCol_VM
            // default of 100 pixels.
            for (int i = 0; i < colCount; i++)
                ColDefs.Add(new RowCol_VM($"{i}"));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing); 
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Cells != null)
                    {
                        foreach (var cell in Cells)
                            cell.Dispose();
                        Cells.Clear();
                        Cells = null;
                    }
                }
                disposedValue = true;
            }
        }
        private bool disposedValue;

        public void ColumnResizeTo(int col, double value)
        {
            // Changes only this row. The grid calls this once per row to keep every row in step.
            ColDefs[col].Size = new GridLength(value);
        }
    }

    public class BaseColDefs_VM : Base_VM, IDisposable
    {
        public ObservableCollection<RowCol_VM> ColDefs { get; private set; } = new ObservableCollection<RowCol_VM>();

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ColDefs != null)
                    {
                        ColDefs.Clear();
                        ColDefs = null;
                    }
                }
                disposedValue = true;
            }
        }
        private bool disposedValue;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Example: with four ColDefs and includeFirstCol false, three grid columns are added,
        /// bound to ColDefs 1 to 3.
        /// </summary>
        public void AddColumnsToGrid(Grid grd, bool includeFirstCol)
        {
            // Columns are cleared before the null check, so a disposed view model leaves the grid
            // with no columns.
            grd.ColumnDefinitions.Clear();
            int col = 0;
            if (ColDefs == null)
                return;
            foreach (var rcol in ColDefs)
            {
                if ((col > 0)|| includeFirstCol)
                {
                    // The binding source is the RowCol_VM itself, so every Size set by the resize
                    // methods resizes the bound grid column directly.
                    Binding b = new Binding
                    {
                        Path = new PropertyPath("Size"),
                        Source = rcol
                    };

                    ColumnDefinition c = new ColumnDefinition();
                    BindingOperations.SetBinding(c, ColumnDefinition.WidthProperty, b);
                    grd.ColumnDefinitions.Add(c);
                }
                col++;
            }
        }
    }

    public class RowCol_VM(string caption) : Base_VM
    {
        string _Caption = caption;
        public string Caption
        {
            get => _Caption;
            set { _Caption = value; RaisePropertyChanged(nameof(Caption)); }
        }

        #region Sizing

        GridLength _Size = new GridLength(100);
        public GridLength Size
        {
            get => _Size;
            set { _Size = value; RaisePropertyChanged(nameof(Size)); }
        }
        #endregion

        /// <summary>
        /// Carries the persisted width and sort state for the column. When it is null, the width is
        /// not persisted and sort indicators have nothing to read.
        /// </summary>
        public QueryAttributeBase qab { get; set; } = null;

        bool _IsSingleLine = false;
        public bool IsSingleLine
        {
            get => _IsSingleLine;
            set { _IsSingleLine = value; RaisePropertyChanged(nameof(IsSingleLine)); }
        }

        public int Col { get; set; }

        /// <summary>
        /// With qab null, null compared with 0 is unequal, so IsSortVisible reads true while
        /// IsSortAscending reads false. Any nonzero Sort_dir other than 1 shows as not ascending.
        /// </summary>
        public bool IsSortVisible => qab?.Sort_dir != 0;
        public bool IsSortAscending => qab?.Sort_dir == 1;

        /// <summary>
        /// Notifies the header that the column's sort changed in the query layer, so the
        /// sort indicators re-read the QueryAttributeBase.
        /// </summary>
        public void RaiseSortChanged()
        {
            RaisePropertyChanged(nameof(IsSortVisible));
            RaisePropertyChanged(nameof(IsSortAscending));
        }

        public override string ToString()
        {
            // A caption of Name with a 100-pixel width gives "Name - 100".
            return _Caption + " - " + _Size.ToString(); 
        }
    }
}
