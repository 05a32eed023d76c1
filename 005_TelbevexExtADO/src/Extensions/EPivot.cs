/*
 * Builds and maintains the pivot tables: tblPivotE holds result objects and tblPivotED holds their
 * attribute values, both filled by running SIM filters defined by pivot trees.
 * BuildProjectPivotTableAsync loads every tree and collects linked external ids. It turns each
 * tree's levels and scopes into one FilterDef_ADO per layer through BuildSIMFilters and
 * LoadEntireTreeObject, then runs the filters and flattens their output with BreakRawDataDown. It
 * bulk-copies the result into the temp tables, adds '(none)' placeholder rows, and copies the temp
 * tables over the main ones. CheckForAndAppendToPivotTableAsync runs the same filters for a single
 * external id and appends to the main tables. CreateDefaultPivotTreeAsync creates a tree with one
 * deactivated default level.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Objects.Sim;
using Telbevex.Base.PivotData;
using Telbevex.Base.Rel;

using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.DADInterop;

using System.Data;
using System.Data.SqlClient;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EPivot
    {
        /// <summary>
        /// During a full rebuild the temp pair is filled first and the main pair is replaced only
        /// at the end, so a failure while filtering or bulk copying leaves the main tables as they
        /// were.
        /// </summary>
        private const string tblE_Main = "tblPivotE";
        private const string tblE_Temp = "tblPivotE_Temp";
        private const string tblED_Main = "tblPivotED";
        private const string tblED_Temp = "tblPivotED_Temp";

        //*****************************************
        public static PivotTreeLevel GetNewPivotTreeLevel(DataRow dr)
        {
            // The level object and its system data records are both built from this single view
            // row, with no further query.
            PivotTreeLevel pivot_level = (PivotTreeLevel)EObj.GetNewObjFromDataRow(null, dr);
            EObj.PopulateSystemDataRecs_with_idD(pivot_level, dr); 
            return pivot_level;
        }

        //*****************************************
        public static async Task CheckForAndAppendToPivotTableAsync(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, int linked_external_id)
        {
            // A missing connection or a non-positive id ends the call silently, with nothing
            // written.
            if (dbAE == null || dbDAD == null || linked_external_id <= 0)
                return;
            // This callinfo only collects bulk-copy progress, and it is never returned, so those
            // timestamps are discarded.
            Telbevex.Base.TrafficRouterCallInfo callinfo = new Telbevex.Base.TrafficRouterCallInfo("CheckForAndAppendToPivotTableAsync");

            // exit if linked_external_id already exists in pivot table
            string sql = "select count(id) from tblPivotE where id = " + linked_external_id;
            // The check is by id in tblPivotE only, so an id that is already present is never
            // appended a second time.
            if ((int)dbAE.ExSc(sql) > 0)
                return;

            // build SIM filters from just pivot trees and id = linked_external_id
            List<PivotTree> trees = await GetAllPivotTreesAsync(dbAE);
            if (trees.Count == 0) // if no pivot trees then no need to further process
                return;
            List<FilterDef_ADO> filterDefs = BuildSIMFilters(dbAE, dbDAD, proj_id, user_id, trees);
            foreach (var filterDef in filterDefs)
            {
                // Each filter is narrowed to just this one id. Unlike the full rebuild, no
                // FilterDefItem_WorkViews item is added here.
                filterDef.items.Add(new FilterDefItem_ids() { ids = new List<int>() { linked_external_id } } );
                await filterDef.DoAllTasks();
            }
            
            // now that these data results are returned, add them to the already built pivot table results in tblPivotE and tblPivotED
            PivotEs results = FilterDef_ADO.BreakRawDataDown(filterDefs);
            // Rows are appended to the main tables without truncating them, and no '(none)'
            // placeholder step follows. The bulk copy runs on a thread-pool thread and is awaited.
            await Task.Run(() => Bulk_AddSIMResultsToAE(dbAE, callinfo, results, false, EPivot.tblE_Main, EPivot.tblED_Main) );
            return;

        }

        //*****************************************
        public static async Task<TrafficRouterCallInfo> BuildProjectPivotTableAsync(DbConn dbAE, DbConn dbDAD, 
            int proj_id, int user_id,
            TrafficRouterCallInfo callinfo = null
            )
        {
            if (callinfo == null)
                callinfo = new TrafficRouterCallInfo("BuildProjectPivotTableAsync");

            // A missing connection is reported through the callinfo timestamps rather than by an
            // exception.
            if (dbAE == null || dbDAD == null)
            {
                callinfo.AddTimestamp("No dbAE and/or dbDAD provided, returning.");
                return callinfo;
            }

            try
            {
                callinfo.AddTimestamp("Start, load all pivot trees");
                // get pivot trees and populate categories and levels
                List<PivotTree> trees = await GetAllPivotTreesAsync(dbAE);
                if (trees.Count == 0) // if no trees exist, done
                {
                    callinfo.AddTimestamp("No pivot trees found, returning.");
                    return callinfo;
                }

                callinfo.AddTimestamp("Get linked external ids");
                List<int> linked_external_ids = new List<int>();
                // The query follows relations of type 36 from objects with a = 612 and b = 4 to
                // their children, then relations of type 37 from those children. It returns the
                // distinct rtB values, which are the external ids.
                string sql = @"select distinct ai_xo.rtB 
    from tblObj rs 
    inner join tblRel rs_ai on rs_ai.idP = rs.id and rs_ai.rtA = 36 and rs.a = 612 and rs.b = 4
    inner join tblRel ai_xo on ai_xo.rtA = 37 and rs_ai.idC = ai_xo.idP";
                foreach (DataRow dr in dbAE.ExDt(sql).Rows)
                {
                    // The cast assumes rtB is read back as an int.
                    linked_external_ids.Add((int)dr[0]);
                }
                callinfo.AddTimestamp("Linked external ids found: " + linked_external_ids.Count);

                // build array of FilterDef_ADOs - one for each unique layer in the pivot tree
                callinfo.AddTimestamp("Now building SIM filters");
                List<FilterDef_ADO> filterDefs = BuildSIMFilters(dbAE, dbDAD, proj_id, user_id, trees);
                callinfo.AddTimestamp("SIM filters built: " + filterDefs.Count);

                // now execute each of the filter def
                int count = 1;
                foreach (FilterDef_ADO filterDef in filterDefs)
                {
                    callinfo.AddTimestamp("Executing filter " + count + " of " + filterDefs.Count);
                    count++;
                    filterDef.items.Add(new FilterDefItem_WorkViews());
                    // With no linked ids, the filter runs with only the work-views item and no id
                    // restriction.
                    if (linked_external_ids != null && linked_external_ids.Count > 0)
                    {
                        filterDef.items.Add(new FilterDefItem_ids() { ids = linked_external_ids });
                    }

                    try
                    {
                        await filterDef.DoAllTasks();
                    }
                    catch (Exception ex)
                    {
                        // The failing filter's temp table reference and items are logged, then the
                        // exception is rethrown to the outer catch. That stops the remaining
                        // filters and skips every table write that follows.
                        callinfo.AddTimestamp("ERROR running FilterDef " + filterDef.tempTableRef + " " + Environment.NewLine + " " +
                            filterDef.ItemsString() + " " +
                            ex.Message + " ");
                        throw;
                    }
                }

                // now break the results out into PivotEs and combine
                callinfo.AddTimestamp("Breaking raw data down");
                PivotEs results = FilterDef_ADO.BreakRawDataDown(filterDefs);
                callinfo.AddTimestamp("Committing bulk results to AE database");
                // Passing true truncates both temp tables first, so each rebuild starts from empty
                // temp tables.
                Bulk_AddSIMResultsToAE(dbAE, callinfo, results, true, EPivot.tblE_Temp, EPivot.tblED_Temp);

                callinfo.AddTimestamp("Adding in empty records");
                // Placeholders are added only after the bulk copy, because they are derived from
                // the distinct values now present in the temp tables.
                AddSIMResultsToAE_EmptyRecords(dbAE, EPivot.tblE_Temp, EPivot.tblED_Temp);

                callinfo.AddTimestamp("Truncate and insert E");
                // Each main table is emptied and then refilled with select *, so the columns of
                // each main table and its temp table must match in order.
                dbAE.ExNq("TRUNCATE TABLE " + EPivot.tblE_Main);
                dbAE.ExNq("Insert into " + EPivot.tblE_Main + " select * from " + EPivot.tblE_Temp);

                callinfo.AddTimestamp("Truncate and insert ED");
                dbAE.ExNq("TRUNCATE TABLE " + EPivot.tblED_Main + ";");
                dbAE.ExNq("Insert into " + EPivot.tblED_Main + " select * from " + EPivot.tblED_Temp);

                callinfo.AddTimestamp("Done");
            }
            catch (Exception ex)
            {
                // Exceptions stop here and do not reach the caller, who must inspect the returned
                // callinfo to detect a failure.
                callinfo.SetException(ex);
            }
            return callinfo;
        }

        //*****************************************
        // pivot trees are loaded external to this method
        private static List<FilterDef_ADO> BuildSIMFilters(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, List<PivotTree> trees)
        {
            // build array of FilterDef_ADOs - one for each unique layer in the pivot tree
            //   needed as SIM doesn't support multiple layers in single req
            List<FilterDef_ADO> filterDefs = new List<FilterDef_ADO>();

            // One filter list is shared across all trees, so scopes from different trees that name
            // the same layer merge into one filter. Scopes whose ScopeLayerId is 0 or less are
            // skipped.
            foreach (PivotTree tree in trees)
            {
                LoadEntireTreeObject(dbAE, tree);
                foreach (PivotTreeLevel level in tree.Levels)
                {
                    foreach (PivotTreeLevelScope scope in level.Scopes)
                    {
                        if (scope.ScopeLayerId > 0) // a layer is specified
                        {
                            // determine if scope layer_id already has a defined FilterDef_ADO
                            FilterDef_ADO filterDef_ADO = null;
                            // This is a linear search by layer. For example, scopes on layers 5, 7
                            // and 5 produce two filters, and the second layer-5 scope adds its
                            // attributes to the first filter.
                            foreach (FilterDef_ADO fltr in filterDefs)
                            {
                                if (fltr.layer == scope.ScopeLayerId)
                                {
                                    filterDef_ADO = fltr;
                                    break;
                                }
                            }
                            // if a FilterDef_ADO doesn't exists for this layer, create one and add it to the List
                            if (filterDef_ADO == null)
                            {
                                filterDef_ADO = new FilterDef_ADO(dbDAD, proj_id, user_id) { layer = scope.ScopeLayerId };
                                filterDefs.Add(filterDef_ADO);
                            }

                            // now set this FilterDef_ADO according the PivotTreeLevel category choice
                            //   column categories add their attrib ids, hier_depth categories add (attrib id, depths) pairs
                            switch (level.B)
                            {
                                // Each distinct rtB from the scope's external-object relations is
                                // added once to the filter's attribs list.
                                case PivotTreeLevel.Category.Column:
                                    Rel_PivotTreeLevelScope_ExternalObj r = new Rel_PivotTreeLevelScope_ExternalObj() { idP = scope.id };
                                    foreach (Rel rel in ERel.GetMatches_backendOnly(r, dbAE))
                                    { 
                                        if (!filterDef_ADO.attribs.Contains(rel.rtB)) // if not already in array
                                            filterDef_ADO.attribs.Add(rel.rtB);
                                    }
                                    break;
                                // Entries are deduplicated on the pair (attribute id,
                                // HierarchyDepths). Attribute 10 used by two levels with the same
                                // depths gives one entry; with different depths it gives two.
                                case PivotTreeLevel.Category.Hier_Depth:
                                    Rel_PivotTreeLevelScope_ExternalObj r2 = new Rel_PivotTreeLevelScope_ExternalObj() { idP = scope.id };
                                    foreach (Rel rel in ERel.GetMatches_backendOnly(r2, dbAE))
                                    {
                                        bool found = false;
                                        foreach (Tuple2_IntString tup in filterDef_ADO.hier_depth_list)
                                        {
                                            if (tup.Item1 == rel.rtB && tup.Item2 == level.HierarchyDepths)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            filterDef_ADO.hier_depth_list.Add(new Tuple2_IntString(rel.rtB, level.HierarchyDepths));
                                        }
                                    }
                                    // Other categories, such as Requirement or CustomFilter, add
                                    // nothing to the filter. The filter for their layer has still
                                    // been created above, though, so it is run anyway.
                                    break;
                            }
                        }
                    }
                }
            }
            return filterDefs;
        }

        //*******************************************
        private static async Task<List<PivotTree>> GetAllPivotTreesAsync(DbConn dbAE)
        {
            List<PivotTree> pivotTrees = new List<PivotTree>();
            // Every tblObj row with a = 617 is cast to PivotTree below. The trees come back
            // without levels, which LoadEntireTreeObject fills later.
            string sql = "select * from tblObj where a = " + 617.ToString();
            // The query runs on a thread-pool thread so the caller can await it.
            DataTable dt = await Task.Run(() => dbAE.ExDt(sql));
            foreach (DataRow dr in dt.Rows)
            {
                pivotTrees.Add((PivotTree)EObj.GetNewObjFromDataRow(null, dr));
            }
            return pivotTrees;
        }




        //*************************************
        private static void Bulk_AddSIMResultsToAE(DbConn dbAE, Telbevex.Base.TrafficRouterCallInfo callinfo, PivotEs results, bool dropAllPreviousResults, string tblE, string tblED)
        {
            if (dropAllPreviousResults)
            {
                // Both tables are emptied before the copy only when the caller asks for it. The
                // append path passes false.
                dbAE.ExNq("TRUNCATE TABLE " + tblE + "; TRUNCATE TABLE " + tblED + ";");
            }

            // E
            DataTable dtE = new DataTable();
            // No column mappings are set on the bulk copies, so SqlBulkCopy maps columns by
            // position. The column order here must match the destination tables.
            dtE.Columns.Add("Layer_id", typeof(int));
            dtE.Columns.Add("id", typeof(int));
            dtE.Columns.Add("a", typeof(int));
            dtE.Columns.Add("b", typeof(int));
            dtE.Columns.Add("c", typeof(int));
            dtE.Columns.Add("d", typeof(string));

            // ED
            DataTable dtED = new DataTable();
            // In ED the level depth goes into Attrib_id2 and the category into Attrib_a. Attrib_b
            // is left null on every row.
            dtED.Columns.Add("EObj_id", typeof(int));
            dtED.Columns.Add("Attrib_id", typeof(int));
            dtED.Columns.Add("Attrib_id2", typeof(string));
            dtED.Columns.Add("Attrib_a", typeof(int));
            dtED.Columns.Add("Attrib_b", typeof(int));
            dtED.Columns.Add("Attrib_Value", typeof(string));

            // build up a flattened list
            foreach (PivotE pivotE in results)
            {
                try
                {
                    dtE.Rows.Add(pivotE.Layer_id, pivotE.EObj_id, pivotE.a, pivotE.b, pivotE.c, Module1.ReturnSQLString(pivotE.d, true));
                    foreach (PivotED ped in pivotE.data)
                    {
                        try
                        {
                            // Multi-value delimiters are turned into ", " so values read as
                            // comma-separated lists. This changes ped.v inside the results object
                            // as well.
                            if (ped.v != null)
                                ped.v = ped.v.Replace(Telbevex.Base.TelbevexConstants.Delim1, ", ");
                            dtED.Rows.Add(ped.EObj_id, ped.attribute_id, ped.depth, ped.category, null, Module1.ReturnSQLString(ped.v, true));
                        }
                        catch (Exception)
                        {      
                            throw;
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }

            }

            callinfo.AddTimestamp("Bulk inserting E");
            try
            {
                using (var bulkCopy = new SqlBulkCopy(dbAE.Connection))
                {
                    // Rows are committed in batches of 100000, and SqlRowsCopied fires every 10000
                    // rows. For example, copying 25000 rows logs progress at 10000 and at 20000.
                    bulkCopy.BatchSize = 100000;
                    bulkCopy.NotifyAfter = 10000;
                    bulkCopy.DestinationTableName = tblE;
                    bulkCopy.SqlRowsCopied += (sender, e) =>
                    {
                        callinfo.AddTimestamp(e.RowsCopied + " E rows copied so far...");
                    };
                    bulkCopy.WriteToServer(dtE);
                }
            }
            catch (Exception)
            {      
                throw;
            }

            callinfo.AddTimestamp("Bulk inserting ED");
            try
            {
                // ED is copied only after E succeeds. If the ED copy fails, the E rows that were
                // already copied remain in the table.
                using (var bulkCopy = new SqlBulkCopy(dbAE.Connection))
                {
                    bulkCopy.BatchSize = 100000;
                    bulkCopy.NotifyAfter = 10000;
                    bulkCopy.DestinationTableName = tblED;
                    bulkCopy.SqlRowsCopied += (sender, e) =>
                    {
                        callinfo.AddTimestamp(e.RowsCopied + " ED rows copied so far...");
                    };
                    bulkCopy.WriteToServer(dtED);
                }
            }
            catch (Exception)
            {      
                throw;
            }
        }

        //***********************************
        private static void AddSIMResultsToAE_EmptyRecords(DbConn dbAE, string tblE, string tblED)
        {
            // purpose is create placeholder '(none)' values in Pivot tables so that aggregations
            //   include blanks.  i.e. to allow a count of e.x. "Organizations without any Functions"

            // note ED.Attrib_value and tbl_E.d are zeroed out (i.e. populated to '') 
            //   rather than created as 'null' as it simplifies counting queries

            // remove the zero'd out records in tblE which were included in SIM's Data items param at init
            string sql = "delete " + tblE + " where Layer_id = 0";
            dbAE.ExNq(sql);

            // add blank records to E
            sql = "select distinct layer_id, b, c from " + tblE;
            // One '(none)' row with id 0 and a = 0 is added for each distinct (layer_id, b, c).
            // For example, E rows (5,2,1), (5,2,1) and (5,2,3) give two placeholder rows.
            foreach (DataRow dr in dbAE.ExDt(sql).Rows)
            {
                sql = "insert into " + tblE + " (Layer_id, id, a, b, c, d) values(" + dr[0].ToString() +
                    ", 0, 0, " + dr[1].ToString() + ", " + dr[2].ToString() + ", '(none)')";
                // Each placeholder is a separate insert statement, so the number of round trips
                // grows with the number of distinct combinations.
                dbAE.ExNq(sql);
            }

            // add blank records to ED
            sql = "select distinct attrib_id, attrib_a from " + tblED;
            // One '(none)' row with EObj_id 0 and Attrib_b 0 is added for each distinct
            // (attrib_id, attrib_a). Attrib_id2 is not set on these rows.
            foreach (DataRow dr in dbAE.ExDt(sql).Rows)
            {
                sql = "insert into " + tblED + " (EObj_id, Attrib_id, Attrib_a, Attrib_b, Attrib_Value) values(0, " + dr[0].ToString() +
                    ", " + dr[1].ToString() + ", 0, '(none)')";
                dbAE.ExNq(sql);
            }
        }

        //LoadEntireTreeObject **********************************
        public static void LoadEntireTreeObject(DbConn dbAE, PivotTree pt)
        {
            if (pt == null)
                return;
            
            // Levels are replaced rather than appended, so calling this again reloads the tree
            // instead of duplicating its levels.
            pt.Levels = new List<PivotTreeLevel>();

            // Levels are read in Seq order, with id breaking ties.
            string sql = "select * from vwPivotTreeLevels where PivotTree_id = " + pt.id + " order by Seq, id";
            DataTable dt = dbAE.ExDt(sql);
            // A null table leaves the tree with an empty level list.
            if (dt == null)
                return;
            foreach (DataRow dr in dt.Rows)
                pt.Levels.Add(GetNewPivotTreeLevel(dr));

            foreach (PivotTreeLevel level in pt.Levels)
            {
                level.Scopes = new List<PivotTreeLevelScope>();
                // Scopes are loaded with one query per level, ordered by id.
                sql = "select * from vwPivotTreeLevelScopes where PivotTreeLevel_id = " + level.id + " order by id";
                dt = dbAE.ExDt(sql);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        PivotTreeLevelScope scope = (PivotTreeLevelScope)EObj.GetNewObjFromDataRow(null, dr);
                        // Params are rebuilt from relations for each scope, whatever the view row
                        // held.
                        scope.Params = new List<int>();
                        scope.ParamsThatAreDates = new List<int>();

                        switch (level.B)
                        {
                            // Column and Hier_Depth scopes collect the distinct rtB values of the
                            // same scope-to-external-object relation that BuildSIMFilters reads.
                            case PivotTreeLevel.Category.Column:
                            case PivotTreeLevel.Category.Hier_Depth:
                                // externalObj contains at least one external_obj reference
                                Rel_PivotTreeLevelScope_ExternalObj r = new Rel_PivotTreeLevelScope_ExternalObj() { idP = scope.id };
                                foreach (Rel rel in ERel.GetMatches_backendOnly(r, dbAE))
                                { 
                                    if (!scope.Params.Contains(rel.rtB))
                                        scope.Params.Add(rel.rtB);
                                }
                                break;

                            // CustomFilter scopes collect the ids of their world-object children.
                            // Other categories, such as Requirement, keep empty Params lists.
                            case PivotTreeLevel.Category.CustomFilter:
                                var matches = ERel.GetChildMatches(dbAE, new List<int>() { scope.id }, new List<int>() { (int)RelTypes.PivotTreeLevelScope_WorldObj }, null, null, null, null);
                                foreach (var match in matches)
                                {
                                    if (!scope.Params.Contains(match.o1.id))
                                    { 
                                        scope.Params.Add(match.o1.id);
                                        if (match.o1.C == 2) // if value is a date
                                            scope.ParamsThatAreDates.Add(match.o1.id);
                                    }
                                }
                                break;
                        }
                        level.Scopes.Add(scope);
                    }
                }
            }
        }





        //*******************************************
        public static async Task CreateDefaultPivotTreeAsync(DbConn dbAE, int parent_id, string d, List<int> layer_ids, int user_id)
        {
            // The parent is loaded by id, and its runtime type decides both the tree category and
            // which link relation is written.
            Obj parent = EObj.GetNewObj(dbAE, parent_id);

            // create a Pivot Tree according to whether parent is a Team or a Project
            PivotTree pivotTree = new PivotTree() { B = PivotTree.Category.Project, D = d };
            if (parent is Team) // Team PivotTree
                pivotTree.B = PivotTree.Category.Team;
            pivotTree.Levels = new List<PivotTreeLevel>(); // create a level and scope for new PivotTree - will be default row/column selection

            // Item1 is the new object id and Item2 its system attributes, both copied onto the
            // tree.
            var rv = EObj.AddAndReturnIdAndSystemData_backendOnly(pivotTree, dbAE);
            pivotTree.id = rv.Item1;
            pivotTree.SystemAtts = rv.Item2;

            if (parent is Project) // link Project to tree
            {
                Rel_Project_PivotTree r = new Rel_Project_PivotTree() { idP = parent.id, idC = pivotTree.id };
                // The relation is recorded under the connection's user. The user_id argument is
                // used only for the sequence update below.
                ERel.Add_backendOnly(r, dbAE, dbAE.User.id);
            }
            else if (parent is Telbevex.Base.Objects.Team) // link Team to tree
            {
                Rel_Team_PivotTree r = new Rel_Team_PivotTree() { idP = parent.id, idC = pivotTree.id };
                ERel.Add_backendOnly(r, dbAE, dbAE.User.id);
            }

            // add default level
            PivotTreeLevel level = new PivotTreeLevel() { B = PivotTreeLevel.Category.Requirement, D = "Level 1 of " + pivotTree.D};
            var rv_child = EObj.AddAndReturnIdAndSystemData_backendOnly(level, dbAE);
            level.id = rv_child.Item1;
            level.SystemAtts = rv_child.Item2;

            // add this level to an de-activated sequence rel - i.e. levels will only be used when actively in a PivotTree
            EDat.Update_backendOnly(level.SystemAtts[0].DataRec, dbAE, "-3", user_id); // set as de-active

            // The new level is linked to the tree only after it has been marked deactivated. It is
            // not added to pivotTree.Levels, which stays empty.
            Rel_PivotTree_PivotTreeLevel r2 = new Rel_PivotTree_PivotTreeLevel() { idP = pivotTree.id, idC = level.id };
            ERel.Add_backendOnly(r2, dbAE, dbAE.User.id);
        }
    }
}
