/*
 * Defines five routes, each with a database path and an API path that return the same type. They
 * build a pivot temp table, delete marked activities, prepare and delete a project or team object,
 * run an activity ruleset, and add a general data column to a temp query table. API paths send the
 * pipeline's user, project and team ids and merge any returned call info into callinfo.
 * BuildPivotTable and RunRuleset then take their result from callinfo rather than from the reply.
 * Both pivot paths register the new table in the pipeline's active temp tables.
 */
using System;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Ext.ADO.DataInterfaces;
using Telbevex.Ext.ADO.Deletions;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// Phase 6 — Pivot routes: BuildPivotTable, DeleteMarkedActivities, PrepareForDelete, RunRuleset.
    /// </summary>

    // ==============================================================
    // D.01 — BuildPivotTable
    // ==============================================================

    public class BuildPivotTableRoute
        : BaseDesktopAERoute<string>
    {
        /// <summary>
        /// The filter drives the build, and its parentWhere is also recorded alongside the
        /// registered table.
        /// </summary>
        private readonly Telbevex.Base.Objects.PivotTree.PivotTreeFilter _filter;

        public BuildPivotTableRoute(
            PipelineDesktopAE pipeline,
            Telbevex.Base.Objects.PivotTree.PivotTreeFilter filter)
            : base(pipeline)
        {
            _filter = filter;
        }

        public async override Task<string> GetFromAdoAsync()
        {
            // The synchronous build is moved onto the thread pool, and the string it returns
            // identifies the created table.
            var result = await Task.Run(() =>
                Telbevex.Ext.ADO.Pivot.PivotBuilder.BuildTable(
                    pipeline.db,
                    pipeline.currentUser.id,
                    _filter,
                    pipeline.proj_id,
                    callinfo));

            // The table is registered with the label "BuildPivotTable" and the filter's
            // parentWhere, as on the API path, so either path leaves it tracked.
            pipeline.active_temp_tables.Add(result, "BuildPivotTable", _filter.parentWhere);
            return result;
        }

        public async override Task<string> GetFromApiAsync()
        {
            // The filter is copied field by field into the API model. Category is cast through its
            // underlying value, so both enums must keep the same numbering.
            var filterObj = new Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_PivotTree_PivotTreeFilter
            {
                Category                 = (Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_PivotTree_PivotTreeFilter_Categories)_filter.Category,
                IncludeAttValue          = _filter.includeAttValue,
                IncludeRulesetInfo       = _filter.includeRulesetInfo,
                LimitToTeamAE_id         = _filter.limitToTeamAE_id,
                LimitToTeamTelbevex_id        = _filter.limitToTeamTelbevex_id,
                LimitToUser_id           = _filter.limitToUser_id,
                Group_results_on_attribute = _filter.group_results_on_attribute,
                ParentWhere              = _filter.parentWhere,
                VisibleActivityStates    = _filter.VisibleActivityStates,
                Param1                   = _filter.param1,
                Param2                   = _filter.param2,
                Param3                   = _filter.param3,
                Proj_or_Team_AE_id       = _filter.Proj_or_Team_AE_id,
            };

            var api_result = await pipeline.api.BuildPivotTableV2_POSTAsync(
                pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, filterObj);

            if (api_result != null)
                callinfo.AppendAndUpdate(
                    A2B_TrafficRouterCallInfo.Go(api_result));

            // The table reference comes from callinfo.result_str after the merge. When it is null
            // or empty, null is returned and nothing is registered.
            if (string.IsNullOrEmpty(callinfo.result_str)) return null;

            pipeline.active_temp_tables.Add(callinfo.result_str, "BuildPivotTable", _filter.parentWhere);
            return callinfo.result_str;
        }
    }

    // ==============================================================
    // Q.02 — DeleteMarkedActivities
    // ==============================================================

    public class DeleteMarkedActivitiesRoute
        : BaseDesktopAERoute<int>
    {
        /// <summary>
        /// Passed to the delete call as given, separate from the pipeline's own current user id.
        /// </summary>
        private int  _user_id;
        /// <summary>
        /// Passed through unchanged to both paths.
        /// </summary>
        private bool _infoOnly;

        public DeleteMarkedActivitiesRoute(
            PipelineDesktopAE pipeline,
            int user_id, bool infoOnly)
            : base(pipeline)
        {
            _user_id  = user_id;
            _infoOnly = infoOnly;
        }

        public async override Task<int> GetFromAdoAsync()
        {
            // The database call returns a pair, and only its first item, the status, is kept.
            var (status, _) = await Telbevex.Ext.ADO.AECalls.ProjCalls
                .DeleteMarkedActivities(pipeline.db, _user_id, _infoOnly);
            return status;
        }

        public async override Task<int> GetFromApiAsync()
        {
            var result = await pipeline.api.DeleteMarkedActivities_DELETEAsync(
                pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _user_id, _infoOnly);

            // A null API reply yields 0 rather than an exception.
            if (result == null) return 0;

            callinfo.AppendAndUpdate(
                A2B_TrafficRouterCallInfo.Go(result.Item1));
            // Item1 is merged into callinfo and Item2's value becomes the status.
            return result.Item2.Value;
        }
    }

    // ==============================================================
    // Q.05 — PrepareForDelete
    // ==============================================================

    public class PrepareForDeleteRoute
        : BaseDesktopAERoute<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString>
    {
        private int _o_id;
        private int _role;

        public PrepareForDeleteRoute(
            PipelineDesktopAE pipeline,
            int o_id, int role)
            : base(pipeline)
        {
            _o_id = o_id;
            _role = role;
        }

        public async override Task<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString> GetFromAdoAsync()
        {
            // The role picks the helper: 5 selects project deletion, 6 selects team deletion, and
            // any other value throws before the database is touched. For example, role 6 uses
            // DeleteHelperTeam.
            DeleteHelperBase helper = null;
            if (_role == 5) helper = new DeleteHelperProject();
            else if (_role == 6) helper = new DeleteHelperTeam();
            else throw new Exception("Invalid role.");

            var o = pipeline.db.GetNewObj(_o_id);
            // Prepare must run before Delete on the same helper and database.
            helper.PrepareForDelete(o, pipeline.db);
            helper.Delete(pipeline.db);
            // Once both steps complete without an exception, the database path always reports
            // (true, "").
            return new Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString(true, "");
        }

        public async override Task<Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString> GetFromApiAsync()
        {
            var result = await pipeline.api.PrepareForDelete2_PUTAsync(
                pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _o_id, _role);

            if (result == null) return null;

            callinfo.AppendAndUpdate(
                A2B_TrafficRouterCallInfo.Go(result.Item1));

            // The API's nested pair is unpacked into the same tuple type the database path
            // returns.
            return new Telbevex.Base.CompositeObjects.Tuples.Tuple2_BoolString(
                result.Item2.Item1.Value, result.Item2.Item2);
        }
    }

    // ==============================================================
    // Q.06 — RunRuleset
    // ==============================================================

    public class RunRulesetRoute
        : BaseDesktopAERoute<bool>
    {
        private int             _ruleset_id;
        private GenericParams   _dadParams;

        public RunRulesetRoute(
            PipelineDesktopAE pipeline,
            int ruleset_id, GenericParams dadParams)
            : base(pipeline)
        {
            _ruleset_id = ruleset_id;
            _dadParams  = dadParams;
        }

        public async override Task<bool> GetFromAdoAsync()
        {
            callinfo.AddTimestamp($"Loading ActivityRuleset {_ruleset_id} (ADO)...");
            // The cast runs before the null check, so an object of another type throws
            // InvalidCastException there. Only a missing object reaches the message below.
            var rs = (ActivityRuleset)pipeline.db.GetNewObj(_ruleset_id);
            if (rs == null)
            {
                callinfo.AddTimestamp($"ActivityRuleset {_ruleset_id} not found.");
                throw new InvalidOperationException($"ActivityRuleset {_ruleset_id} not found.");
            }

            callinfo.AddTimestamp($"Running ActivityRuleset {rs.id} '{rs.D}' (category={rs.B})...");
            // _dadParams reaches only this database call, since the API path sends just the
            // ruleset id.
            await Telbevex.Ext.ADO.Api.MaintenanceCalls.RunRuleset_backendOnly(
                pipeline.db, pipeline.currentUser.id, _dadParams, pipeline.proj_id, rs);
            callinfo.AddTimestamp($"ActivityRuleset {rs.id} '{rs.D}' executed successfully.");

            return true;
        }

        public async override Task<bool> GetFromApiAsync()
        {
            var api_result = await pipeline.api.RunRuleset_PUTAsync(
                pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _ruleset_id);

            if (api_result != null)
                callinfo.AppendAndUpdate(
                    A2B_TrafficRouterCallInfo.Go(api_result));

            // Success on the API path means the merged callinfo recorded no exception; nothing
            // from the reply itself is returned.
            return !callinfo.exceptionEncountered;
        }
    }

    // ==============================================================
    // E.01 — AddGeneralDataColumn
    // ==============================================================

    /// <summary>
    /// Adds a GeneralData field column to a temp query table.
    /// ADO: QueryAE_Base.AddGeneralDataColumn.
    /// API: AddGeneralDataColumn_POST — same operation server-side.
    /// </summary>
    public class AddGeneralDataColumnRoute : BaseDesktopAERoute<int>
    {
        private readonly string _tempTableRef;
        /// <summary>
        /// Used only on the database path; the API path sends the pipeline's proj_id instead.
        /// </summary>
        private readonly int    _proj_id;
        private readonly int    _teamAE_id;
        private readonly int    _gd_id;

        public AddGeneralDataColumnRoute(
            PipelineDesktopAE pipeline,
            string tempTableRef,
            int proj_id, int teamAE_id, int gd_id)
            : base(pipeline)
        {
            _tempTableRef = tempTableRef;
            _proj_id      = proj_id;
            _teamAE_id    = teamAE_id;
            _gd_id        = gd_id;
        }

        public async override Task<int> GetFromAdoAsync()
        {
            // Opens a query wrapper over the temp table for the current user, then runs the column
            // add on the thread pool.
            var q = new Telbevex.Ext.ADO.DataInterfaces.Query_ADO(pipeline.db, _tempTableRef, pipeline.currentUser.id);
            await Task.Run(() => q.AddGeneralDataColumn(_gd_id, _proj_id, _teamAE_id));
            // Both paths return a fixed 1 once the call finishes without throwing.
            return 1;
        }

        public async override Task<int> GetFromApiAsync()
        {
            // The reply is not read, and callinfo is not updated on this path.
            await pipeline.api.AddGeneralDataColumn_POSTAsync(
                pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,
                _gd_id, _teamAE_id, _tempTableRef);
            return 1;
        }
    }
}
