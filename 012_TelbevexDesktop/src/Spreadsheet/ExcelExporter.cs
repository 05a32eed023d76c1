/*
 * Builds an .xlsx workbook with ClosedXML from one or more query result sets, one worksheet per
 * set, saves it under the temp directory and can open it afterwards. Each sheet is built in a
 * fixed order: title block, then a one- or two-row header (band labels above field names), then
 * data rows, then header styling, section borders and column sizing. Each step returns the row
 * where the next step starts or where the last one ended, so the steps cannot be reordered. Row
 * values come from per-column writers that walk each row's record lists with running indexes.
 * Exceptions do not escape to the caller.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Exporting;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.Base.PivotData;
using Telbevex.Base.Rel;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Telbevex.UI.Core.Cells;
using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.Spreadsheet
{
    /// <summary>
    /// Holds no mutable state apart from a color constant, so separate exports do not affect each
    /// other.
    /// </summary>
    internal static class ExcelExporter
    {
        // Editable cells get a pale-blue tint. The rest of the styling comes from
        // XlsxStyle + ExcelLayoutRules.
        private static readonly System.Drawing.Color EditableBackground = System.Drawing.Color.FromArgb(0xFF, 0xEB, 0xF3, 0xFF);

        /// <summary>Export a single row set.</summary>
        public static string Go(
            QueryAE_Base qq,
            QueryResults qr,
            List<Tuple<List<int>, ImageSource>> _states_and_icons,
            string manualFilename = "",
            bool openFile = true,
            string sheetName = "Export",
            Func<QueryRowRecord, bool> includeRow = null)
            => GoMultiSheet(new[] { (qq, qr, _states_and_icons, sheetName) }, manualFilename, openFile, includeRow);

        /// <summary>Export several row sets as one workbook. Each tuple becomes a worksheet
        /// with its own banner, dynamic two-row headers and section borders.</summary>
        public static string GoMultiSheet(
            IEnumerable<(QueryAE_Base qq, QueryResults qr, List<Tuple<List<int>, ImageSource>> _states_and_icons, string sheetName)> sheets,
            string manualFilename = "",
            bool openFile = true,
            Func<QueryRowRecord, bool> includeRow = null)
        {
            string fileFullName = "";
            try
            {
                // With no name given, a five-digit random number is used, e.g.
                // ae_export_48213.xlsx. Two exports can draw the same number and write to the same
                // path.
                if (string.IsNullOrEmpty(manualFilename))
                {
                    int randomNumber = (new Random()).Next(10000, 99999);
                    manualFilename = $"ae_export_{randomNumber}.xlsx";
                }
                // fileFullName is assigned before any workbook work, so the error message below
                // shows the target path for most failures. It is still empty if something fails
                // before this line.
                fileFullName = GeneralContext.dbAE_tempDir + @"\" + manualFilename;
                using (var wb = new XLWorkbook())
                {
                    // Shared across all sheets and case-insensitive, so "Data" and "data" count as
                    // the same name.
                    var usedNames = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                    foreach (var (qq, qr, _states_and_icons, sheetNameRaw) in sheets)
                    {
                        var ws = wb.AddWorksheet(UniqueSheetName(SafeSheetName(sheetNameRaw), usedNames));

                        var (pivotName, lines) = SheetTitle(qq);
                        // The title block returns the first row below it. That row becomes the
                        // band row, or the field row when there are no bands.
                        int nextStartRow = XlsxStyle.WriteTitleBlock(ws, pivotName, lines);
                        int headerStartRow = WriteHeaders(ws, qq, nextStartRow);
                        // Data starts directly under the field-name row. The returned last row
                        // equals headerStartRow when no rows were written.
                        int lastRow = WriteCommentsAndDataRows(ws, qq, qr, headerStartRow + 1, includeRow);

                        // With zero columns there is no header range to style or border. Sizing
                        // still runs, but its loop has nothing to do.
                        if (qq.Columns.Count > 0)
                        {
                            // Styles one header row when there are no bands and two when there
                            // are.
                            for (int r = nextStartRow; r <= headerStartRow; r++)
                                XlsxStyle.HeaderRow(ws, r, 1, qq.Columns.Count);
                            XlsxStyle.Finish(ws, headerStartRow, 1, qq.Columns.Count, lastRow, fitWidths: false);
                            ApplySectionBorders(ws, qq, nextStartRow, headerStartRow);
                        }

                        ApplyColumnSizing(ws, qq, headerStartRow, lastRow);
                    }

                    wb.SaveAs(fileFullName);

                    if (openFile)
                        FileOperations.OpenFileOnWindows(fileFullName);
                    // The return sits inside the using block, so the workbook is disposed after it
                    // has been saved and optionally opened.
                    return fileFullName;
                }
            }
            catch (Exception exc)
            {
                // Any failure while building or saving ends the whole export. Nothing is rethrown,
                // and callers receive null instead of a path.
                Display.Notify("Excel Export Error", exc.Message + " - " + fileFullName, Telbevex.WpfInterop.Display2.Category.Error);
                return null;
            }
        }

        // Excel caps sheet names at 31 chars and forbids : \ / ? * [ ]
        private static string SafeSheetName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "Export";
            // Each forbidden character becomes a space, e.g. "Q1/Q2" becomes "Q1 Q2". The length
            // limit is applied afterwards.
            foreach (var bad in new[] { ':', '\\', '/', '?', '*', '[', ']' })
                name = name.Replace(bad, ' ');
            return name.Length <= 31 ? name : name.Substring(0, 31);
        }

        /// <summary>
        /// Registers the returned name in used. This works because HashSet.Add returns false for a
        /// name already present.
        /// </summary>
        private static string UniqueSheetName(string name, System.Collections.Generic.HashSet<string> used)
        {
            var candidate = name;
            int i = 2;
            while (!used.Add(candidate))
            {
                var suffix = $" ({i})";
                // The suffix grows with i, so the base name is cut further to stay within 31
                // characters. Example: a 31-character name clashing once becomes its first 27
                // characters plus " (2)".
                candidate = name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) + suffix : name + suffix;
                i++;
            }
            return candidate;
        }

        // Pivot tree + schema lookup needs the live spreadsheet control; failure is degrade, not fail.
        private static (string pivotName, IReadOnlyList<string> lines) SheetTitle(QueryAE_Base qq)
        {
            string pivotName = "Spreadsheet export";
            string? schemaName = null;
            string? pivotText = null;
            string? lineText = null;
            try
            {
                // Everything here depends on the current scope and its open spreadsheet controls.
                // Any exception is swallowed, and whichever values were set before it are kept.
                var scope = App.CurrentScopeContainer;
                schemaName = scope?.projAE?.D ?? scope?.projTelbevex?.D;
                // Matches the control by reference to this query object, so an equal but distinct
                // query is not found, and the defaults stay.
                var ssControl = scope?.gcw?.spreadsheet2?.controls?.FirstOrDefault(c => ReferenceEquals(c._qq, qq));
                var subset = ssControl?.vm?.subset;
                var sso = subset?.sso?.D;
                if (!string.IsNullOrWhiteSpace(sso))
                    pivotName = sso;
                pivotText = subset?.vm_Context?.PivotTreeName;
                lineText = subset?.vm_Context?.LineText;
            }
            catch { }

            // The timestamp is taken at export time, so sheets in one workbook can show slightly
            // different times.
            return (pivotName, ExcelLayoutRules.TitleLines(schemaName, pivotText, lineText, DateTime.Now));
        }

        /// <summary>
        /// Writes the field-name row, plus a band row above it when the placement rules yield
        /// bands. Returns the field-name row, which the caller treats as the last header row.
        /// </summary>
        private static int WriteHeaders(IXLWorksheet ws, QueryAE_Base qq, int topRow)
        {
            var bands = SpreadsheetPlacementRules.Bands(qq.Columns.Select(c => c.qab).ToList());
            // Bands take topRow, and field names move down one row. Without bands, field names use
            // topRow itself.
            int headerRow = bands.Count > 0 ? topRow + 1 : topRow;

            int col = 1;
            foreach (QueryColumn qc in qq.Columns)
            {
                // Status (icon) columns take a header built from the current project and role, not
                // the column's own header. A null header is written as empty text.
                string text = qc.colType != QueryColumn.ColTypes.Icon ? qc.header ?? "" : StatusHeader();
                ws.Cell(headerRow, col).Value = text;
                col++;
            }

            foreach (var band in bands)
            {
                // Band starts are zero-based column positions, hence the +1. Example: Start 2 with
                // Span 3 puts the label in column 3 and merges columns 3 to 5.
                var cell = ws.Cell(topRow, band.Start + 1);
                cell.Value = band.Label;
                if (band.Span > 1)
                    ws.Range(topRow, band.Start + 1, topRow, band.Start + band.Span).Merge();
                if (!string.IsNullOrWhiteSpace(band.SetName))
                    cell.CreateComment().AddText(band.SetName);
            }
            return headerRow;
        }

        // The changable boundary: a medium left border wherever a section starts.
        private static void ApplySectionBorders(IXLWorksheet ws, QueryAE_Base qq, int topRow, int fieldRow)
        {
            // Section starts are also zero-based. The border runs from the band row down to the
            // field row, so it covers both header rows but no data rows.
            foreach (int c in SpreadsheetPlacementRules.SectionStarts(qq.Columns.Select(q => q.qab).ToList()))
                ws.Range(topRow, c + 1, fieldRow, c + 1).Style.Border.LeftBorder = XLBorderStyleValues.Medium;
        }

        /// <summary>
        /// Users with team access see the team name, and others see the project name. In both cases
        /// the AE entry is preferred over the Telbevex one.
        /// </summary>
        private static string StatusHeader()
        {
            var scope = App.CurrentScopeContainer;
            if (scope is null) return SpreadsheetExcelCellRules.StatusHeader(null, null);

            string? projectName = TelbevexConstants.HasTeamAccess(scope.role)
                ? (scope.teamAE?.D ?? scope.teamTelbevex?.D)
                : (scope.projAE?.D ?? scope.projTelbevex?.D);
            // The None role gives no role text, so only the project or team part can appear.
            string? roleName = scope.role == TelbevexConstants.TelbevexRoles.None ? null : Rel_Parent_User.GetRoleDesc(scope.role);
            return SpreadsheetExcelCellRules.StatusHeader(projectName, roleName);
        }

        /// <summary>
        /// Writes one worksheet row per included result and returns the last row written. When
        /// nothing was written it returns firstRow - 1, which is the header row.
        /// </summary>
        private static int WriteCommentsAndDataRows(IXLWorksheet ws, QueryAE_Base qq, QueryResults qr, int firstRow, Func<QueryRowRecord, bool> includeRow)
        {
            // Status views are fetched once and used for both row ordering and status cell text,
            // so both use the same view.
            var status = EditorGridInterop.StatusViews();

            var ordered = qr.OrderedResultList(qq.Columns, status);
            int row = firstRow;
            foreach (var result in ordered)
            {
                // Filtered rows are skipped before a row number is used, so no blank rows are left
                // behind.
                if (includeRow != null && !includeRow(result)) continue;
                int column = 1;
                // Reset for every row. Each points into that row's own record list, and columns
                // consume entries in column order. The column order must therefore match the order
                // in which the records were built.
                int dataIndex = 0;
                int externalIndex = 0;
                foreach (QueryColumn qc in qq.Columns)
                {
                    bool isCellEditable = qc.isEditable && result.isEditable;
                    var cell = ws.Cell(row, column);
                    try
                    {
                        WriteOneCell(cell, qc, result, isCellEditable, status, ref dataIndex, ref externalIndex);
                    }
                    catch (Exception exc)
                    {
                        // The first failing cell stops this sheet's data. The partly written row
                        // is returned as the last row, and the export still continues with styling
                        // and saving.
                        Display.Notify("Error", $"Unknown error exporting data to Excel. Row: {row} Col: {column}. {exc.Message}", Telbevex.WpfInterop.Display2.Category.Error);
                        return row;
                    }
                    column++;
                }
                row++;
            }

            return row - 1;
        }

        private static void WriteOneCell(IXLCell cell, QueryColumn qc, QueryRowRecord result, bool isCellEditable, SpreadsheetStatusViews status, ref int dataIndex, ref int externalIndex)
        {
            switch (qc.colType)
            {
                case QueryColumn.ColTypes.Icon:
                    // The icon column is exported as the activity state's short name, since an
                    // image cannot be placed in the cell.
                    cell.Value = App.CurrentScopeContainer.GetActivityStateForAppScope(result.ai.C).short_name;
                    break;
                case QueryColumn.ColTypes.PlannedRuleset:
                    // Finds this column's planned record by unique id. A missing record, or a
                    // state value of zero or less, leaves the cell empty.
                    var tPFns = result.planned_records.FirstOrDefault(q => q.Item1 == qc.qab.UniqueId);
                    if (tPFns != null && tPFns.Item3 > 0)
                    {
                        var st2 = App.CurrentScopeContainer.GetActivityStateForAppScope((Telbevex.Base.Objects.ActivityInstance.State)tPFns.Item3);
                        cell.Value = st2 != null ? st2.short_name : "";
                    }
                    break;
                case QueryColumn.ColTypes.Description:
                    cell.Value = Regex.Replace(result.ai.D, @"[\p{C}-[\t\r\n]]+", " ");
                    ApplyEditableTint(cell, isCellEditable);
                    break;
                case QueryColumn.ColTypes.GeneralData:
                    WriteGeneralDataCell(cell, qc, result, status, ref dataIndex);
                    break;
                case QueryColumn.ColTypes.TemplateAttributeData:
                    WriteTemplateAttributeDataCell(cell, result, isCellEditable, ref dataIndex);
                    break;
                case QueryColumn.ColTypes.WorldDataSource:
                    WriteExternalDataCell(cell, qc, result, ref externalIndex);
                    break;
            }
        }

        /// <summary>
        /// Status and link columns are computed from the row itself and do not use dataRecs. Only
        /// the default branch consumes a data record and advances dataIndex.
        /// </summary>
        private static void WriteGeneralDataCell(IXLCell cell, QueryColumn qc, QueryRowRecord result, SpreadsheetStatusViews? status, ref int dataIndex)
        {
            var qab = (QueryAttributeGeneral)qc.qab;
            string cellValue = "";
            switch (qab.gd)
            {
                case QueryColumn.GeneralDataAttributes.ActivityStatus:
                case QueryColumn.GeneralDataAttributes.ExecutionTeamStatus:
                    // With no status views, or an unknown status, the cell is written as empty
                    // text.
                    cellValue = status?.NameFor(qab.gd, result.ai.C) ?? "";
                    break;

                case QueryColumn.GeneralDataAttributes.ActivityLink:
                    var projId = App.CurrentScopeContainer.cap.project.id;
                    cellValue = AELink.GetURL(projId, result.ai.id);
                    break;

                default:
                    // Dates and numbers are written as typed values so Excel sorts/filters correctly.
                    var dataRec = result.dataRecs[dataIndex++];
                    if (qab.dt == DataAtt.DataTypes.Date
                        || qab.dt == DataAtt.DataTypes.Numeric)
                    {
                        // Returns early, so typed dates and numbers get no wrapping and no
                        // delimiter conversion.
                        WriteValue(cell, SpreadsheetExcelCellRules.ForValue(qab.dt, dataRec?.v));
                        return;
                    }
                    cellValue = dataRec.vString();
                    break;
            }

            // Other text is converted with the comments delimiter before it is written, and
            // wrapping is turned on so multi-line content shows.
            cell.Value = Cell_VM.GetWrapValue(cellValue, EditorGridInterop.CommentsDelim);
            cell.Style.Alignment.WrapText = true;
        }

        /// <summary>
        /// Always consumes exactly one data record at the end, whichever branch runs, so later
        /// template columns stay aligned with their records.
        /// </summary>
        private static void WriteTemplateAttributeDataCell(IXLCell cell, QueryRowRecord result, bool isCellEditable, ref int dataIndex)
        {
            var dataRec = result.dataRecs[dataIndex];
            // A cell is only tinted as editable when a stored record exists (idD above zero), even
            // if the column and row allow editing.
            bool recordExists = dataRec is not null && dataRec.idD > 0;
            isCellEditable = isCellEditable && recordExists;

            // A null record has no type, so it falls into the default branch and becomes an empty,
            // untinted cell.
            switch (dataRec?.dt)
            {
                case DataAtt.DataTypes.Date:
                case DataAtt.DataTypes.Numeric:
                case DataAtt.DataTypes.Boolean:
                    WriteValue(cell, SpreadsheetExcelCellRules.ForValue(dataRec.dt, dataRec.v));
                    ApplyEditableTint(cell, isCellEditable);
                    break;

                case DataAtt.DataTypes.Hyperlink:
                    var linkText = dataRec?.vString();
                    if (!string.IsNullOrEmpty(linkText))
                    {
                        cell.Value = linkText;
                        // If the text cannot be turned into a hyperlink, the error is ignored and
                        // the cell keeps the plain text.
                        try { cell.SetHyperlink(new XLHyperlink(linkText)); } catch { }
                    }
                    break;

                default:
                    var value = dataRec?.vString();
                    if (value is not null) value = Regex.Replace(value, @"[\p{C}-[\t\r\n]]+", " ");
                    cell.Value = value ?? "";
                    cell.Style.Alignment.WrapText = true;
                    // Only String-typed records get the tint. Other text-like types are exported
                    // as wrapped text without it.
                    if (dataRec?.dt == DataAtt.DataTypes.String)
                        ApplyEditableTint(cell, isCellEditable);
                    break;
            }
            dataIndex++;
        }

        /// <summary>
        /// A dark gray fill marks cells that have no value for this row. Only columns backed by the
        /// row's external data list advance externalIndex.
        /// </summary>
        private static void WriteExternalDataCell(IXLCell cell, QueryColumn qc, QueryRowRecord result, ref int externalIndex)
        {
            var qab = (QueryAttributeXObj)qc.qab;
            // Rows with no external object get a gray cell, and externalIndex is not advanced.
            if (result.pe is null)
            {
                cell.Style.Fill.BackgroundColor = XLColor.DarkGray;
            }
            else if (qab.xo.B == -1)
            {
                switch (qab.xo.id)
                {
                    case (int)QueryColumn.WorldDataAttributes.id:
                        cell.Value = result.pe.EObj_id.ToString();
                        break;
                    case (int)QueryColumn.WorldDataAttributes.TagName:
                        cell.Value = result.pe.d;
                        break;
                    case (int)QueryColumn.WorldDataAttributes.ConnectorFrom:
                    case (int)QueryColumn.WorldDataAttributes.ConnectorTo:
                        var pivotEDataProps = result.pe.data[externalIndex];
                        cell.Value = pivotEDataProps?.v ?? "";
                        externalIndex++;
                        break;
                    case (int)QueryColumn.WorldDataAttributes.LayerName:
                        XObj l = null;
                        // A layer id of zero or less skips the cache lookup and the cell is
                        // grayed. An id not found in CachedLayers is grayed the same way.
                        if (result.pe.Layer_id > 0)
                            l = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == result.pe.Layer_id);
                        if (l != null)
                        {
                            cell.Value = l.D;
                        }
                        else
                        {
                            cell.Style.Fill.BackgroundColor = XLColor.DarkGray;
                        }
                        break;
                    case (int)QueryColumn.WorldDataAttributes.LayerLinks:
                        var pivotEDataPropsLXP = result.pe.data[externalIndex];
                        cell.Value = pivotEDataPropsLXP.v ?? "";
                        externalIndex++;
                        break;
                    case (int)QueryColumn.WorldDataAttributes.KedgeThingType:
                        var sc = App.CurrentScopeContainer;
                        // Needs both a current scope and a loaded schema. Without them, or without
                        // a match for a/b/c, the cell is grayed.
                        ResolvedThingType? kst = sc != null && sc.CurrentKedgeSchema != null
                            ? KedgeSchemaLookups.FindThing(sc.CurrentKedgeSchema, result.pe.a, result.pe.b, result.pe.c)
                            : null;
                        if (kst != null)
                        {
                            cell.Value = kst.TypeId;
                        }
                        else
                        {
                            cell.Style.Fill.BackgroundColor = XLColor.DarkGray;
                        }
                        break;
                    case (int)QueryColumn.WorldDataAttributes.HyperlinkObject:
                        // The link is built from the three parts of the scope's
                        // DAD_VersionServerDatabase tuple and the object and layer ids.
                        var DADLinkURL = DADLink.GetDADLink(App.CurrentScopeContainer.DAD_VersionServerDatabase.Item2,
                            App.CurrentScopeContainer.DAD_VersionServerDatabase.Item3,
                            (Telbevex.Base.Objects.DbConnInfo.Category)App.CurrentScopeContainer.DAD_VersionServerDatabase.Item1,
                            result.pe.EObj_id, result.pe.Layer_id);
                        cell.Value = DADLinkURL;
                        break;
                }
            }
            else
            {
                // Attribute columns always consume one entry. An entry with attribute_id of zero
                // or less is shown as gray instead of a value.
                var pivotEData = result.pe.data[externalIndex];
                if (pivotEData.attribute_id > 0)
                    WriteValue(cell, SpreadsheetExcelCellRules.ForExternal((DataAtt.DataTypes)pivotEData.attribDataType, pivotEData.v));
                else
                {
                    cell.Style.Fill.BackgroundColor = XLColor.DarkGray;
                }
                externalIndex++;
            }
        }

        // Writes a typed ExcelCellValue (number/boolean/date/text) with
        // native typing + the yyyy-mm-dd date format.
        private static void WriteValue(IXLCell cell, ExcelCellValue value)
        {
            // Kinds not handled below leave the cell unchanged.
            switch (value.Kind)
            {
                case ExcelCellKind.Date:
                    cell.Value = value.Date;
                    // In an Excel number format, "mm" after "yyyy" is read as month, so dates show
                    // as e.g. 2024-03-07.
                    cell.Style.DateFormat.Format = "yyyy-mm-dd";
                    break;
                case ExcelCellKind.Number:
                    cell.Value = value.Number;
                    break;
                case ExcelCellKind.Boolean:
                    cell.Value = value.Boolean;
                    break;
                case ExcelCellKind.Text:
                    cell.Value = value.Text;
                    break;
            }
        }

        /// <summary>
        /// Leaves the fill alone when the cell is not editable, so a fill applied earlier is not
        /// cleared.
        /// </summary>
        private static void ApplyEditableTint(IXLCell cell, bool isEditable)
        {
            if (isEditable)
                cell.Style.Fill.BackgroundColor = XLColor.FromArgb(EditableBackground.A, EditableBackground.R, EditableBackground.G, EditableBackground.B);
        }

        // Instructions/results columns get width 80 and the data rows height 60; everything else
        // fits its content with a minimum width of 12.
        private static void ApplyColumnSizing(IXLWorksheet ws, QueryAE_Base qq, int headerRow, int lastRow)
        {
            // Keeps the sizing range valid when no data rows were written, since lastRow is then
            // one below headerRow, or lower if the title block was used.
            lastRow = Math.Max(headerRow, lastRow);

            bool bigDataCellFound = false;
            int col = 1;
            foreach (QueryColumn qc in qq.Columns)
            {
                // Only GeneralData columns carry a general-data attribute. All other column types
                // give null, which never matches the checks below.
                QueryColumn.GeneralDataAttributes? gd = qc.colType == QueryColumn.ColTypes.GeneralData
                    ? ((qc.qab as QueryAttributeGeneral)?.gd)
                    : null;
                if (qc.colType == QueryColumn.ColTypes.Icon ||
                    (gd.HasValue && QueryColumn.IsStatusView(gd.Value)))
                {
                    // Fitting covers only the field row and the data rows. The band row above is
                    // skipped, so merged band labels do not widen columns.
                    ws.Column(col).AdjustToContents(headerRow, lastRow);
                    // Example: a fitted width of 5 becomes 12, and 75 becomes 60.
                    ws.Column(col).Width = Math.Clamp(ws.Column(col).Width, 12, 60);
                    col++;
                    continue;
                }

                // Comments and ChangeLog columns get a fixed width and are not fitted, since their
                // text is wrapped.
                bool bigdata = gd == QueryColumn.GeneralDataAttributes.Comments
                    || gd == QueryColumn.GeneralDataAttributes.ChangeLog;
                if (bigdata)
                {
                    ws.Column(col).Width = 80;
                    bigDataCellFound = true;
                }
                else
                {
                    ws.Column(col).AdjustToContents(headerRow, lastRow);
                    if (ws.Column(col).Width < 12) ws.Column(col).Width = 12;
                    // The 60 cap applies only to template and general data columns. Description
                    // and external columns can stay as wide as their content.
                    if ((qc.colType == QueryColumn.ColTypes.TemplateAttributeData || qc.colType == QueryColumn.ColTypes.GeneralData)
                        && ws.Column(col).Width > 60) ws.Column(col).Width = 60;
                }
                col++;
            }

            // Tall rows are set only when a wide text column exists and at least one data row was
            // written.
            if (bigDataCellFound && lastRow > headerRow)
                ws.Rows(headerRow + 1, lastRow).Height = 60;
        }
    }
}
