/*
 * Pastes tab-style clipboard text into the editor grid, row by row and cell by cell, and reports
 * how many values could not be stored. Go reads and checks the clipboard text, splits it into rows
 * with ClipboardGridParser, and hands each row that fits to GoRow. GoRow selects the target row,
 * then writes each clipboard column into the cell at the same offset from the start column,
 * converting the text by the cell's data type. The result is the sum of the per-row failure
 * counts.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.UI.Core.Cells;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.Spreadsheet
{
    internal class PasteFromExcel
    {
        /// <summary>
        /// The same separator both gates the input in Go and splits it into rows, so the two steps
        /// always agree.
        /// </summary>
        static string lnf = Environment.NewLine; //might be better to hardcode a crlf, but probably doesn't matter

        /// <summary>
        /// The start row is one-based, but startColIndex is used directly as a zero-based index
        /// into each row's Cells.
        /// </summary>
        public static async Task<int> Go(EditorGrid gridControl, int start_row_index_one_based, int startColIndex)
        {
            string tNV = null;
            int added = 0;
            try
            {
                tNV = System.Windows.Clipboard.GetText(TextDataFormat.Text);
            }
            catch (Exception _)
            {
                throw new Exception("Error retrieving input from clipboard.");
            }
            // Text with no line separator is rejected, so a single value copied without a trailing
            // newline counts as invalid.
            if (tNV == null || tNV.Length == 0 || !tNV.Contains(lnf))
            {
                throw new Exception("Invalid input.");
            }

            var clip_rows = ClipboardGridParser.Parse(tNV, lnf);
            var vm = (EditorGrid_VM)gridControl.DataContext;
            // Only the number of rows returned here is pasted, starting at the given row, so no
            // row index past the grid is used.
            int rowsToProcess = ClipboardGridParser.RowsThatFit(clip_rows.Count, start_row_index_one_based, vm.Rows.Count);
            for (int i = 0; i < rowsToProcess; ++i)
            {
                // The value returned from Go is this sum of GoRow failure counts.
                added += GoRow(vm, clip_rows[i], start_row_index_one_based + i, startColIndex);
            }
            return added;
        }

        private static int GoRow(EditorGrid_VM vm, string[] cols, int row_index_one_based, int startColIndex)
        {
            int failures = 0;
            if (cols == null || cols.Length == 0) return 0;
            // Converts to a zero-based index: start row 3 with i = 1 gives row 4, which is
            // Rows[3].
            var vRowData = (ColumnarRow_VM)vm.Rows[row_index_one_based - 1];
            if (!vRowData.IsSelected.GetValueOrDefault())
            {
                vRowData.IsSelected = true;
            }
            for (int i = 0; i < cols.Length; ++i)
            {
                // Clipboard column i lands in cell i + startColIndex. With a start column of 2 and
                // five values, cells 2 to 6 are filled, and any past Cells.Count are dropped.
                int cindex = i + startColIndex;
                if (cindex < vRowData.Cells.Count)
                {
                    try
                    {
                        var cell = vRowData.Cells[cindex];
                        // Cells that are not DataRec_VM or are not editable are skipped and do not
                        // count as failures.
                        if (cell is DataRec_VM dr_VM && dr_VM.isEditable)
                        {
                            string nv = ClipboardGridParser.Unquote(cols[i]);
                            switch (dr_VM.da.C) //we are editing it, so we don't look for Category.Auo because those are read-only
                            {
                                case DataAtt.DataTypes.String:
                                case DataAtt.DataTypes.Barcode:
                                case DataAtt.DataTypes.Hyperlink:
                                case DataAtt.DataTypes.Currency:
                                    dr_VM.ValueString = nv;
                                    dr_VM.RaiseValueChanged();
                                    break;
                                case DataAtt.DataTypes.Numeric:
                                    // A blank value is accepted and clears the cell, and any other
                                    // text must parse as a double in the current culture.
                                    if (string.IsNullOrWhiteSpace(nv) || double.TryParse(nv, out _))
                                    {
                                        dr_VM.ValueString = nv;
                                        dr_VM.RaiseValueChanged();
                                    }
                                    else
                                    {
                                        ++failures;
                                    }
                                    break;
                                case DataAtt.DataTypes.Date:
                                    // The cast expects every Date cell to be a DateCell_VM. If it
                                    // is not, the exception is caught below and the cell is
                                    // skipped without counting a failure.
                                    DateCell_VM dt_vm = (DateCell_VM)cell;
                                    if (string.IsNullOrWhiteSpace(nv))
                                    {
                                        dt_vm.ValueDate = null;
                                        dr_VM.RaiseValueChanged();
                                    }
                                    else if (DateTime.TryParse(nv, out var dtt))
                                    {
                                        dt_vm.ValueDate = dtt;
                                        dr_VM.RaiseValueChanged();
                                    }
                                    else
                                    {
                                        ++failures;
                                    }
                                    break;
                                case DataAtt.DataTypes.Boolean:
                                    // The match ignores case. Any other text, blank included, sets
                                    // false and is never counted as a failure.
                                    var bb = nv.ToLower();
                                    if (bb == "true" || bb == "1" || bb == "yes")
                                    {
                                        dr_VM.ValueBoolean = true;
                                    }
                                    else
                                    {
                                        dr_VM.ValueBoolean = false;
                                    }
                                    dr_VM.RaiseValueChanged();
                                    break;
                                // Other data types are left unchanged.
                                default:
                                    break;

                            }
                        }
                    }
                    catch (Exception _)
                    {
                    }
                }
            }
            // Only Numeric and Date values that fail to parse are counted here.
            return failures;
        }
    }
}
