/*
 * Builds and reads the view model behind the spreadsheet's editor grid. LoadGrid_NewEditor turns
 * ordered query results into an EditorGrid_VM and sets it as the grid's DataContext. It adds one
 * ColDef per non-Icon column, then one ColumnarRow_VM per result, with one cell per data column
 * chosen by column type. The grid, its rows and its editable cells share one EventAggregator
 * created per load. Custom Description cells that depend on the session team start read-only, and
 * a later async lookup swaps them for editors. The other helpers read that DataContext back;
 * GetChanges and SortAsync cast it directly, so they need a loaded grid first.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Cells;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.Desktop.Spreadsheet.Editors.CellTypes;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;


namespace Telbevex.Desktop.Spreadsheet
{
    internal class EditorGridInterop
    {
        /// <summary>
        /// Delimiter handed to Cell_VM.GetWrapValue for general data and Custom Description text;
        /// Kedge attribute values use TelbevexConstants.Delim1 instead.
        /// </summary>
        public const string CommentsDelim = ",.,., ";

        #region New Editor Datasource

        // Best-effort date formatting for Kedge AttDate cells, whose value may be stored
        // as a raw .NET tick count. Returns the readable date, and falls back to the
        // value unchanged when it is not a recognisable date.
        private static string FormatKedgeDate(string value)
        {
            // Empty or whitespace input gives an empty string, not the input itself.
            if (string.IsNullOrWhiteSpace(value)) { return ""; }

            // Already a parseable date (e.g. an ISO date)
            if (System.DateTime.TryParse(value, out var parsed))
                return parsed.ToShortDateString();

            // A .NET tick count, as Kedge stores date attributes
            if (long.TryParse(value, out var ticks)
                && ticks > 0
                && ticks <= System.DateTime.MaxValue.Ticks)
            {
                return new System.DateTime(ticks).ToShortDateString();
            }

            // Text that is neither a parseable date nor a usable tick count is shown exactly as
            // stored.
            return value;
        }

        // Native status views for grid-column resolution. Null when not assigned.
        internal static SpreadsheetStatusViews StatusViews()
        {
            // With no current scope there is nothing to resolve against, so callers get null.
            AppScopeContainer scope = App.CurrentScopeContainer;
            if (scope == null) { return null; }
            // Any exception from SpreadsheetStatusViews.For becomes null, so every caller must
            // accept a null map; LoadGrid_NewEditor reads it with `?.`.
            try
            {
                return SpreadsheetStatusViews.For(scope.role, scope.projAE, scope.teamAE, scope.projTelbevex, null);
            }
            catch { return null; /* not assigned */ }
        }

        internal static void ExportToExcel(EditorGrid grid)
        {
        }

        /// <summary>
        /// Returns one entry per included row, in grid order, holding whatever GetChangeSet returns
        /// for that row.
        /// </summary>
        public static List<ChangeSet> GetChanges(EditorGrid grid, bool selectedRowsOnly)
        {
            EditorGrid_VM vm = (EditorGrid_VM)grid.DataContext;
            List<ChangeSet> cs = new List<ChangeSet>();
            foreach (ColumnarRow_VM row in vm.Rows)
            {
                // IsSelected is nullable, and a null value counts as unselected.
                if (selectedRowsOnly && !row.IsSelected.GetValueOrDefault()) continue;
                cs.Add(row.GetChangeSet());
            }
            return cs;
        }

        // Pending file attachments for the selected (or all) rows, keyed by activity id.
        // Used by the save path to hand the file contents to the save service.
        public static Dictionary<int, List<string>> GetPendingFilePaths(EditorGrid grid, bool selectedRowsOnly)
        {
            Dictionary<int, List<string>> pendingFiles = new Dictionary<int, List<string>>();
            // A grid with no EditorGrid_VM yet yields an empty dictionary rather than an
            // exception.
            if (!(grid.DataContext is EditorGrid_VM vm)) return pendingFiles;
            foreach (ColumnarRow_VM row in vm.Rows)
            {
                if (selectedRowsOnly && !row.IsSelected.GetValueOrDefault()) continue;
                if (!row.HasPendingFiles) continue;
                // Keyed by activity id, so when two rows share an id the later row's paths replace
                // the earlier ones; ToList gives the caller its own list.
                pendingFiles[row.ai.id] = row.PendingFilePaths.ToList();
            }
            return pendingFiles;
        }

        internal static List<ActivityInstance> GetSelectedActivities(EditorGrid grid, QueryResults _qr)
        {
            List<ActivityInstance> sel_activity_instances = new List<ActivityInstance>();
            // A grid that has not been loaded gives an empty list.
            if (grid.DataContext == null || !(grid.DataContext is EditorGrid_VM)) return sel_activity_instances;
            EditorGrid_VM vm = (EditorGrid_VM)grid.DataContext;
            foreach (ColumnarRow_VM row in vm.Rows)
            {
                // Unlike GetSelectedXObjs, rows are not filtered on a null activity.
                if (row.IsSelected.GetValueOrDefault()) sel_activity_instances.Add(row.ai);
            }
            return sel_activity_instances;
        }

        internal static List<XObj> GetSelectedXObjs(EditorGrid grid, QueryResults _qr)
        {
            List<XObj> sel_xobjs = new List<XObj>();
            if (grid.DataContext == null || !(grid.DataContext is EditorGrid_VM)) return sel_xobjs;
            EditorGrid_VM vm = (EditorGrid_VM)grid.DataContext;
            foreach (ColumnarRow_VM row in vm.Rows)
            {
                // Selected rows with no object are left out, so the result can be shorter than the
                // selection.
                if (row.IsSelected.GetValueOrDefault() && row.xo != null) sel_xobjs.Add(row.xo);
            }
            return sel_xobjs;
        }

        /// <summary>
        /// Builds the whole model off-screen and assigns it to the grid only at the end. Three
        /// counters walk each result row in query column order: `col` counts data cells, while
        /// `drs` and `ah` index the row's data records and object attribute entries.
        /// </summary>
        internal static void LoadGrid_NewEditor(SpreadsheetControl spreadsheet, EditorGrid gridControl, QueryAE_Base qq, QueryResults _qr, List<Tuple<List<int>, ImageSource>> _states_and_icons)
        {
            IEventAggregator pgan;
            CachedImages ci;
            int max_da_cols;
            // Starts at 1 and rises with each built row. It always equals gvm.Rows.Count + 1 for
            // the row under construction, because each row is added only after its cells.
            int row_counter = 1;
            DataRec_VM drdv;
            ColumnarRow_VM row_vm;
            IconCell_VM stavm;
            // Passed unchanged to every template attribute cell; nothing in this method changes
            // it.
            bool reporting = true;

            // A fresh aggregator per load. The grid view model, each row and each editable cell's
            // PrismGridEventSink all share this instance.
            pgan = new EventAggregator();

            // Status views for ordering and the status columns.
            var smap = StatusViews();

            // Ordering is given the query columns and the status map, which may be null.
            List<QueryRowRecord> ordered_query_results = _qr.OrderedResultList(qq.Columns, smap);
            EditorGrid_VM gvm = new EditorGrid_VM(pgan, spreadsheet);
            // One image cache shared by every row of this load.
            ci = new CachedImages();

            // The count excludes one column, the Icon column that gets no cell (the row's activity
            // cell draws the icon), so it is the activity column plus the data columns per row.
            max_da_cols = qq.ColumnCount - 1;

            gvm.ColDefs.Clear();        // Binding context resetting will fully rebuild the columns
            // Example: columns Icon, Activity, A, B give ColDefs Activity=0, A=1, B=2, and
            // max_da_cols of 3.
            int cCol = 0;
            foreach (QueryColumn cc in qq.Columns)
            {
                // The Icon column is skipped and gets no ColDef, so `Col` numbers only the visible
                // columns, starting at 0 with the activity column.
                if (cc.colType != QueryColumn.ColTypes.Icon) gvm.ColDefs.Add(new RowCol_VM(cc.header) { qab = cc.qab, Col = cCol++ });
            }
            // Raised once the loop has run, so listeners see the completed list.
            gvm.RaiseColDefsPropertyChanged();

            // A Custom Description may become editable once the session team's executed
            // activities are known; such cells are collected here and answered afterwards.
            AppScopeContainer theScope = App.CurrentScopeContainer;
            // With no scope, the role is the enum default and the team id is 0. A role that needs
            // the execution team then gets no editable Custom Description.
            TelbevexConstants.TelbevexRoles role = theScope?.role ?? default;
            int sessionTeamAeId = theScope?.teamAE?.id ?? 0;
            List<PendingCustomDescription> pending = new List<PendingCustomDescription>();
            // Placement reads the attributes of the grid's columns as one ordered list
            List<QueryAttributeBase> colQabs = gvm.ColDefs.Select(cd => cd.qab).ToList();
            // Bands and section starts come from the same ordered list as ColDefs, so their
            // positions follow ColDef indexes.
            gvm.SetBands(SpreadsheetPlacementRules.Bands(colQabs));
            gvm.SetSectionStarts(SpreadsheetPlacementRules.SectionStarts(colQabs));

            // Rows appear in the order OrderedResultList produced.
            foreach (var result in ordered_query_results)
            {
                row_vm = new ColumnarRow_VM(pgan, gvm, ci, row_counter, result.ai, max_da_cols, result.rs_id, result.xo);

                DataRec dr;
                int col = 0;
                int drs = 0;
                int ah = 0;

                // Each result row gets exactly one cell per data column, and `col` counts only the
                // data columns, so cell `col` sits under ColDefs[col + 1]. `drs` walks
                // `result.dataRecs` and `ah` walks `result.pe.data` in column order, so each
                // counter advances only for the column types that consume an entry.
                foreach (QueryColumn cc in qq.Columns)
                {
                    // The Icon column has no case here, so it adds no cell and advances none of
                    // the counters.
                    switch (cc.colType)
                    {
                        case QueryColumn.ColTypes.GeneralData:
                            QueryAttributeGeneral qag = (QueryAttributeGeneral)cc.qab;
                            switch (qag.gd)
                            {
                                case QueryColumn.GeneralDataAttributes.ActivityLink:
                                    // Links need no data record, so `drs` does not advance for
                                    // this column or for the status columns below.
                                    string url = AELink.GetURL(App.CurrentScopeContainer.cap.project.id, result.ai.id);
                                    row_vm.Cells.Add(new HyperlinkCell_VM(null, url, col));
                                    break;
                                case QueryColumn.GeneralDataAttributes.ExecutionTeamStatus:
                                case QueryColumn.GeneralDataAttributes.ActivityStatus:
                                    // The name comes from the status map using the activity's C. A
                                    // null map or a null name gives an empty cell.
                                    row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, (smap?.NameFor(qag.gd, result.ai.C)) ?? ""));
                                    break;
                                case QueryColumn.GeneralDataAttributes.AdhocCustomDescription:
                                    // The record is read before the access check, and `drs`
                                    // advances after every outcome, so later columns stay aligned.
                                    dr = result.dataRecs[drs];
                                    switch (CustomDescriptionAccess(result.ai, role, sessionTeamAeId))
                                    {
                                        case CustomDescriptionEdit.Now:
                                            // gvm.Rows.Count + 1 is this row's 1-based number,
                                            // since the row is not yet in gvm.Rows.
                                            row_vm.Cells.Add(CustomDescriptionCell(dr, col, pgan, gvm.Rows.Count + 1));
                                            break;
                                        case CustomDescriptionEdit.WhenTeamExecutes:
                                            // Answered once the team has loaded.
                                            pending.Add(new PendingCustomDescription(row_vm, row_vm.Cells.Count, dr, col, gvm.Rows.Count + 1));
                                            // The placeholder shows the same text as a
                                            // never-editable cell until the async lookup decides.
                                            row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(dr.vString(), CommentsDelim)));
                                            break;
                                        default:
                                            row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(dr.vString(), CommentsDelim)));
                                            break;
                                    }
                                    drs++;
                                    break;
                                default:
                                    // Any other general attribute reads the next data record and
                                    // wraps its text on CommentsDelim.
                                    dr = result.dataRecs[drs];
                                    string s = dr.vString();
                                    row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(s, CommentsDelim)));
                                    drs++;
                                    break;
                            }
                            // Every general data column adds exactly one cell, whatever its
                            // subtype.
                            col++;
                            break;
                        case QueryColumn.ColTypes.PlannedRuleset:
                            QueryAttributePlannedRuleset qrs = (QueryAttributePlannedRuleset)cc.qab;
                            stavm = null;

                            // Only the first planned record whose Item1 matches the column's
                            // ruleset id is used; Item3 holds its state.
                            var tsi = result.planned_records.FirstOrDefault(q => q.Item1 == qrs.rs.id);
                            if (tsi != null)
                            {
                                int s = tsi.Item3;
                                // A state of zero or below, like a missing record, ends as a
                                // not-applicable cell.
                                if (s > 0)
                                {
                                    // The first icon group whose state list contains the state
                                    // wins. If no group contains it, stavm stays null and the cell
                                    // becomes not-applicable.
                                    foreach (Tuple<List<int>, ImageSource> h in _states_and_icons)
                                    {
                                        if (h.Item1.Contains(tsi.Item3))
                                        {
                                            stavm = new IconCell_VM(col, h.Item2);
                                            row_vm.Cells.Add(stavm);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (stavm == null)
                            {
                                row_vm.Cells.Add(new NotApplicableCell_VM(col));
                            }
                            col++;
                            break;
                        case QueryColumn.ColTypes.TemplateAttributeData:
                            // The record is read before any check, and `drs` advances after all
                            // three outcomes below.
                            dr = result.dataRecs[drs];

                            QueryAttributeDataAtt qad = cc.qab as QueryAttributeDataAtt;
                            // An attribute that does not apply to the row's ruleset gives an empty
                            // read-only cell. A missing record or an idD of 0 gives a
                            // not-applicable cell instead.
                            if (qad != null && !qad.AppliesTo(result.rs_id))
                            {
                                row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, ""));
                            }
                            else if (dr == null || dr.idD == 0)
                            {
                                row_vm.Cells.Add(new NotApplicableCell_VM(col));
                            }
                            else
                            {
                                QueryAttributeDataAtt q = (QueryAttributeDataAtt)cc.qab;
                                // The attribute's data type picks the editor. Date, PickList,
                                // Barcode and Hyperlink get their own view models, and every other
                                // type gets the plain DataRec_VM.
                                switch (q.da.C)
                                {
                                    case DataAtt.DataTypes.Date:
                                        drdv = new DateCell_VM(q.da, dr, reporting, col);
                                        break;
                                    case DataAtt.DataTypes.PickList:
                                        drdv = new PicklistCell_VM(q.da, dr, reporting, col, cc.PicklistItems);
                                        break;
                                    case DataAtt.DataTypes.Barcode:
                                        drdv = new BarcodeCell_VM(q.da, dr, reporting, col);
                                        break;
                                    case DataAtt.DataTypes.Hyperlink:
                                        drdv = new HyperlinkCell_VM(q.da, dr, reporting, col);
                                        break;
                                    default:
                                        drdv = new DataRec_VM(q.da, dr, reporting, col);
                                        break;
                                }
                                // Each editable cell gets its own sink over the shared aggregator,
                                // plus its 1-based row number.
                                drdv.GridEvents = new Telbevex.Desktop.Interop.PrismGridEventSink(pgan);
                                drdv.Row = gvm.Rows.Count + 1;
                                row_vm.Cells.Add(drdv);
                            }
                            drs++;
                            col++;
                            break;
                        case QueryColumn.ColTypes.WorldDataSource:
                            // Without a world object every such column is not-applicable. `ah`
                            // still advances so the counter stays in step with the columns.
                            if (result.pe != null)
                            {
                                QueryAttributeXObj qado = (QueryAttributeXObj)cc.qab;
                                // A B of -1 picks a built-in column by xo.id. Of these, only -4,
                                // -7 and -8 consume an entry from pe.data and advance `ah`.
                                if (qado.xo.B == -1)
                                {
                                    switch (qado.xo.id)
                                    {
                                        case -1: row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, result.pe.EObj_id.ToString())); break;
                                        case -2: row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, result.pe.d)); break;
                                        case -7:
                                        case -8:
                                            var v = result.pe.data[ah];
                                            // A null entry gives a cell with null text rather than
                                            // an exception.
                                            row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, v?.v)); ah++; break;
                                        case -3:
                                            XObj layer = null;
                                            // A Layer_id of zero or below skips the lookup. A
                                            // layer id missing from CachedLayers also ends as
                                            // not-applicable.
                                            if (result.pe.Layer_id > 0)
                                            {
                                                layer = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == result.pe.Layer_id);
                                            }
                                            if (layer != null) row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, layer.D));
                                            else row_vm.Cells.Add(new NotApplicableCell_VM(col));
                                            break;
                                        case -4: var l = result.pe.data[ah]; row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(l.v, TelbevexConstants.Delim1))); ah++; break;
                                        // The link is built from the three items of the scope's
                                        // DAD_VersionServerDatabase plus the object and layer ids.
                                        case -5: string dat_link = DADLink.GetDADLink(App.CurrentScopeContainer.DAD_VersionServerDatabase.Item2, App.CurrentScopeContainer.DAD_VersionServerDatabase.Item3, (DbConnInfo.Category)App.CurrentScopeContainer.DAD_VersionServerDatabase.Item1, result.pe.EObj_id, result.pe.Layer_id); row_vm.Cells.Add(new HyperlinkCell_VM(null, dat_link, col)); break;
                                        // The button carries a new XObj built from the object id,
                                        // pe.b and the layer id (as E), not the column's own
                                        // object.
                                        case -6: XObj b_xobj = new XObj { id = result.pe.EObj_id, B = result.pe.b, E = result.pe.Layer_id }; row_vm.Cells.Add(new ButtonCell_VM("Open", b_xobj, col)); break;
                                        case -9:
                                            // Without a current Kedge schema, or when FindThing
                                            // finds no match for a, b and c, the cell is
                                            // not-applicable.
                                            ResolvedThingType mtt = App.CurrentScopeContainer?.CurrentKedgeSchema is KedgeSchema sch
                                                ? KedgeSchemaLookups.FindThing(sch, result.pe.a, result.pe.b, result.pe.c)
                                                : null;
                                            if (mtt != null) row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, mtt.TypeId));
                                            else row_vm.Cells.Add(new NotApplicableCell_VM(col));
                                            break;
                                    }
                                }
                                else if (qado.xo.B == -2 || qado.xo.B == -3)
                                {
                                    // The bounds check means a row with fewer entries than such
                                    // columns gets not-applicable cells, not an exception. `ah`
                                    // advances either way.
                                    var kedgeAttr = (ah < result.pe.data.Count) ? result.pe.data[ah] : null;
                                    if (kedgeAttr == null || kedgeAttr.attribute_id <= 0)
                                    {
                                        row_vm.Cells.Add(new NotApplicableCell_VM(col));
                                    }
                                    else
                                    {
                                        // Dates go through FormatKedgeDate, booleans get a
                                        // read-only boolean cell, and everything else is wrapped
                                        // on Delim1.
                                        switch (((DataAtt.DataTypes)kedgeAttr.attribDataType))
                                        {
                                            case DataAtt.DataTypes.Date:
                                                row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, FormatKedgeDate(kedgeAttr.v)));
                                                break;
                                            case DataAtt.DataTypes.Boolean:
                                                row_vm.Cells.Add(new ReadOnlyBooleanCell_VM(col, kedgeAttr.v));
                                                break;
                                            default:
                                                row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(kedgeAttr.v, TelbevexConstants.Delim1)));
                                                break;
                                        }
                                    }
                                    ah++;
                                }
                                else
                                {
                                    // Here pe.data[ah] is indexed with no bounds check, and the
                                    // data type is compared as a raw number: 4 becomes a boolean
                                    // cell and 2 is handled as a date.
                                    try
                                    {
                                        var a = result.pe.data[ah];
                                        if (a.attribute_id > 0)
                                        {
                                            if (a.attribDataType == 4)
                                            {
                                                row_vm.Cells.Add(new ReadOnlyBooleanCell_VM(col, a.v));
                                            }
                                            else if (a.attribDataType == 2)
                                            {
                                                // Kedge stores date attributes as a tick count that converts to DateTime.
                                                if (a.v == null || a.v.Length == 0)
                                                {
                                                    row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, ""));
                                                }
                                                else if (long.TryParse(a.v, out long ticks) && ticks > 0)
                                                {
                                                    System.DateTime DT = new System.DateTime(ticks);
                                                    if (DT.Year == 1900 || DT.Year == 2001)
                                                    {
                                                        row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, ""));
                                                    }
                                                    else
                                                    {
                                                        row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, DT.ToShortDateString()));
                                                    }
                                                }
                                                else if (a.v.StartsWith("1900", StringComparison.Ordinal) || a.v.StartsWith("2001", StringComparison.Ordinal))
                                                {
                                                    row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, ""));
                                                }
                                                else
                                                {
                                                    row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, a.v));
                                                }
                                            }
                                            else
                                            {
                                                row_vm.Cells.Add(new ReadOnlyStringCell_VM(col, Cell_VM.GetWrapValue(a.v, TelbevexConstants.Delim1)));
                                            }
                                        }
                                        else
                                        {
                                            row_vm.Cells.Add(new NotApplicableCell_VM(col));
                                        }
                                        ah++;
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }
                            }
                            else
                            {
                                row_vm.Cells.Add(new NotApplicableCell_VM(col));
                                ah++;
                            }
                            col++;
                            break;
                    }
                }
                // Widths are measured only after every cell of the row exists.
                row_vm.CalcMyCellWidths();
                gvm.Rows.Add(row_vm);
                row_counter++;
            }

            // The caption counts _qr.RowCount, not the number of rows built here.
            gvm.StatusPanelCaptionRight = SpreadsheetHandPickedRules.CountCaption(_qr.RowCount);
            // Assigning the DataContext last means the grid binds to a complete model, and the
            // helpers above read this instance.
            gridControl.DataContext = gvm;

            if (pending.Count > 0)
            {
                // Started without await after the grid is bound. Placeholders are swapped in place
                // whenever the lookup finishes.
                _ = OpenTeamCustomDescriptionsAsync(pending, role, sessionTeamAeId, pgan);
            }
        }

        // Whether a Custom Description cell is editable now, never, or once the
        // session team's executed activities are known.
        private enum CustomDescriptionEdit { No, Now, WhenTeamExecutes }

        private static CustomDescriptionEdit CustomDescriptionAccess(
            ActivityInstance ai, TelbevexConstants.TelbevexRoles role, int sessionTeamAeId)
        {
            // Only rows whose activity category is `AdHoc` can ever have an editable Custom
            // Description. A null activity also gives No.
            if (!(ai != null && ai.B == ActivityRuleset.Category.AdHoc)) return CustomDescriptionEdit.No;
            // For roles that need the execution team, a team id of zero or below rules editing
            // out. Otherwise the answer waits for the team's activities.
            if (AdhocCustomDescriptionRules.NeedsExecutionTeam(role))
            {
                return sessionTeamAeId <= 0 ? CustomDescriptionEdit.No : CustomDescriptionEdit.WhenTeamExecutes;
            }
            // Other roles are decided at once, with 0 passed as the activity's team id.
            return AdhocCustomDescriptionRules.CanEdit(true, role, sessionTeamAeId, 0) ? CustomDescriptionEdit.Now : CustomDescriptionEdit.No;
        }

        private static DataRec_VM CustomDescriptionCell(DataRec dr, int col,
            Prism.Events.IEventAggregator ea, int rowNumber)
        {
            // Builds a plain string editor over an in-memory DataAtt, used both at load and when a
            // deferred cell is unlocked, so both paths give identical editors. MaxLength caps
            // input at 90 characters.
            var cell = new DataRec_VM(new DataAtt
            {
                id = 1027,
                B = 611,
                C = DataAtt.DataTypes.String,
                D = "Custom Description",
                E = DataAtt.Category.ActivityTemplate,
            }, dr, true, col)
            { MaxLength = 90 };
            cell.GridEvents = new Telbevex.Desktop.Interop.PrismGridEventSink(ea);
            cell.Row = rowNumber;
            return cell;
        }

        // Failures are traced rather than thrown, as the caller does not await this task.
        private static async System.Threading.Tasks.Task OpenTeamCustomDescriptionsAsync(
            List<PendingCustomDescription> pending, TelbevexConstants.TelbevexRoles role, int teamAeId,
            Prism.Events.IEventAggregator ea)
        {
            try
            {
                // Looks up relation matches for the single session team id, using the fixed
                // argument 34.
                var rels = await Tools.AE.GetRelChildMatchesAsync(
                    34,
                    new System.Collections.Generic.List<int>() { teamAeId });

                HashSet<int> executedSet = new HashSet<int>();
                // A null result is treated as no relations.
                rels = rels ?? new List<Base.Rel.Rel>();
                foreach (var r in rels)
                {
                    // Only relations with an rtB of 1 count. Their idC values are compared with
                    // activity ids below.
                    if (r != null && r.rtB == 1) executedSet.Add(r.idC);
                }

                foreach (var p in pending)
                {
                    var cells = p.Row.Cells;
                    // A pending entry is skipped when its row has no cells or activity, when the
                    // index is out of range, or when that cell is no longer a read-only string
                    // cell.
                    if (cells == null || p.Row.ai == null || p.CellIndex >= cells.Count) continue;
                    if (!(cells[p.CellIndex] is ReadOnlyStringCell_VM old)) continue;

                    // Example: with team 12, an activity in the set is checked as CanEdit(true,
                    // role, 12, 12), and one outside it as CanEdit(true, role, 12, 0).
                    int aeId = executedSet.Contains(p.Row.ai.id) ? teamAeId : 0;

                    if (!AdhocCustomDescriptionRules.CanEdit(true, role, teamAeId, aeId)) continue;

                    var cell = CustomDescriptionCell(p.Dr, p.Col, ea, p.RowNumber);
                    // Keeps the width CalcMyCellWidths gave the placeholder, so the row layout
                    // does not shift. The editor takes the same index.
                    cell.CellWidth = old.CellWidth;
                    cells[p.CellIndex] = cell;
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced, and the placeholders stay read-only.
                System.Diagnostics.Trace.TraceWarning(
                    "Custom Description: could not read the team's activities: " + ex.Message);
            }
        }

        // Marks the rows of the given activity ids as saved, using the rows already
        // on the grid rather than reloading them.
        internal static void MarkRowsSaved(EditorGrid grid, IEnumerable<int> activityIds)
        {
            // A null grid, a grid with no EditorGrid_VM or a null id list does nothing.
            EditorGrid_VM vm = grid?.DataContext as EditorGrid_VM;
            if (vm == null || activityIds == null) return;
            // The set makes duplicate ids harmless. Every row with a matching activity is marked,
            // and rows without an activity are skipped.
            HashSet<int> saved = new HashSet<int>(activityIds);
            foreach (ColumnarRow_VM row in vm.Rows)
            {
                if (row.ai != null && saved.Contains(row.ai.id)) row.MarkSaved();
            }
        }

        internal static async System.Threading.Tasks.Task SortAsync(
            EditorGrid grid, QueryAE_Base qq, QueryResults qr, int sortDir)
        {
            // Missing query or results leave every sort setting untouched.
            if (qr == null || qq == null) return;
            EditorGrid_VM vm = (EditorGrid_VM)grid.DataContext;
            // `SelectedColumn` indexes ColDefs, which leave out the Icon column. The +1 below
            // assumes that column comes first in `qq.Columns`, so the ColDef index maps to the
            // query column after it.
            int di = vm.ColDefs.IndexOf(vm.SelectedColumn);

            // Clears every column first, so at most one column carries a sort afterwards.
            foreach (QueryColumn cc in qq.Columns)
            {
                cc.qab.Sort_dir = 0;
                cc.qab.Sort_index = 0;
            }
            // Example: with the Icon column first, a SelectedColumn at ColDefs index 2 gives tti
            // 3, which is the third visible column in qq.Columns.
            int tti = di + 1;
            if (tti <= qq.Columns.Count)
            {
                var qcol = qq.Columns[tti];
                // Sort_index 1 marks this as the only sort key. The choice is stored on the column
                // attribute alone; no rows are moved here.
                qcol.qab.Sort_dir = sortDir;
                qcol.qab.Sort_index = 1;
            }
        }

        /// <summary>
        /// Holds what the deferred swap needs: the row, the placeholder's cell index, the data
        /// record, the column number and the 1-based row number.
        /// </summary>
        private sealed record PendingCustomDescription(
            ColumnarRow_VM Row, int CellIndex, DataRec Dr, int Col, int RowNumber);

        #endregion
    }
}
