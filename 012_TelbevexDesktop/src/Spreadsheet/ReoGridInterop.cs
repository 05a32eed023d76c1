/*
 * Fills a ReoGrid worksheet from spreadsheet query results and exports it to an .xlsx file. A
 * sheet is built in three steps on the grid's current worksheet. LoadGrid_AddBlankSheet creates,
 * sizes and styles the sheet and makes it current. LoadGrid_PopulateCells_FromQueryResults writes
 * one row per result record and one cell per query column. LoadGrid_SizeColsRows sets header
 * texts, column widths and row heights. ExportToExcel then works on that current worksheet: it can
 * copy the headers into a temporary first row, scans for characters XML 1.0 forbids, saves to the
 * temp directory and removes the temporary row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.PivotData;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.Desktop.Spreadsheet.Editors.CellTypes;
using Telbevex.Ext.ADO.DataInterfaces;
using Telbevex.TrafficRouter;
using Telbevex.WpfInterop;
using unvell.ReoGrid;
using static Telbevex.Base.DataResults.SpreadsheetQuery.QueryColumn;

namespace Telbevex.Desktop.Spreadsheet
{
    internal static class ReoGridInterop
    {
        /// <summary>
        /// Negative ids mark system XObj columns. A column whose xo.B equals XObjSystemType has an
        /// xo.id from the SystemXObj values below, which selects a built-in field of the pivot
        /// entity rather than a stored attribute.
        /// </summary>
        private const int XObjSystemType = -1;
        private const int SystemXObjEntityId = -1;
        private const int SystemXObjEntityName = -2;
        private const int SystemXObjLayerName = -3;
        private const int SystemXObjParentName = -4;
        private const int SystemXObjDADLink = -5;
        private const int SystemXObjRAGStateA = -7;
        private const int SystemXObjRAGStateB = -8;

        /// <summary>
        /// Saves the grid's current worksheet as an Excel 2007 .xlsx in GeneralContext.dbAE_tempDir
        /// and can then open it. With legacyDoRowHeaders, the column header texts are written into
        /// a row inserted at the top for the save, and that row is deleted again afterwards. Any
        /// exception is reported through Display.Notify instead of being thrown to the caller.
        /// </summary>
        internal static void ExportToExcel( ReoGridControl grid, string manual_filename = "", bool openFile = true, bool legacyDoRowHeaders = true )
        {
            string strFilename = "";
            try
            {
                //------------------------------
                // determine where to save it...
                //------------------------------
                if (manual_filename == "")
                {
                    // When no name is given, a random suffix is used, e.g. ae_export_48213.xlsx.
                    // Next excludes its upper bound, so the suffix runs from 10000 to 99998.
                    Random generator = new Random();
                    int aNumber = generator.Next(10000, 99999);
                    manual_filename = $"ae_export_{aNumber}.xlsx";
                }

                // A supplied name is also joined to the temp directory, so it is expected to be a
                // bare file name rather than a path.
                strFilename = GeneralContext.dbAE_tempDir + "\\" + manual_filename;

                Worksheet sheet = grid.CurrentWorksheet;
                // Sets a white background on the whole sheet before saving; the style is left in
                // place after the save.
                sheet.SetRangeStyles(RangePosition.EntireRange, new WorksheetRangeStyle
                { Flag = PlainStyleFlag.BackColor, BackColor = SolidColor.White });

                // The header row is inserted before the scan, so the header texts are checked as
                // well.
                if (legacyDoRowHeaders)
                { LoadGrid_CopyRowHeadersToCurrentWorksheet(grid); }

                // --- pre-export scan for characters invalid in XML 1.0 -----------
                ReoGridInterop.ScanWorksheetForInvalidXmlCharacters(sheet);

                // The scan above only reports problems; the save goes ahead even when invalid
                // characters were found.
                grid.Save(strFilename, FileFormat.Excel2007);
                // Deletes the header row inserted above, moving the data back to row 0. It runs
                // under the same flag as the insert, so the two stay paired.
                if (legacyDoRowHeaders)
                { sheet.DeleteRows(0, 1); }

                if (openFile)
                { FileOperations.OpenFileOnWindows(strFilename); }
            }
            catch (Exception ex)
            {
                // strFilename is still empty if the failure came before the path was built.
                Display.Notify("Excel Export Error", ex.Message + " - " + strFilename, Display2.Category.Error);
            }
        }

        /// <summary>
        /// Inserts a new row 0, shifting every data row down by one, and writes each column
        /// header's text into it in bold. The caller is responsible for deleting that row again, as
        /// ExportToExcel does after saving.
        /// </summary>
        internal static void LoadGrid_CopyRowHeadersToCurrentWorksheet(ReoGridControl grid)
        {
            Worksheet worksheet = grid.CurrentWorksheet;

            //------------------------------------
            // Add a new, blank, row at the top...
            //------------------------------------
            worksheet.InsertRows(0, 1);

            // Walks every column of the sheet, so the header row is as wide as the sheet itself.
            for (int colIndex = 0; colIndex < worksheet.ColumnCount; colIndex++)
            {
                // Retrieve the header text from the column header.
                string headerText = worksheet.ColumnHeaders[colIndex].Text;

                // Retrieve or create the cell in the new row for this column.
                Cell newHeaderCell = worksheet.Cells[0, colIndex];

                // Set the edited content into that new row's corresponding column.
                newHeaderCell.Data = headerText;

                // style it somehow to make it look different than the rest of the spreadsheet
                // and, honestly, just to look nicer, period.
                newHeaderCell.Style.Bold = true;
            }
        }

        /// <summary>
        /// Creates one styled worksheet sized to the query results and makes it the grid's current
        /// sheet, which the populate and sizing methods then write to. With ClearExistingSheets
        /// false, the new sheet is added alongside the existing ones.
        /// </summary>
        internal static void LoadGrid_AddBlankSheet(ReoGridControl grid, QueryAE_Base qq, QueryResults _qr, string SheetName = "Export", bool ClearExistingSheets = true)
        {
            // Hides the new-sheet tab button, so users cannot add sheets by hand.
            grid.SheetTabNewButtonVisible = false;

            if (ClearExistingSheets)
            { grid.Worksheets.Clear(); }

            Worksheet worksheet = grid.CreateWorksheet();
            worksheet.Name = SheetName;

            // Process general options
            worksheet.SetSettings(WorksheetSettings.View_ShowColumnHeader, true);
            worksheet.SetSettings(WorksheetSettings.View_ShowRowHeader, true);
            worksheet.DisableSettings(WorksheetSettings.Edit_AutoGrow);  // otherwise blank cells go away?

            // The sheet gets one row per result and one column per query column; e.g. 250 results
            // over 6 columns give a 250 by 6 sheet.
            worksheet.Resize(_qr.RowCount, qq.ColumnCount);

            // things run faster adding all of the styles up front rather than around each individual cell
            worksheet.SetRangeStyles(new RangePosition(0, 0, worksheet.RowCount, worksheet.ColumnCount),
                                     new WorksheetRangeStyle
                                     {
                                         Flag = PlainStyleFlag.VerticalAlign,
                                         VAlign = ReoGridVerAlign.Middle,
                                     });

            // The range is all rows by one column, so only the first column is centered
            // horizontally.
            worksheet.SetRangeStyles(new RangePosition(0, 0, worksheet.RowCount, 1),
                                     new WorksheetRangeStyle
                                     {
                                         Flag = PlainStyleFlag.HorizontalAlign,
                                         HAlign = ReoGridHorAlign.Center,
                                     });

            // An indent of one is applied to every cell.
            worksheet.SetRangeStyles(RangePosition.EntireRange, new WorksheetRangeStyle
            { Flag = PlainStyleFlag.Indent, Indent = 1 });



            // Only the inner borders are set: light gray lines between rows here and Gainsboro
            // lines between columns below, with no outer edge.
            worksheet.Ranges[RangePosition.EntireRange].BorderInsideHorizontal =
                                         new RangeBorderStyle
                                         {
                                             Color = Colors.LightGray,
                                             Style = BorderLineStyle.Solid
                                         };


            worksheet.Ranges[RangePosition.EntireRange].BorderInsideVertical =
                                         new RangeBorderStyle
                                         {
                                             Color = Colors.Gainsboro,
                                             Style = BorderLineStyle.Solid
                                         };
            grid.AddWorksheet(worksheet);

            // The sheet becomes current only after it is added, so the populate and sizing methods
            // that follow act on it.
            grid.CurrentWorksheet = worksheet;
        }


        /// <summary>
        /// Writes one worksheet row per record from OrderedResultList and one cell per query
        /// column, choosing each cell's content, type and read-only state by column type. Columns
        /// are walked in step with each record's data lists, so the two must be in matching order.
        /// </summary>
        internal static void LoadGrid_PopulateCells_FromQueryResults(ReoGridControl grid, QueryAE_Base qq, QueryResults _qr, List<Tuple<List<int>, ImageSource>> _states_and_icons)
        {
            Worksheet worksheet = grid.CurrentWorksheet;

            //---------------
            // add rows...
            //---------------
            int rowIndex = 0;
            Color editableColor = System.Windows.Media.Color.FromArgb(BitConverter.GetBytes(0xFF)[0], BitConverter.GetBytes(0xEB)[0], BitConverter.GetBytes(0xF3)[0], BitConverter.GetBytes(0xFF)[0]); // light blue

            foreach (QueryRowRecord result in _qr.OrderedResultList(qq.Columns))
            {
                DataRec dr;
                int colIndex = 0;
                // attXO indexes result.dataRecs and attED indexes result.pe.data, and both reset
                // for each row. Each advances only when a column consumes an entry. E.g. for
                // columns Name, GeneralData Description and TemplateAttribute, Name reads nothing,
                // Description reads dataRecs[0] and the template column reads dataRecs[1].
                int attXO = 0;
                int attED = 0;
                bool isCellEditable;

                //-----------------
                // deal with cols
                //-----------------
                foreach (QueryColumn qc in qq.Columns)
                {
                    // A cell is editable only if both its column and its row allow it; template
                    // attributes can narrow this further.
                    isCellEditable = qc.isEditable && result.isEditable;

                    Cell cell = worksheet.Cells[rowIndex, colIndex];
                    try
                    {
                        switch (qc.colType)
                        {
                            case ColTypes.ActivityState:
                                // Shows the short name of the activity's current state in the app
                                // scope.
                                cell.Data = App.CurrentScopeContainer.GetActivityStateForAppScope(result.ai.C).short_name;
                                break;
                            case ColTypes.Planned:
                                // Planned tuples are matched by Item1 against the column's
                                // UniqueId, and Item3 holds the planned state.
                                Tuple3_IntIntInt r = result.planned_records.FirstOrDefault(q => q.Item1 == qc.qab.UniqueId);
                                // No matching tuple, or a state of zero or less, leaves the cell's
                                // data unset. A state unknown in the scope writes an empty string.
                                if (r != null && r.Item3 > 0)
                                {
                                    ActivityStateForAppScope asTemp = App.CurrentScopeContainer.GetActivityStateForAppScope((Base.Objects.ActivityInstance.State)r.Item3);
                                    if (asTemp != null)
                                    {
                                        cell.Data = asTemp.short_name;
                                    }
                                    else
                                    { cell.Data = ""; }
                                }
                                break;
                            // The pattern replaces each run of Unicode "Other" characters
                            // (controls, format characters and similar) with one space, while
                            // keeping tab, CR and LF. E.g. A followed by U+0001 U+0002 and then B
                            // becomes "A B".
                            case ColTypes.Name:
                                //Important! Must strip off "control characters".
                                //ex: you can copy into Activity Name field the title of News Article from WSJ (Wall Street Journal)
                                //    which could include paragraph characters, comma characters, etc.
                                //    *each* of which create control characters (ex: carriage returns, line returns)
                                string cleanedName = Regex.Replace(result.ai.D, @"[\p{C}-[\t\r\n]]+", " ");
                                cell.Data = cleanedName;
                                ApplyCellReadOnly(ws: worksheet, cell: cell, isCellEditable: isCellEditable, editableColor);
                                break;
                            case ColTypes.GeneralData:
                                // General data cells are always read-only and wrapped. The URL
                                // column is computed from the project and activity ids and uses no
                                // data record; every other general-data column reads the next
                                // record.
                                QueryAttributeGeneral qab = (QueryAttributeGeneral)qc.qab;
                                string wrapString = "";
                                if (qab.gd == GeneralDataAttributes.URL)
                                {
                                    wrapString = AELink.GetURL(App.CurrentScopeContainer.cap.project.id, result.ai.id);
                                }
                                else
                                {
                                    dr = result.dataRecs[attXO];
                                    wrapString = dr.vString();
                                    attXO++;
                                }

                                // The text goes through Cell_VM.GetWrapValue before it is stored.
                                cell.Data = Cell_VM.GetWrapValue(wrapString, ",.,., ");
                                cell.Style.TextWrap = TextWrapMode.BreakAll; // Description
                                cell.IsReadOnly = true;
                                break;

                            case ColTypes.TemplateAttribute:
                                // A null record or idD <= 0 makes the cell read-only; a null
                                // record falls to the default branch and leaves an empty
                                // read-only cell.
                                dr = result.dataRecs[attXO];
                                bool tempEditableFlag = true;
                                if (dr == null || dr.idD <= 0)
                                {
                                    tempEditableFlag = false;
                                }
                                isCellEditable &= tempEditableFlag;
                                // Because the switch is on dr?.dt, a null record reaches the
                                // default branch with a null value.
                                switch (dr?.dt)
                                {
                                    case DataAtt.DataTypes.Boolean:
                                        // Assigning through the worksheet indexer turns the cell
                                        // body into a checkbox before the value is stored.
                                        worksheet[rowIndex, colIndex] = new CheckBoxCell();
                                        cell.Data = dr?.vBoolean();
                                        ApplyCellReadOnly(ws: worksheet, cell: cell, isCellEditable: isCellEditable, editableColor);
                                        break;
                                    case DataAtt.DataTypes.Decimal:
                                        cell.Data = dr?.vDouble();
                                        ApplyCellReadOnly(ws: worksheet, cell: cell, isCellEditable: isCellEditable, editableColor);
                                        break;
                                    // Link cells become hyperlink cells and skip
                                    // ApplyCellReadOnly, so they get neither the editable tint nor
                                    // an explicit read-only flag.
                                    case DataAtt.DataTypes.Link:
                                        worksheet[rowIndex, colIndex] = new HyperlinkCell();
                                        cell.Data = dr?.vString();
                                        break;
                                    case DataAtt.DataTypes.DateTime:
                                        // Dates are stored as OLE Automation numbers with DateTime
                                        // format, so Excel reads them as dates; a missing date
                                        // gives an empty string.
                                        DateTime? dtTEMP = dr?.vDate();
                                        if (dtTEMP == null)
                                        {
                                            cell.Data = "";
                                        }
                                        else
                                        {
                                            cell.Data = dtTEMP.Value.ToOADate();
                                            cell.DataFormat = CellDataFormatFlag.DateTime;
                                        }
                                        ApplyCellReadOnly(ws: worksheet, cell: cell, isCellEditable: isCellEditable, editableColor);
                                        break;
                                    default:
                                        //Important! See Name handling above, same thing
                                        string wrapValue = dr?.vString();
                                        if (wrapValue != null)
                                        { wrapValue = Regex.Replace(wrapValue, @"[\p{C}-[\t\r\n]]+", " "); }

                                        // Only SF_Location values follow the editable rules; every
                                        // other type reaching default is made read-only.
                                        if (dr?.dt == DataAtt.DataTypes.SF_Location)
                                        {
                                            cell.Data = wrapValue;
                                            ApplyCellReadOnly(ws: worksheet, cell: cell, isCellEditable: isCellEditable, editableColor);
                                        }
                                        else
                                        {
                                            Cell newcell = worksheet.Cells[rowIndex, colIndex];
                                            newcell.Data = wrapValue;
                                            newcell.IsReadOnly = true; //can't edit
                                        }
                                        break;
                                }
                                // Advances for every template column, null record included, so the
                                // index stays aligned with dataRecs.
                                attXO++;
                                break; //done template attribute
                            // Entity columns read from result.pe and are always read-only. Only
                            // the pivot data counter attED is used in this branch.
                            case ColTypes.XObj:
                                Cell cellXObj = worksheet.Cells[rowIndex, colIndex];
                                QueryAttributeXObj qax = (QueryAttributeXObj)qc.qab;
                                // With no pivot entity, the cell is grayed and attED does not
                                // move.
                                if (result.pe == null)
                                {   // null result record...shouldn't happen...
                                    cellXObj.Style.BackColor = Colors.DarkGray;
                                }
                                else if (qax.xo.B == XObjSystemType)
                                {
                                    // A system id with no case below leaves the cell empty.
                                    switch (qax.xo.id)
                                    {
                                        case SystemXObjEntityId:
                                            cellXObj.Data = result.pe.EObj_id.ToString();
                                            break;
                                        case SystemXObjEntityName:
                                            cellXObj.Data = result.pe.d;
                                            break;
                                        // Both RAG state columns take the next pivot data entry; a
                                        // null entry gives null data.
                                        case SystemXObjRAGStateB:
                                        case SystemXObjRAGStateA:
                                            PivotED ed1 = result.pe.data[attED];
                                            cellXObj.Data = ed1?.v;
                                            attED++;
                                            break;
                                        // The layer name is looked up in CachedLayers only for a
                                        // positive Layer_id; if no layer is found, the cell is
                                        // grayed.
                                        case SystemXObjLayerName:
                                            XObj xTEMP = null;
                                            if (result.pe.Layer_id > 0)
                                            {
                                                xTEMP = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == result.pe.Layer_id);
                                            }

                                            if (xTEMP != null)
                                            {
                                                cellXObj.Data = xTEMP.D;
                                            }
                                            else
                                            {
                                                cellXObj.Style.BackColor = Colors.DarkGray;
                                            }
                                            break;
                                        case SystemXObjParentName:
                                            PivotED ed2 = result.pe.data[attED];
                                            cellXObj.Data = ed2.v;
                                            attED++;
                                            break;
                                        // The link is built from the three parts of
                                        // DAD_VersionServerDatabase, passed in the order Item2,
                                        // Item3, Item1, together with the entity and layer ids.
                                        case SystemXObjDADLink:
                                            string strTemp =
                                                DADLink.GetDADLink(App.CurrentScopeContainer.DAD_VersionServerDatabase.Item2,
                                                                   App.CurrentScopeContainer.DAD_VersionServerDatabase.Item3,
                                                                   App.CurrentScopeContainer.DAD_VersionServerDatabase.Item1,
                                                                   result.pe.EObj_id,
                                                                   result.pe.Layer_id);
                                            cellXObj.Data = strTemp;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    //need attribute record
                                    PivotED ed = result.pe.data[attED];
                                    // An attribute_id of zero or less means there is no value for
                                    // this attribute, so the cell is grayed. attED still advances
                                    // at the end either way.
                                    if (ed.attribute_id > 0)
                                    {
                                        // For date attributes, an empty value gives an empty cell.
                                        // Text that is not ticks is blanked if it starts with 1900
                                        // or 2001; otherwise it is shown as stored.
                                        if (ed.attribDataType == (int)DataAtt.DataTypes.DateTime)
                                        {
                                            if (ed.v == null || ed.v.Length == 0)
                                            {
                                                cellXObj.Data = "";
                                            }
                                            else
                                            {
                                                // The value is first read as DateTime ticks. A
                                                // positive parse in year 1900 or 2001 yields an
                                                // empty cell; any other year yields an OLE date with
                                                // DateTime format.
                                                if (long.TryParse(ed.v, out long temp) && temp > 0)
                                                {
                                                    DateTime dateTEMP = new DateTime(temp);
                                                    if (dateTEMP.Year == 1900 || dateTEMP.Year == 2001)
                                                    { cellXObj.Data = ""; }
                                                    else
                                                    {
                                                        cellXObj.Data = dateTEMP.ToOADate();
                                                        cellXObj.DataFormat = CellDataFormatFlag.DateTime;
                                                    }
                                                }
                                                else if (ed.v.Substring(0, 4) == "1900" || ed.v.Substring(0, 4) == "2001")
                                                { cellXObj.Data = ""; }
                                                else
                                                {
                                                    //Fallback. I guess we really *should*
                                                    //          store date as ticks only?!?!?
                                                    cellXObj.Data = ed.v;
                                                }
                                            }

                                        }
                                        else
                                        {
                                            try
                                            {
                                                // A value starting with = gets a leading apostrophe,
                                                // e.g. =SUM(A1) is stored as '=SUM(A1), so it is
                                                // kept as text rather than taken as a formula.
                                                if (ed.v != null && ed.v.Length > 0 && ed.v.Substring(0, 1) == "=")
                                                {
                                                    cellXObj.Data = "'" + ed.v;
                                                }
                                                else
                                                {
                                                    cellXObj.Data = (ed.v ?? "");
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                throw;
                                            }
                                        }
                                    }
                                    else
                                    {   //no attribute for this record available
                                        cellXObj.Style.BackColor = Colors.DarkGray;
                                    }
                                    attED++;
                                }
                                // XObj cells are read-only whatever isCellEditable says.
                                cellXObj.IsReadOnly = true;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reports the 0-based row and column of the failing cell and returns, so
                        // that cell and every one after it stay unfilled.
                        Display.Notify("Error", $"Unknown error exporting data to Excel. Row: {rowIndex} Col: {colIndex}. {ex.Message}", Display2.Category.Error);
                        return;
                    }
                    colIndex++;
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Names each column from its query header and sets row heights and column widths by column
        /// type. Run it after populating, since auto-fit measures the cells' current content.
        /// </summary>
        internal static void LoadGrid_SizeColsRows(ReoGridControl grid, QueryAE_Base qq, QueryResults _qr)
        {
            Worksheet worksheet = grid.CurrentWorksheet;

            // Every row starts at height 28; it is raised to 80 below when a description column is
            // present.
            worksheet.SetRowsHeight(0, worksheet.RowCount, 28);

            int colc = 0;
            bool hasDescription = false;
            foreach (QueryColumn column in qq.Columns)
            {
                // These header texts are the ones the export copies into its temporary top row.
                worksheet.ColumnHeaders[colc].Text = column.header;

                if (column.colType == ColTypes.ActivityState)
                {
                    // Activity state columns are fixed at width 20.
                    worksheet.SetColumnsWidth(colc, 1, 20);
                }
                else if (column.colType == ColTypes.GeneralData && ((QueryAttributeGeneral)column.qab).gd == GeneralDataAttributes.Description)
                {
                    worksheet.SetColumnsWidth(colc, 1, 600);
                    hasDescription = true;
                }
                else
                {
                    // Other columns are auto-fitted, widened by 20 and held at a minimum of 100.
                    // E.g. a fitted width of 60 becomes 80 and then 100, while 150 becomes 170.
                    worksheet.AutoFitColumnWidth(colc, false);
                    ushort tempWidth = (ushort)(worksheet.GetColumnWidth(colc) + 20);
                    worksheet.SetColumnsWidth(colc, 1, tempWidth);
                    if (worksheet.GetColumnWidth(colc) < 100)
                    {
                        worksheet.SetColumnsWidth(colc, 1, 100);
                    }
                }
                colc++;
            }
            if (hasDescription)
            {
                worksheet.SetRowsHeight(0, worksheet.RowCount, 80); //tall enough for 2 rows at 10 point
            }
        }

        /// <summary>
        /// Editable cells are unlocked and tinted with editableColor; non-editable cells are only
        /// locked and keep their background.
        /// </summary>
        private static void ApplyCellReadOnly(Worksheet ws, Cell cell, bool isCellEditable, Color editableColor)
        {
            if (!isCellEditable)
            {
                cell.IsReadOnly = true;
            }
            else
            {
                cell.IsReadOnly = false;
                cell.Style.BackColor = editableColor;
            }
        }

        // Scans every populated cell of a worksheet for characters that are illegal in XML 1.0. Any
        // non-tab/LF/CR control character (e.g. 0x01) embedded in a string cell makes the OpenXML writer
        // produce a .xlsx that Excel refuses to open ("found a problem [repairing] ... sharedStrings.xml").
        // Findings are written to the trace output and surfaced via a Display notification,
        // so the offending AE "Activity Name" / attribute / value can be identified from a user's log.
        // Read-only diagnostic: it does not modify any worksheet data.
        internal static void ScanWorksheetForInvalidXmlCharacters(Worksheet ws)
        {
            // A null worksheet is ignored.
            if (ws == null) { return; }

            var findings = new List<(int rowIndex, int colIndex, string value, int badCharIndex, char badChar)>();

            for (int rowIndex = 0; rowIndex < ws.RowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < ws.ColumnCount; colIndex++)
                {
                    // Cells without data are skipped.
                    object data = ws.Cells[rowIndex, colIndex]?.Data;
                    if (data == null) { continue; }

                    // Non-string data is checked through its ToString text.
                    string value = data as string ?? data.ToString();
                    if (string.IsNullOrEmpty(value)) { continue; }

                    for (int i = 0; i < value.Length; i++)
                    {
                        char c = value[i];
                        // IsXmlChar tests a single UTF-16 char against the XML 1.0 Char
                        // production.
                        if (!System.Xml.XmlConvert.IsXmlChar(c))
                        {
                            findings.Add((rowIndex, colIndex, value, i, c));
                            break; // report the first invalid character per cell only
                        }
                    }
                }
            }

            // With no findings, nothing is logged or shown.
            if (findings.Count == 0) { return; }

            var sb = new StringBuilder();
            sb.AppendLine($"Found {findings.Count} cell(s) with characters that are invalid in XML 1.0:");
            // At most 20 findings are listed. The first line carries the full count, and the rest
            // are summarized after the list.
            foreach (var f in findings.Take(20))
            {
                // Positions are shown 1-based as in Excel, e.g. rowIndex 0 and colIndex 2 print as
                // r=1, c=3. During an export with header rows, r=1 is the header row.
                int excelCol = f.colIndex + 1;
                int excelRow = f.rowIndex + 1;
                string colName = f.colIndex < ws.ColumnCount ? ws.ColumnHeaders[f.colIndex].Text : "";
                // Values longer than 120 characters are cut to their first 120 plus "...".
                string shown = f.value.Length > 120 ? f.value.Substring(0, 120) + "..." : f.value;
                sb.AppendLine($"  [r={excelRow}, c={excelCol} ({colName})] badChar=0x{((int)f.badChar).ToString("X2")} at index {f.badCharIndex} | value='{shown}'");
            }
            if (findings.Count > 20) { sb.AppendLine($"  ... and {findings.Count - 20} more"); }

            string details = sb.ToString();
            // The same text goes to the trace listeners and to the error notification.
            Trace.WriteLine(details);
            Display.Notify("Excel Export — Invalid XML Characters", details, Display2.Category.Error);
        }

    }
}
