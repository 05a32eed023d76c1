/*
 * Fetches pivot-tree data for the desktop pipeline, either through the remote API client or
 * directly through the ADO database helpers, picking the path from pipeline.ConnMethod. Each query
 * method first refreshes the pipeline's token and then dispatches on the connection method. API
 * results arrive as transfer objects and are converted one by one with A2B_DataResults.Go or
 * A2B_Obj.Go. The ADO path returns its helpers' results directly. The query methods take a
 * tempTable string, the same type of value BuildTableAsync returns.
 */
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using Newtonsoft.Json;
using System.Net.Mime;
using Pivot = Telbevex.Ext.ADO.Pivot;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class PivotTreeCalls
    {
        /// <summary>
        /// Hands the pipeline and filter to BuildPivotTableRoute and returns the string its Go call
        /// produces.
        /// </summary>
        public static async Task<string> BuildTableAsync(PipelineDesktopAE pipeline, PivotTreeFilter filter)
        {
            var t = new BuildPivotTableRoute(pipeline, filter);
            var tempTable = await t.Go();
            return tempTable;
        }


        public static async Task<List<spPivot_Activities2_Row>?> GetActivities(PipelineDesktopAE pipeline, string tempTable, int maxResults)
        {
            if (pipeline == null) throw new ArgumentNullException();

            // Runs before the switch, so the refresh happens on the ADO path as well as the API
            // path.
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    // The API call is scoped by the current user id, project id and team id held
                    // on the pipeline, plus the caller's temp table and row limit.
                    var activities = await Task.Run( () => pipeline.api.GetPivotActivities_GETAsync(pipeline.currentUser.id, pipeline.proj_id,
                                                pipeline.teamTelbevex_id, tempTable, maxResults));

                    var results = new List<spPivot_Activities2_Row>();
                    // A null API response gives an empty list, so null from this method comes only
                    // from an unhandled connection method.
                    if (activities != null)
                        foreach (var a1 in activities)
                        {
                            results.Add(A2B_DataResults.Go(a1));
                        }

                    return results;

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => Pivot.spPivot_Stage3_GetActivities.Go(pipeline.db, tempTable, maxResults));

                // An unhandled connection method returns null here and in GetFolders, whereas
                // GetStateCounts and the logging methods throw InvalidOperationException.
                default:
                    return null;
            }
        }
        public static async Task<List<spPivot_Folders2_Row>?> GetFolders(PipelineDesktopAE pipeline, string tempTable, int level, int isFinalLevel, int sortOnPivotTree)
        {
            if (pipeline == null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    // Besides the user, project and team scope, level, isFinalLevel and
                    // sortOnPivotTree are passed through unchanged to select and order the folder
                    // rows.
                    var folders = await Task.Run(() => pipeline.api.GetPivotFolders_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,
                                                                                                tempTable, level, isFinalLevel, sortOnPivotTree));
                    var results = new List<spPivot_Folders2_Row>();
                    if (folders != null)
                        foreach (var a1 in folders)
                        {
                            results.Add(A2B_DataResults.Go(a1));
                        }

                    return results;

                case PipelineBase.ConnMethods.ADO:
                    // Same arguments as the API branch minus the user, project and team ids, which
                    // the database call does not take.
                    return await Task.Run(() => Pivot.spPivot_Stage3_GetFolders.Go(pipeline.db, tempTable, level, isFinalLevel, sortOnPivotTree));

                default:
                    return null;
            }
        }
        public static async Task<List<spPivot_GetStateCounts_Row>?> GetStateCounts(PipelineDesktopAE pipeline, string tempTable, string VisibleActivityStates)
        {
            if (pipeline == null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:

                    var results = new List<spPivot_GetStateCounts_Row>();
                    // Each API row is converted into a spPivot_GetStateCounts_Row in the order
                    // received.
                    var someRows = await Task.Run(() => pipeline.api.GetPivotStateCounts_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, tempTable, VisibleActivityStates));
                    foreach (var someRow in someRows)
                    {
                        var newRow = A2B_DataResults.Go(someRow);
                        results.Add(newRow);
                    }
                    return results;

                case PipelineBase.ConnMethods.ADO:
                    // The stage-three helper is awaited directly instead of through Task.Run.
                    return await Pivot.spPivot_Stage3_GetStateCounts.Go(pipeline.db, tempTable, VisibleActivityStates);

                default:
                    throw new InvalidOperationException();
            }
        }


        #region PivotTree Logging
        public static async Task<PivotTree?> GetEntireLoadedPivotTree(PipelineDesktopAE pipeline, int pt_id)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }

            await pipeline.RefreshTokenIfNeeded();

            // Used only by the ADO branch; the API branch returns its converted object straight
            // away.
            PivotTree? pt = null;
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:

                    return A2B_Obj.Go(await
                            Task.Run(() => pipeline.api.EntireLoadedPivotTree_GETAsync(pipeline.currentUser.id, pipeline.proj_id,
                           pipeline.teamTelbevex_id, pt_id)));

                case PipelineBase.ConnMethods.ADO:
                    // Two steps: GetNewObj loads the object for pt_id, cast to PivotTree, then
                    // LoadEntireTreeObject fills that same instance, so the second call must
                    // finish before pt is returned.
                    pt = (PivotTree) await Task.Run(() => Ext.ADO.Extensions.EObj.GetNewObj(pipeline.db, pt_id));
                    await Task.Run(() => Ext.ADO.Extensions.EPivot.LoadEntireTreeObject(pipeline.db, pt));
                    return pt;

                default:
                    throw new InvalidOperationException();
            }
        }

        public static async Task<List<UserDrivenEvent>> GetUserEventsForPivotTree(PipelineDesktopAE pipeline, int pt_id)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    {
                        // Events are requested for one pivot tree id within the current user,
                        // project and team scope, then each is converted to a UserDrivenEvent.
                        var r = await Task.Run(() => pipeline.api.GetUserEventsForPivotTree_GETAsync(pipeline.currentUser.id, pipeline.proj_id,
                                pipeline.teamTelbevex_id, pt_id));
                        var r2 = new List<UserDrivenEvent>();
                        foreach (var r1 in r)
                        {
                            r2.Add(A2B_Obj.Go(r1));
                        }
                        return r2;
                    }

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => Ext.ADO.Extensions.EUserDrivenEvent.GetUserEventsForPivotTree(pipeline.db, pt_id));

                default:
                    throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
