/*
 * Builds the right-click menu for a column header. It offers sorting, filling down, copying a
 * column and fitting widths, plus two check items that switch the selected column between wrapped
 * and single-line text. Each function gets the grid's EditorGrid_VM from gridControl.DataContext
 * when it runs, and finds its column through that view model's SelectedColumn and that column's
 * position in ColDefs. The wrap pair is set from the selected column when the menu is built and
 * kept in step by SetSingleLine. PrepForPopupAsync hides the pair when the column has no text
 * cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Spreadsheet.Editors.ColumnHeaderContextFunctions
{
    public class Menu : ContextFunctions.BaseMenu
    {
        /// <summary>
        /// The functions in this file cast this grid's DataContext to EditorGrid_VM when they run,
        /// so it must hold one.
        /// </summary>
        public EditorGrid gridControl { get; private set; }

        /// <summary>
        /// Kept as a field together with the two wrap items, so that PrepForPopupAsync can show or
        /// hide all three after they are added.
        /// </summary>
        private readonly Separator _wrapSeparator = new Separator();
        private readonly MenuItem _wrap = new MenuItem
        {
            Header = "Wrap text",
            IsCheckable = true,
            ToolTip = "Show all of this column's text. Rows grow to fit it."
        };
        private readonly MenuItem _singleLine = new MenuItem
        {
            Header = "Single line",
            IsCheckable = true,
            ToolTip = "Show the first line of this column's text only. Point at a cell to read all of it."
        };

        // Re-entrancy latch for the two wrap items, which reflect one shared column property rather than
        // act independently: setting one must not bounce into setting the other.
        private bool _syncingWrap;

        /// <summary>
        /// Items appear in the order they are added here: the sort, fill and copy functions, a
        /// separator, the two width functions, then the wrap group last.
        /// </summary>
        public Menu(EditorGrid gridControl)
        {
            this.gridControl = gridControl;
            Items.Add(new ContextFunctions.BaseMenuItem(new SortAscending(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new SortDescending(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new FillDown(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new FillDownAllColumns(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new CopyColumn(this), ci));
            Items.Add(new Separator());
            Items.Add(new ContextFunctions.BaseMenuItem(new AutoFitColumnWidth(this), ci));
            Items.Add(new ContextFunctions.BaseMenuItem(new ResetAllColumnWidths(this), ci));
            AddWrapItems();
        }

        /// <summary>
        /// The selected column's position in ColDefs, or -1 when SelectedColumn is not one of them.
        /// </summary>
        private int SelectedColumnIndex
        {
            get
            {
                EditorGrid_VM vm = (EditorGrid_VM)gridControl.DataContext;
                return vm.ColDefs.IndexOf(vm.SelectedColumn);
            }
        }

        /// <summary>
        /// The check states are read once, here. An index of 0 or -1 never counts as single line,
        /// so the first column, or a column that isn't found, shows Wrap text ticked. Example: a
        /// selected column at index 2 with IsSingleLine true ticks Single line and clears Wrap
        /// text.
        /// </summary>
        private void AddWrapItems()
        {
            EditorGrid_VM vm = (EditorGrid_VM)gridControl.DataContext;
            int idx = SelectedColumnIndex;
            bool single = idx > 0 && vm.ColDefs[idx].IsSingleLine;
            _wrap.IsChecked = !single;
            _singleLine.IsChecked = single;

            System.Windows.Automation.AutomationProperties.SetAutomationId(_wrap, "ColumnHeader.WrapText");
            System.Windows.Automation.AutomationProperties.SetName(_wrap, "Wrap text");
            System.Windows.Automation.AutomationProperties.SetAutomationId(_singleLine, "ColumnHeader.SingleLine");
            System.Windows.Automation.AutomationProperties.SetName(_singleLine, "Single line");
            // Each item drives the same setting from both of its states. Ticking Wrap text or
            // clearing Single line means multi-line; the reverse means single line.
            _wrap.Checked += (s, e) => SetSingleLine(false);
            _wrap.Unchecked += (s, e) => SetSingleLine(true);
            _singleLine.Checked += (s, e) => SetSingleLine(true);
            _singleLine.Unchecked += (s, e) => SetSingleLine(false);
            Items.Add(_wrapSeparator);
            Items.Add(_wrap);
            Items.Add(_singleLine);
        }

        /// <summary>
        /// Sets both check marks and then the column itself. Setting IsChecked fires the other
        /// item's handler, which calls back into this method, and the latch makes that call return
        /// at once. Example: clicking Single line calls SetSingleLine(true), which clears Wrap
        /// text. Its Unchecked handler calls SetSingleLine(true) again and stops at the latch, so
        /// SetColumnSingleLine runs only once. The finally releases the latch even if
        /// SetColumnSingleLine throws, so later clicks still work.
        /// </summary>
        private void SetSingleLine(bool single)
        {
            if (_syncingWrap) return;
            _syncingWrap = true;
            try
            {
                _wrap.IsChecked = !single;
                _singleLine.IsChecked = single;
                ((EditorGrid_VM)gridControl.DataContext).SetColumnSingleLine(SelectedColumnIndex, single);
            }
            finally { _syncingWrap = false; }
        }

        /// <summary>
        /// The selected column is looked up again each time the menu opens. The result is true when
        /// either the base menu reports a selection or the column holds text, so the wrap items
        /// alone can make it true.
        /// </summary>
        public override async Task<bool> PrepForPopupAsync(List<Base.Objects.Obj> selection)
        {
            bool anySelected = await base.PrepForPopupAsync(selection);
            // The wrap items are only shown when the column holds text.
            bool hasText = ((EditorGrid_VM)gridControl.DataContext).ColumnHasTextCells(SelectedColumnIndex);
            Visibility v = hasText ? Visibility.Visible : Visibility.Collapsed;
            _wrapSeparator.Visibility = v;
            _wrap.Visibility = v;
            _singleLine.Visibility = v;
            return anySelected || hasText;
        }

        /// <summary>
        /// Fixed at true, so the functions that test it are never turned away by it.
        /// </summary>
        public bool IsSingleColumnSelected => true;
    }

    /// <summary>
    /// Runs the grid view model's FillDown on the selected column, after the user answers a Yes/No
    /// confirmation.
    /// </summary>
    public class FillDown : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public FillDown(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Fill Down";
            Icon = Base.Objects.AppIcon.ArrowDown;
        }

        /// <summary>
        /// Offered only for a column past the first whose query column is template attribute data.
        /// The query column is read at colIndex - 1, so ColDefs position 3 is checked against
        /// _qq.Columns[2]. Because of that offset, the upper bound allows colIndex to equal
        /// Columns.Count.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            if (!menu.IsSingleColumnSelected)
                return false;

            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;
            int colIndex = tg.ColDefs.IndexOf(tg.SelectedColumn);

            // Disable on first column
            if (colIndex <= 0 || colIndex > tg.spreadsheet._qq.Columns.Count)
                return false;

            // Only editable columns can be filled (no effective-date attribute exists any more)
            Base.DataResults.SpreadsheetQuery.QueryColumn prevColumn = tg.spreadsheet._qq.Columns[colIndex - 1];
            if (prevColumn.colType == Base.DataResults.SpreadsheetQuery.QueryColumn.ColTypes.TemplateAttributeData)
                return true;

            return false;
        }

        public override async Task GoAsync()
        {
            // Any answer other than Yes returns before the grid is touched.
            if (Display2.QuestionDialog("Are you sure?", "This function will take the value of the first selected row in this column and " +
                "populate all other selected rows with this value.") != System.Windows.MessageBoxResult.Yes) return;

            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;
            tg.FillDown();
        }
    }

    // Fill Down across the whole sheet, as a right-click function. Where Fill Down copies one cell into its own
    // column, this copies every editable value of the first ticked row into the other ticked rows.
    public class FillDownAllColumns : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public FillDownAllColumns(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Fill Down All Columns";
            tooltip = "Copy every value of the first ticked row into the other ticked rows";
            Icon = Base.Objects.AppIcon.ArrowDown;
        }

        /// <summary>
        /// Offered when at least one column is template attribute data. Columns whose qab is null
        /// fall out through the null-conditional instead of throwing.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;
            return tg.ColDefs.Any(c => c.qab?.colType == Base.DataResults.SpreadsheetQuery.QueryColumn.ColTypes.TemplateAttributeData);
        }

        public override async Task GoAsync()
        {
            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;

            // Counts only ColumnarRow_VM rows whose IsSelected is exactly true. With fewer than
            // two, there is no source row plus a target row, so the user is told and nothing runs.
            if (tg.Rows.OfType<ColumnarRow_VM>().Count(r => r.IsSelected == true) < 2)
            {
                Display.Notify("Fill Down All Columns",
                    "Tick two or more rows first. The first ticked row is copied into the others.",
                    Telbevex.WpfInterop.Display2.Category.Error);
                return;
            }

            if (Display2.QuestionDialog("Are you sure?", "This function will take every value of the first selected row and " +
                "populate all other selected rows with these values, in every column that can be edited.")
                != System.Windows.MessageBoxResult.Yes) return;

            // A result of 0 from the view model is reported to the user as nothing to fill, rather
            // than passing silently.
            if (tg.FillDownAllColumns() == 0)
            {
                Display.Notify("Fill Down All Columns",
                    "Nothing to fill. The first ticked row has no values that can be edited in the other ticked rows.",
                    Telbevex.WpfInterop.Display2.Category.Error);
            }
        }
    }

    // Copy the whole column to the clipboard as newline-separated text.
    public class CopyColumn : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public CopyColumn(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Copy Column";
            tooltip = "Copy this column's values, one per line, from the ticked rows (or all rows if none are ticked)";
            Icon = Base.Objects.AppIcon.Copy;
        }

        public override async Task<bool> IsValidAsync()
        {
            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;
            // Requires a selected column that is still in ColDefs, so GoAsync never passes an
            // index of -1.
            return tg.SelectedColumn != null && tg.ColDefs.Contains(tg.SelectedColumn);
        }

        public override async Task GoAsync()
        {
            EditorGrid_VM tg = (EditorGrid_VM)menu.gridControl.DataContext;
            int idx = tg.ColDefs.IndexOf(tg.SelectedColumn);

            // Say something rather than nothing if the column held no values to copy.
            if (CopyToExcel.GoColumn(menu.gridControl, idx) == 0)
                Display.Notify("Copy Column", "Nothing to copy.", Telbevex.WpfInterop.Display2.Category.Error);
        }
    }

    public class SortAscending : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public SortAscending(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Sort Ascending";
            tooltip = "(A-Z)";
            Icon = Base.Objects.AppIcon.ArrowUp;
        }

        public override async Task<bool> IsValidAsync()
        {
            return menu.IsSingleColumnSelected;
        }

        public override async Task GoAsync()
        {
            // SortAsync takes a numeric direction: 1 here for ascending, and 2 in SortDescending.
            await ((EditorGrid_VM)menu.gridControl.DataContext).SortAsync(1);
        }
    }

    public class SortDescending : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public SortDescending(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Sort Descending";
            tooltip = "(Z-A)";
            Icon = Base.Objects.AppIcon.ArrowDown;
        }

        public override async Task<bool> IsValidAsync()
        {
            return menu.IsSingleColumnSelected;
        }

        public override async Task GoAsync()
        {
            await ((EditorGrid_VM)menu.gridControl.DataContext).SortAsync(2);
        }
    }

    // Fits the selected column to its heading and values.
    public class AutoFitColumnWidth : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public AutoFitColumnWidth(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Auto-fit Column Width";
            tooltip = "Fit this column to its heading and values";
            Icon = Base.Objects.AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            EditorGrid_VM vm = (EditorGrid_VM)menu.gridControl.DataContext;
            // The selected column has to exist, and to still be one of this sheet's columns.
            return vm.SelectedColumn != null && vm.ColDefs.Contains(vm.SelectedColumn);
        }

        public override async Task GoAsync()
        {
            EditorGrid_VM vm = (EditorGrid_VM)menu.gridControl.DataContext;
            // Measured with the header's typeface.
            vm.AutoFitColumn(vm.ColDefs.IndexOf(vm.SelectedColumn), menu.gridControl.HeaderTypeface);
        }
    }

    public class ResetAllColumnWidths : ContextFunctions.BaseFunction
    {
        private Menu menu => (Menu)cm;

        public ResetAllColumnWidths(ContextFunctions.BaseMenu cm)
            : base(cm)
        {
            caption = "Reset All Column Widths";
            tooltip = "Fit every column to its heading and values";
            Icon = Base.Objects.AppIcon.User;
        }

        /// <summary>
        /// Offered whatever column is selected, or none.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        /// <summary>
        /// Refits every column using the same header typeface that Auto-fit uses for a single
        /// column.
        /// </summary>
        public override async Task GoAsync()
        {
            ((EditorGrid_VM)menu.gridControl.DataContext).ResetAllColumnWidths(menu.gridControl.HeaderTypeface);
        }
    }
}
