using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// A final results query (Activity Explorer, or an Access3 query) builds its result in several server calls.
    ///
    /// STEP 1 - Build an initial temp table from the source set, with just the minimal columns (Icon and Description).
    /// STEP 2 - Add and remove columns to reach the shape the user asked for (database-specific - BuildTempTable,
    ///          AddTemplateAttributeDataColumn, AddGeneralDataColumn, AddPlannedColumn, RemoveColumn),
    ///          then reorder the columns.
    /// STEP 9 - Load the rows (LoadFinalResultsAsync).
    ///
    /// Reordering the columns:
    /// There are multiple columns in each 'final result' row. The order of columns required is dynamic, but we don't want to load the data columns all over again.
    /// So, rearrange them into the required order:
    /// - the basic icon and description columns first,
    /// - all requested 'generaldata' (for instance 'P.Status'), 'template-attribute' or planned data columns, in the order the QueryAttributeBases hold them,
    ///   and then 
    /// - any other columns still held.
    ///
    /// The result might, for certain DBs, have serious impacts on the speed of loading the final results.
    /// </summary>
    public abstract class QueryAE_Base
    {
        protected int User_id;

        // position, in a pick list's system atts, of the att that carries the records
        private const int RecordPositionInAttList = 2;

        public abstract Task<List<DataAtt>> GetSystemDataRecs(Obj o);
        public abstract Task BuildTempTable(int teamAE_id, string sourceActivityTable);
        public abstract Task AddTemplateAttributeDataColumn(int da_id);
        public abstract Task AddGeneralDataColumn(int gd_id, int proj_id, int teamAE_id);
        public abstract Task AddPlannedColumn(int rs_id);
        public abstract Task RemoveColumn(int colType, int param1);
        public abstract Task<QueryResults> LoadFinalResultsAsync(List<QueryAttributeBase> qabs);
        public abstract Task<List<DataAtt>> FindAllAvailableDataAtts();
        public abstract Task<List<ActivityRuleset>> FindAllPertinentPlannedRulesets();

        public string tempTableRef { get; protected set; }
        public List<QueryColumn> Columns { get; private set; }
        public int ColumnCount => Columns == null ? 0 : Columns.Count;

        // the data-carrying attributes currently sitting in the temp table, excluding icon/description
        private readonly List<QueryAttributeBase> _tempTableColumns = [];

        // A QueryAE_Base always builds the BRAND NEW default tempTable (ref: AE_Q_*).
        public QueryAE_Base(int user_id)
        {
            User_id = user_id;

            // this temp-table-name could probably get built in the Step1(). But it's here for now.
            Random randomish = new Random();
            // Ref is "AE_Q_" plus the user id and a seven-digit number, e.g. "AE_Q_42_3817264"; a
            // clash between two queries of the same user is unlikely but not ruled out.
            tempTableRef = $"AE_Q_{User_id}_{randomish.Next(1000000, 9999999)}";
        }

        // A subclass that consumes a handed-in temp table needs the handed-in ref STORED, not regenerated.
        public QueryAE_Base(string tempTableRef, int user_id)
        {
            User_id = user_id;
            // Kept as handed in so later calls act on the existing table.
            this.tempTableRef = tempTableRef;
        }

        public QueryColumn GetColumnFromQAB(QueryAttributeBase qab)
        {
            // Null until Step1 has run; callers get null rather than an exception.
            if (Columns == null || qab == null) return null;

            switch (qab.colType)   
            {
                // if the qab is data, return the matching column, if it's there
                case QueryColumn.ColTypes.TemplateAttributeData:
                case QueryColumn.ColTypes.GeneralData:
                case QueryColumn.ColTypes.PlannedRuleset:
                case QueryColumn.ColTypes.WorldDataSource:
                    // Matches on ColumnKey, so placed versions of one data attribute each find
                    // their own column.
                    return Columns.FirstOrDefault(c => c.colType == qab.colType && c.qab.ColumnKey == qab.ColumnKey);

                default:
                    // Icon and Description are never matched here, so they are never added twice
                    // or replaced.
                    return null;
            }
        }

        // every attribute actually loaded into the temp table
        public List<QueryAttributeBase> GetSelectedAttribs()
        {
            List<QueryAttributeBase> alreadySelected = new List<QueryAttributeBase>();
            if (Columns != null)
            {
                foreach (QueryColumn selectedColumn in Columns)
                {
                    alreadySelected.Add(selectedColumn.qab);
                }
            }
            return alreadySelected;
        }

        // Starts the Columns with the basic ones, and has the database build the temp table from the source set.
        public async Task Step1_BuildInitialTempTableAsync(int teamAE_id, string sourceActivityTable)
        {
            // Starting over resets both lists, so stale columns from an earlier table can't
            // survive into the new one.
            Columns = new List<QueryColumn>();

            // the initial temp table gets Icon and Description from the start.
            // They can not be removed if not needed.
            Columns.Add(new QueryColumn(new QueryAttributeBasic(QueryColumn.ColTypes.Icon)));
            Columns.Add(new QueryColumn(new QueryAttributeBasic(QueryColumn.ColTypes.Description)));

            // _tempTableColumns must mirror the freshly built table, which holds no data columns
            // yet.
            _tempTableColumns.Clear();

            await BuildTempTable(teamAE_id, sourceActivityTable);
        }


        /// <summary>
        /// WorldDataSource is not a data column here: Step2 neither adds nor removes it and it
        /// sorts with the leftovers.
        /// </summary>
        private static bool IsDataColumn(QueryColumn.ColTypes t) => t == QueryColumn.ColTypes.GeneralData || t == QueryColumn.ColTypes.TemplateAttributeData || t == QueryColumn.ColTypes.PlannedRuleset;

        // Make sure, the temptable closely matches qabs
        public async Task<bool> Step2_AddAndRemoveColumns(List<QueryAttributeBase> requested, int proj_id, int teamAE_id)
        {
            // build the list of data qabs wanted + remove unwanted (from Columns and from the table)
            // The requested data columns, and their keys.
            List<QueryAttributeBase> wanted = [];
            HashSet<string> wantedKeys = [];
            foreach (QueryAttributeBase qab in requested ?? [])
            {
                // Skips nulls, non-data types and repeated ColumnKeys, so the first request for a
                // key wins and wanted has no duplicates.
                if (qab == null || !IsDataColumn(qab.colType) || !wantedKeys.Add(qab.ColumnKey)) continue;

                wanted.Add(qab);
            }

            // REMOVE unwanted COLUMNS
            // A data column that's there but no longer requested is removed from the displayed Columns.
            foreach (QueryColumn stale in Columns.Where(c => IsDataColumn(c.colType) && !wantedKeys.Contains(c.qab.ColumnKey)).ToList())
            {
                // ToList above takes a copy, so removing while walking the query does not break
                // the enumeration.
                Columns.Remove(stale);
            }



            // REMOVE Unwanted FROM TABLE
            // We compare the qabs from _tempTableColumns to the qabs from the requested list. Not to Columns, as those
            // could potentially hold TWO attributes for a single column in the table.
            

            // the keys still needed for this request
            var stillRead = new HashSet<string>(wanted.Select(q => q.TempTableKey));

            // the data carrying columns currently in the table that are no longer read by the request
            // they can be removed from the temp table, to keep this temp table quick.
            foreach (QueryAttributeBase loadedColumn in _tempTableColumns.Where(ar => !stillRead.Contains(ar.TempTableKey)).ToList())
            {
                // The table is only trimmed where no wanted attribute still reads the
                // TempTableKey; placed columns share one table column.
                await RemoveColumn((int)loadedColumn.colType, loadedColumn.UniqueId);
                _tempTableColumns.Remove(loadedColumn);
            }



            // ADD WANTED TO TABLE + COLUMNS
            bool addedToTempTable = false;
            foreach (QueryAttributeBase qab in wanted)
            {
                // An existing column is reused and its data is never loaded again.
                QueryColumn matchingColumn = GetColumnFromQAB(qab);
                if (matchingColumn != null)
                {
                    // if the wanted qab is a data attribute, with a section, and the matching column it doesn't have a section, give it the section
                    // This really only ends up applying to Bookings that are slotted, and only matters for bookings moving from one query to another
                    if (qab is QueryAttributeDataAtt qabAsDataAtt && 
                        qabAsDataAtt.SectionKey?.Length > 0 && 
                        matchingColumn.qab is QueryAttributeDataAtt matchingAsDataAtt && 
                        matchingAsDataAtt.SectionKey == null)
                    {
                        matchingAsDataAtt.SectionKey = qabAsDataAtt.SectionKey;
                    }


                    // if the matched column needs updating (if the display name has changed)
                    // Note that the sort isn't changed here, it's done after data loaded.
                    if (qab is QueryAttributeDataAtt qabAsDataAttUpdating &&
                        matchingColumn.qab is QueryAttributeDataAtt matchingAsDataAttUpdating &&
                        qabAsDataAttUpdating != matchingAsDataAttUpdating &&
                        qabAsDataAttUpdating.D != matchingAsDataAttUpdating.D)
                    {
                        // the side-bar's column settings (layout + sort) win over the saved/default layout
                        SpreadsheetColumnWidthRules.CarryLayout(matchingAsDataAttUpdating, qabAsDataAttUpdating);


                        // a pick list must keep its system atts
                        if (qabAsDataAttUpdating.da.C == DataAtt.DataTypes.PickList)
                        {
                            List<DataAtt> wantedSystemAtts = qabAsDataAttUpdating.da.SystemAtts;
                            // A list too short to hold the records position counts as missing, and
                            // the matching column's system atts are kept.
                            if (wantedSystemAtts == null || wantedSystemAtts.Count <= RecordPositionInAttList || wantedSystemAtts[RecordPositionInAttList].DataRec == null)
                            {
                                qabAsDataAttUpdating.da.SystemAtts = matchingAsDataAttUpdating.da.SystemAtts;
                            }
                        }

                        // The new attribute replaces the old one in the same position; the reorder
                        // below decides its final place.
                        Columns[Columns.IndexOf(matchingColumn)] = new QueryColumn(qabAsDataAttUpdating);
                    }

                    // A matched column never touches the table, so addedToTempTable stays false
                    // for it.
                    continue;   // matching Column is there, no adding needed
                }

                // the same data may already be loaded in the temp table, for another column of it.
                var alreadyLoaded = _tempTableColumns.FirstOrDefault(cn => cn.TempTableKey == qab.TempTableKey);

                // if we've got a column in the temp table, but no column in the Columns shows it, we have to add the column to Columns
                // We also need to double check that the pick list system atts are there.

                if (alreadyLoaded == null)
                {
                    // WorldDataSource has no case here: it is recorded as loaded and shown without
                    // a server call.
                    switch (qab.colType)
                    {
                        case QueryColumn.ColTypes.TemplateAttributeData: await AddTemplateAttributeDataColumn(((QueryAttributeDataAtt)qab).da.id); break;
                        case QueryColumn.ColTypes.GeneralData: await AddGeneralDataColumn((int)((QueryAttributeGeneral)qab).gd, proj_id, teamAE_id); break;
                        case QueryColumn.ColTypes.PlannedRuleset: await AddPlannedColumn(((QueryAttributePlannedRuleset)qab).rs.id); break;
                    }

                    // Recorded after the call returns; if the add throws, the table and this list
                    // are not assumed to agree.
                    _tempTableColumns.Add(qab);
                    addedToTempTable = true;
                }
                
                // check if the attribute is a pick list & if its got the pick list atts in system atts. If not, take them
                // from the already loaded attribute, or else load them
                if (qab is QueryAttributeDataAtt asDataAttCheck &&
                    asDataAttCheck.da.C == DataAtt.DataTypes.PickList &&
                    (asDataAttCheck.da.SystemAtts == null || asDataAttCheck.da.SystemAtts.Count <= RecordPositionInAttList || asDataAttCheck.da.SystemAtts[RecordPositionInAttList].DataRec == null))
                {
                    // Reusing the loaded attribute's records avoids a second server call for the
                    // same pick list.
                    if (alreadyLoaded is QueryAttributeDataAtt loadedAsDataAtt && 
                        loadedAsDataAtt.da.SystemAtts != null && 
                        loadedAsDataAtt.da.SystemAtts.Count > RecordPositionInAttList 
                        && loadedAsDataAtt.da.SystemAtts[RecordPositionInAttList].DataRec != null)
                    {
                        asDataAttCheck.da.SystemAtts = loadedAsDataAtt.da.SystemAtts;
                    }
                    else
                    {
                        asDataAttCheck.da.SystemAtts = await GetSystemDataRecs(asDataAttCheck.da);
                    }
                }

                // now add the column for the data that's in the temp table
                QueryColumn added = new QueryColumn(qab);
                Columns.Add(added);
            }

            // Re-sort Columns: icon & description first,
            // then wanted data columns in the requested order,
            // then any other columns at the end.
            var byKey = Columns.Where(c => IsDataColumn(c.colType)).ToDictionary(c => c.qab.ColumnKey);
            // Icon and Description lead, in the order they are held.
            var reordered = Columns.Where(c => c.colType == QueryColumn.ColTypes.Icon || c.colType == QueryColumn.ColTypes.Description).ToList();
            
            foreach (QueryAttributeBase qab in wanted)            // all in qab order
            {
                // byKey holds only columns that are still there, so a wanted attribute with no
                // column is skipped.
                if (byKey.TryGetValue(qab.ColumnKey, out QueryColumn by))
                    reordered.Add(by);
            }

            // Anything left (such as WorldDataSource) keeps its relative order at the end.
            foreach (QueryColumn col in Columns)
            {
                if (!reordered.Contains(col))       // grab all remaining columns
                    reordered.Add(col);
            }

            Columns.Clear();
            Columns.AddRange(reordered);

            // True only when the server table changed, which tells the caller the loaded rows are
            // stale.
            return addedToTempTable;
        }

        public void DebugColumnOutput(string header)
        {
            foreach (QueryColumn column in Columns)
            {
            }
        }





        // returns the assembled query results
        public async Task<QueryResults> Step9_LoadFinalResultsAsync()
        {
            // A copy is passed so the loader can't change the list Step2 relies on.
            QueryResults results = await LoadFinalResultsAsync(_tempTableColumns.ToList());

            // each row keeps only the server values of the temp-table columns that carry them
            if (results != null)
            {
                foreach (var row in results.UnorderedResultList)
                {
                    // Only the keys of server-read columns are kept; client-side columns are
                    // filled elsewhere.
                    row.KeepServerRecs(TempTableKeysWithValues());
                }

                // and turn the records into objects in the columns
                KeyRecordsToColumns(results);
            }
            
            return results;
        }

        // the temp-table attributes whose values came from the SERVER. Client-side columns hold no server value.
        private static bool ReadsServerValue(QueryAttributeBase q) =>
            q.colType switch
            {
                QueryColumn.ColTypes.TemplateAttributeData => true,
                QueryColumn.ColTypes.GeneralData => q is QueryAttributeGeneral qg && !QueryColumn.IsClientSide(qg.gd),
                _ => false,
            };

        /// <summary>
        /// One key per table column, however many placed columns show it.
        /// </summary>
        private List<string> TempTableKeysWithValues() => _tempTableColumns.Where(ReadsServerValue).Select(q => q.TempTableKey).ToList();

        // turn a QueryResults' keyed records into DataRecs, one set per row, WHOLE-ROW at once (in the order of the
        // columns that read server values).
        public void KeyRecordsToColumns(QueryResults qr)
        {
            if (qr?.UnorderedResultList == null || Columns == null) return;

            // Columns order decides the order of each row's DataRecs, so this must run after the
            // Step2 reorder.
            var attributes = Columns
                .Where(c => ReadsServerValue(c.qab))
                .Select(c => c.qab)
                .ToList();

            foreach (var row in qr.UnorderedResultList)
            {
                var recs = new List<DataRec>(attributes.Count);
                foreach (var q in attributes)
                {
                    DataRec r = row.ServerRec(q.TempTableKey);

                    // a data attribute the ruleset doesn't apply to has no value for this record — blank it.
                    if (q is QueryAttributeDataAtt appliesCheck && !appliesCheck.AppliesTo(row.rs_id))
                        r = new DataRec { dt = appliesCheck.da.C };

                    // A missing value becomes an empty record of the attribute's type, or String
                    // when it has none, so each row has exactly one rec per attribute.
                    recs.Add(r ?? new DataRec { dt = q is QueryAttributeDataAtt a ? a.da.C : DataAtt.DataTypes.String });
                }
                row.UseDataRecs(recs);
            }
        }
    }
}
