/*
 * Holds the state behind the spreadsheet grid: status captions, the column picked from a header
 * menu, and row selection, on top of the rows and column definitions from BaseGrid_VM. Row
 * selection, right-clicks and key presses arrive as Prism events subscribed in the constructor.
 * Right-clicks open the cell menu, and selection events drive shift-click range selection. Fill
 * down, paste, sort and dropped files work directly on the ColumnarRow_VM rows or hand off to the
 * owning SpreadsheetControl. _auto_selecting_rows is raised while the view model sets row
 * selection itself, so selection events arriving meanwhile are ignored.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.Spreadsheet.Editors.CellTypes;
using Telbevex.WpfInterop;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
    /// <summary>
    /// GridControl_VM
    /// </summary>
    public class GridControl_VM : BaseGrid_VM, IDisposable
    {
        #region Helpers
        private string _StatusPanelCaptionLeft;
        private string _StatusPanelCaptionRight;
        private bool disposedValue;

        /// <summary>
        /// The owning control, used by Paste, SortAsync and the grid's column sizing; Dispose sets
        /// it to null.
        /// </summary>
        public SpreadsheetControl spreadsheet { get; private set; }

        public string StatusPanelCaptionLeft
        {
            get => _StatusPanelCaptionLeft;
            set
            {
                _StatusPanelCaptionLeft = value;
                RaisePropertyChanged(nameof(StatusPanelCaptionLeft));
            }
        }

        public string StatusPanelCaptionRight
        {
            get => _StatusPanelCaptionRight;
            set
            {
                _StatusPanelCaptionRight = value;
                RaisePropertyChanged(nameof(StatusPanelCaptionRight));
            }
        }

        /// <summary>
        /// Set by the header right-click in GridControl before the column menu opens; FillDown
        /// reads it to choose the column.
        /// </summary>
        public RowCol_VM SelectedColumn { get; set; }
        #endregion

        #region Constructor
        public GridControl_VM(IEventAggregator ea, SpreadsheetControl spreadsheet)
        {
            this.spreadsheet = spreadsheet;
            //for testing only
            _IsSelected = false;
            ColDefs.Add(new RowCol_VM("1"));
            ColDefs.Add(new RowCol_VM("2"));

            // Each handler receives the payload published for its event: key presses, row
            // selections and cell right-clicks.
            ea.GetEvent<PrismEventAggregator.GridRowKeyPressedEvent>().Subscribe(GridRowKeyPressed);
            ea.GetEvent<PrismEventAggregator.GridRowSelectedEvent>().Subscribe(GridRowSelected);
            ea.GetEvent<PrismEventAggregator.GridCellRightClickedEvent>().Subscribe(GridCellRightClicked);
        }

        #region Dispose
        /// <summary>
        /// The base class is disposed on every call, while the local cleanup runs once and only
        /// releases the spreadsheet reference.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposedValue)
            {
                if (disposing)
                {
                    spreadsheet = null;
                }
                disposedValue = true;
            }
        }
        #endregion

        #endregion

        #region Methods
        // if we change collection
        // notify
        public void RaiseColDefsPropertyChanged()
        {
            RaisePropertyChanged(nameof(ColDefs));
        }


        public List<ActivityInstance> GetAllActivities()
        {
            var result = new List<ActivityInstance>();
            // Returns one activity per row in row order, so the list lines up with Rows. Every row
            // must be a ColumnarRow_VM or the cast throws.
            foreach (var row in Rows)
                result.Add(((ColumnarRow_VM)row).ai);
            return result;
        }

        public List<ActivityInstance> GetSelectedActivities()
        {
            var result = new List<ActivityInstance>();
            foreach (var row in Rows)
            {
                // IsSelected is nullable, so a null row counts as unselected, the same as false.
                if (((ColumnarRow_VM)row).IsSelected == true)
                    result.Add(((ColumnarRow_VM)row).ai);
            }
            return result;
        }

        public async Task FillDown()
        {
            var firstselected = true;
            // ColDefs positions run one ahead of cell positions, so a column at ColDefs index 3
            // reads Cells[2]. A SelectedColumn missing from ColDefs gives -1 and so an
            // out-of-range cell index.
            var colnum = ColDefs.IndexOf(SelectedColumn);
            object firstselectedvalue = null;

            foreach (var row in Rows)
            {
                // The first selected row only supplies the value and is itself left unchanged;
                // rows above it are skipped. If its cell is not a DataRec_VM, the value stays null
                // and null is filled down.
                if (firstselected)
                {
                    if (((ColumnarRow_VM)row).IsSelected == true)
                    {
                        var c = (Cell_VM)((ColumnarRow_VM)row).Cells[colnum - 1];
                        if (c is DataRec_VM)
                            firstselectedvalue = ((DataRec_VM)c).dr.v;
                        firstselected = false;
                    }
                    continue;
                }

                // Each later selected row with a DataRec_VM cell gets the same value and raises
                // its change; unselected rows are left alone. Example: with rows 2, 4 and 7
                // selected and row 2 holding 10, rows 4 and 7 become 10.
                if (((ColumnarRow_VM)row).IsSelected == true)
                {
                    var c = (Cell_VM)((ColumnarRow_VM)row).Cells[colnum - 1];
                    if (c is DataRec_VM)
                    {
                        if (((DataRec_VM)c).da.C == DataAtt.DataTypes.Date)
                        {
                            ((DataRec_VM)c).dr.v = firstselectedvalue;
                            ((DataRec_VM)c).RaiseValueChanged();
                        }
                        else
                        {
                            ((DataRec_VM)c).dr.v = firstselectedvalue;
                            ((DataRec_VM)c).RaiseValueChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Item1 and Item2 of the reference give the start row and column. The paste returns how
        /// many cells it skipped, and any non-zero count is shown as a warning.
        /// </summary>
        public async Task Paste(Tuple4_IntIntIntInt cellRef)
        {
            var c = spreadsheet.ediGrid;
            var startrow = cellRef.Item1;
            var startcol = cellRef.Item2;
            var r = await PasteFromExcel.Go(c, startrow, startcol);
            if (r > 0)
                Display.Notify("Paste from Excel", $"{r} cell(s) were skipped due to invalid format.", Display2.Category.warning);
        }

        /// <summary>
        /// A failed sort is shown to the user as a notification rather than thrown on.
        /// </summary>
        public async Task SortAsync(int sortDir)
        {
            try
            {
                // new user requested sort, prepare it and drop new table in when it's done.
                await spreadsheet.Sort(sortDir);
            }
            catch (Exception e)
            {
                Display.Notify("Sort Error", e.Message, Display2.Category.critical);
            }
        }

        #endregion

        #region Selection Controlling
        private bool? _IsSelected;
        public bool? IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));

                // Without rows, only the stored value and its change notice are updated. Otherwise
                // the value, null included, is copied to every row while the flag is up.
                if (Rows == null)
                    return;

                _auto_selecting_rows = true;
                foreach (var r in Rows)
                    ((ColumnarRow_VM)r).IsSelected = _IsSelected;
                _auto_selecting_rows = false;
            }
        }
        #endregion

        #region Events From The Spreadsheet
        /// <summary>
        /// The menu receives the clicked cell reference and an empty object list, and opens once it
        /// is prepared.
        /// </summary>
        private async void GridCellRightClicked(Tuple4_IntIntIntInt value)
        {
            var mnu = new CellContextFunctions.Menu(this, value);
            await mnu.PrepForPopupAsync(new List<Obj>());
            mnu.IsOpen = true;
        }

        private void GridRowKeyPressed(Tuple<int, int, Key> value)
        {
        }
        #endregion

        #region Selecting With Shift Block And Arrow
        /// <summary>
        /// _last_row_selection is the anchor from the last plain click. _last_row_shift_actioned is
        /// the last shift-clicked row, whose range is undone before a new one is applied. In both,
        /// Item1 is the selection state and Item2 the row number.
        /// </summary>
        private bool _auto_selecting_rows;
        private Tuple<bool, int, int> _last_row_selection;
        private Tuple<bool, int, int> _last_row_shift_actioned;

        private void GridRowSelected(Tuple<bool, int, int> value)
        {
            if (_auto_selecting_rows)
                return;

            // The very first event only records the anchor.
            if (_last_row_selection == null)
            {
                _last_row_selection = value;
                _last_row_shift_actioned = null;
                return;
            }

            // Without Shift held, the clicked row becomes the new anchor and any earlier shift
            // range is forgotten.
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                _last_row_selection = value;
                _last_row_shift_actioned = null;
                return;
            }

            // Example: with anchor row 5 selected, a shift-click on row 9 selects rows 5 to 9. A
            // later shift-click on row 7 first clears rows 5 to 9, then selects rows 5 to 7, so
            // rows 8 and 9 end up cleared. The range takes the anchor's state, so a deselected
            // anchor clears the range instead.
            var current = value.Item2;
            var value_to_use_for_shift_block = _last_row_selection.Item1;
            var anchor = _last_row_selection.Item2;
            if (_last_row_shift_actioned != null)
                SelectRange(_last_row_shift_actioned.Item2, anchor, !value_to_use_for_shift_block);
            SelectRange(current, anchor, value_to_use_for_shift_block);
            _last_row_shift_actioned = value;
        }

        private void SelectRange(int row1, int row2, bool select)
        {
            // Equal rows change nothing, so shift-clicking the anchor itself, or undoing a range
            // that ended on the anchor, leaves the selection as it is.
            if (row1 == row2)
                return;

            int from, to;
            if (row1 > row2)
            {
                from = row2;
                to = row1;
            }
            else
            {
                from = row1;
                to = row2;
            }

            // Bounds are inclusive and are matched against each row's row number, not its position
            // in Rows. The flag stops the selection events this raises from re-entering
            // GridRowSelected.
            _auto_selecting_rows = true;
            foreach (ColumnarRow_VM r in Rows)
            {
                if ((r.row >= from) && (r.row <= to))
                    r.IsSelected = select;
            }
            _auto_selecting_rows = false;
        }

        public void UpdateSelectedCount()
        {
            // Only rows with IsSelected true are counted, and zero clears the caption rather than
            // showing "0 selected".
            var n = Rows.Where(x => ((ColumnarRow_VM)x).IsSelected == true).Count();
            if (n == 0)
            {
                StatusPanelCaptionLeft = "";
                return;
            }
            StatusPanelCaptionLeft = $"{n} selected";
        }
        #endregion

        #region Handles dropped files
        public void ApplyDroppedFiles(ColumnarRow_VM target, string[] fullPaths)
        {
            // Nothing happens without a target row or at least one path.
            if (target == null || fullPaths == null || fullPaths.Length == 0)
                return;

            var rows_selected = new List<ColumnarRow_VM>();
            foreach (ColumnarRow_VM row in this.Rows)
                if (row.IsSelected == true)
                    rows_selected.Add(row);

            // Dropping onto a row that belongs to a multi-row selection gives the files to every
            // selected row. Otherwise only the target gets them and is then selected, and other
            // rows keep their selection. Example: with rows 1 to 3 selected, a drop on row 2 adds
            // to all three, while a drop on row 5 adds to row 5 alone.
            if ((target.IsSelected == true) && (rows_selected.Count > 1))
            {
                foreach (var row in rows_selected)
                    row.AddPendingFiles(fullPaths);
            }
            else
            {
                target.AddPendingFiles(fullPaths);
                target.IsSelected = true;
            }
        }
        #endregion
    }
}
