/*
 * Routes activity reads and writes through a PipelineDesktopAE to either direct database calls or
 * web API calls, chosen by pipeline.ConnMethod. Each method refreshes the pipeline's token before
 * choosing a path. On the direct path it calls a static method that takes pipeline.db. On the API
 * path it calls pipeline.api with the current user, project and team ids, then converts the
 * returned objects into the base types through the A2B_* Go converters. Both paths run their work
 * through Task.Run, so the caller awaits a thread-pool task either way.
 */
using System;
using System.Collections.Generic;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base;
using System.Linq;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseADO;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.Base.DataResults;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// Holds no fields; every call reads connection, user, project and team from the pipeline
    /// passed in, so the same method serves any pipeline.
    /// </summary>
    public static class ActivityCalls
    {
        /// <summary>
        /// Loads activity instance ai_id with fromSimOnly set to false on both paths. teamAE_id
        /// reaches only the direct call; the API call is scoped by pipeline.teamTelbevex_id and
        /// receives role as its integer value.
        /// </summary>
        public static async System.Threading.Tasks.Task<ActivityFullyLoaded> GetFullyLoaded_NoSimWrapper(PipelineDesktopAE pipeline, int teamAE_id, TelbevexConstants.TelbevexRoles role, int ai_id)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            // Awaited before the branch, so the refresh runs on the direct database path as well
            // as the API path.
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        // Task.Run moves the database load onto the thread pool; the two null
                        // arguments are passed to GetAFL_backendOnly as they stand.
                        return await Task.Run(() => EActivityFullyLoaded.GetAFL_backendOnly(pipeline.db, null, pipeline.proj_id, teamAE_id, role, ai_id, fromSimOnly: false, null));

                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        var retv0 =  await Task.Run(() => pipeline.api.GetActivityFullyLoaded_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, (int)role, ai_id, fromSimOnly: false));
                        // The API returns its own transfer type; A2B_Composite.Go converts it so
                        // both paths return ActivityFullyLoaded.
                        return Telbevex.TrafficRouter.Base.A2B_Core.A2B_Composite.Go(retv0);
                    }
                default:
                    // Reached only for a ConnMethod other than Directly2DB or WebAPI.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The direct path sends the whole id list in one call, while the API path sends it in
        /// groups and merges the results.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<BlobFile>> GetBlobsForActivities(PipelineDesktopAE pipeline, List<int> ids)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            {
                await pipeline.RefreshTokenIfNeeded();
            }
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        return await Task.Run(() => EBlob.GetBlobsForActivities(pipeline.db, ids));

                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        // Groups the ids with SplitList(ids, 50), so each request carries one
                        // group instead of the whole list.
                        IEnumerable<List<int>> idss = Telbevex.Base.Helpers.SplitList(ids, 50);
                        List<BlobFile> retv0 = new List<BlobFile>();
                        foreach (var idList in idss)
                        {
                            // Each group is sent as a comma-joined string, e.g. [4, 9, 12] becomes
                            // "4,9,12". Groups are awaited one after another, and results are
                            // appended in group order.
                            foreach (var a in await Task.Run(() => pipeline.api.GetBlobsForActivities_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, string.Join(",", idList))))
                            {
                                // Each API item becomes a BlobFile through A2B_Obj.Go.
                                retv0.Add(Telbevex.TrafficRouter.Base.A2B_Core.A2B_Obj.Go(a));
                            }
                        }
                        return retv0;
                    }
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The result is a nullable long from either path; the API value is returned without
        /// conversion.
        /// </summary>
        public static async System.Threading.Tasks.Task<long?> GetLastModifiedTicks(PipelineDesktopAE pipeline, int ai_id)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            {
                await pipeline.RefreshTokenIfNeeded();
            }
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        // ai_id comes before the database handle in this call.
                        return  await Task.Run(() => EActivityInstance.GetLastModifiedTicks(ai_id, pipeline.db));

                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        var retv0 = await Task.Run(() => pipeline.api.GetLastModifiedTicks_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ai_id));
                        return retv0;
                    }
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Neither case falls through, so the InvalidOperationException after the switch is reached
        /// only for an unhandled ConnMethod.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<spGetWhoLastModifiedData_Row>> GetInstanceAttsWithLastModifiedInfo(PipelineDesktopAE pipeline, int ai_id)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        // GetWhoLastModifiedMyDataAsync returns a task; Task.Run unwraps it, so
                        // the awaited value is the row list itself.
                        return await Task.Run(() => EActivityInstance.GetWhoLastModifiedMyDataAsync(pipeline.db, ai_id));
                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        try
                        {
                            var retv0 = await Task.Run(() => pipeline.api.GetInstanceAttsWithLastModifiedInfo_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ai_id));
                            List<spGetWhoLastModifiedData_Row> retv1 = new List<spGetWhoLastModifiedData_Row>();
                            foreach (var a in retv0)
                            {
                                // Each API row is mapped by A2B_DataResults.Go and added in the
                                // order the API returned it.
                                spGetWhoLastModifiedData_Row b = Telbevex.TrafficRouter.Base.A2B_Core.A2B_DataResults.Go(a);
                                retv1.Add(b);
                            }
                            return retv1;
                        }
                        catch (Exception ex) { throw ex; }
                    }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the int from EActivityInstance.GetMySimObject or its API counterpart; the API
        /// value is returned unchanged.
        /// </summary>
        public static async System.Threading.Tasks.Task<int> GetMySimObject(PipelineDesktopAE pipeline, int ai_id)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        return await Task.Run(() => EActivityInstance.GetMySimObject(ai_id, pipeline.db));
                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        try
                        {
                            var retv0 = await Task.Run(() => pipeline.api.GetMySimObject_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ai_id));
                            return retv0;

                        }
                        catch (Exception ex) { throw ex; }
                    }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Writes external object xo_id for activity ai_id. dadParams and user_id reach only the
        /// direct call, which also appends 0 and null; the API call sends pipeline.currentUser.id
        /// in the user position.
        /// </summary>
        public static async System.Threading.Tasks.Task UpdateExternalObject(PipelineDesktopAE pipeline, GenericParams dadParams, int user_id, string ruleset_verb, int ai_id, int ai_C, string ai_D, int xo_id, string xo_D, string xo_custom, int teamAE_id, bool isNewActivity)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        await Task.Run(
                            () => EActivityInstance.UpdateExternalObject(pipeline.db, dadParams, user_id, ruleset_verb, ai_id, ai_C, ai_D, xo_id, xo_D, xo_custom, teamAE_id, isNewActivity, 0, null));
                        return;
                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        try
                        {
                            // A null xo_custom becomes an empty string before the PUT, so the API
                            // receives "" where the direct path would pass null.
                            if (xo_custom == null)
                                xo_custom = "";
                            await Task.Run(
                                () => pipeline.api.UpdateExternalObject_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, pipeline.currentUser.id, ruleset_verb, ai_id, ai_C, ai_D, xo_id, xo_D, xo_custom, teamAE_id, isNewActivity));
                        }
                        catch (Exception ex) { throw ex; }
                        return;
                    }
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// loadInvolvedActivities is forwarded on both paths, but teamAE_id only on the direct one.
        /// API events are mapped one by one through A2B_Obj.Go.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<UserDrivenEvent>> GetUserEventsForActivity(PipelineDesktopAE pipeline, int ai_id, int teamAE_id, bool loadInvolvedActivities)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        return await Task.Run(() => EUserDrivenEvent.GetUserEventsForActivity2(pipeline.db, ai_id, teamAE_id, loadInvolvedActivities));
                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        try
                        {
                            var retv0 = await Task.Run(() => pipeline.api.GetUserEventsForActivity_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ai_id, loadInvolvedActivities));
                            List<UserDrivenEvent> retv1 = new List<UserDrivenEvent>();
                            foreach (var a in retv0)
                            {
                                retv1.Add(Telbevex.TrafficRouter.Base.A2B_Core.A2B_Obj.Go(a));
                            }
                            return retv1;
                        }
                        catch (Exception ex) { throw ex; }
                    }
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Year, month and day arrive as separate ints and are forwarded to both paths without
        /// being checked here.
        /// </summary>
        public static async System.Threading.Tasks.Task SetDueDate(PipelineDesktopAE pipeline, List<int> ids, int Proj_or_TeamAE_id, int yy, int mm, int dd)
        {
            // Runs before the pipeline null check: a null or empty list returns at once, even with
            // a null pipeline, and no token refresh takes place.
            if (ids == null || ids.Count == 0)
                return;
            if (pipeline == null)
                throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.Directly2DB:
                    {
                        await Task.Run(() => EActivityAssignments.SetDueDate(ids, pipeline.db, pipeline.proj_id, Proj_or_TeamAE_id, yy, mm, dd));
                        return;
                    }
                case PipelineDesktopAE.ConnMethods.WebAPI:
                    {
                        // Ids go to the API in groups from SplitList(ids, 100), one PUT per group,
                        // each awaited before the next.
                        IEnumerable<List<int>> idss = Telbevex.Base.Helpers.SplitList(ids, 100);
                        foreach (var idList in idss)
                        {
                            // Null or empty groups are skipped, so no request is sent with an
                            // empty id string.
                            if (idList != null && idList.Count > 0)
                            {
                                string idsOp = string.Join(",", idList);
                                await Task.Run(
                                    () => pipeline.api.SetDueDate_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idsOp, Proj_or_TeamAE_id, yy, mm, dd));
                            }
                        }
                        return;
                    }
            }
        }

       
    }
}
