/*
 * Loads user-related data for the desktop pipeline from either the remote api client or the ADO
 * database layer, selected by pipeline.ConnMethod. Each method rejects a null pipeline and
 * refreshes the token before anything else. V2 responses are converted from API shapes into domain
 * types, while ADO results are returned directly. GetLoadedUsers also treats
 * pipeline.LoadedTelbevexUsers as a user cache on the pipeline and fetches only the ids not yet in
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO;
using Telbevex.MSALInterop;

using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.CoreCalls;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class UserCalls
    {
        public static async Task<List<UserQualificationType>> GetQualificationTypes(PipelineDesktopTelbevex pipeline)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.V2:
                    var l = await Task.Run(() => { return pipeline.api.UserCallsGetQualificationTypes_GETAsync(pipeline.currentUser.id); });
                    if (l != null)
                    { 
                        var outl = new List<UserQualificationType>();
                        foreach (var item in l)
                        {
                            // Only items that A2B_Obj.Go maps to a UserQualificationType are kept;
                            // any other mapped item is dropped without an error.
                            if (A2B_Obj.Go(item) is UserQualificationType o)
                            {
                                outl.Add(o);
                            }
                        }
                        return outl;
                    }
                    else
                    {
                        // A null V2 response becomes an empty list, so callers never get null from
                        // this path.
                        return new List<UserQualificationType>();
                    }
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    return await Task.Run(() => { return Telbevex.Ext.ADO._ApiSecured.QualificationTypes.GetAll(pipeline.db); });
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the cached users matching ids, together with the ids that were missing from the
        /// cache when the call began. New users are added to pipeline.LoadedTelbevexUsers, and the
        /// cache is never cleared here.
        /// </summary>
        public static async Task<Tuple<List<User>, List<int>>> GetLoadedUsers(PipelineDesktopTelbevex pipeline, List<int> ids)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            // Null or empty ids return null rather than a tuple, and this check happens after the
            // token refresh has already run.
            if (ids == null || ids.Count == 0)
            {
                return null;
            }


            List<int> needToLoad_ids = new List<int>();
            foreach (var id in ids)
            {
                // Each requested id is checked against the cache with a linear scan; a duplicate
                // uncached id is added once per occurrence, so [5, 5] gives needToLoad_ids [5, 5].
                if (!pipeline.LoadedTelbevexUsers.Exists((x => (x.id == id))))
                {
                    needToLoad_ids.Add(id);
                }
            }

            if (needToLoad_ids.Count > 0)
            {
                switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.V2:
                        // Missing ids are requested in chunks from SplitList with a chunk size of
                        // 100, one API call per chunk, and each chunk is sent as a comma-joined
                        // string.
                        IEnumerable<List<int>> chunks = Telbevex.Base.Helpers.SplitList(needToLoad_ids, 100);
                        foreach (var batch in chunks)
                        {
                            var l = await Task.Run(() => { return pipeline.api.UserCallsLoadedUsers_GETAsync(pipeline.currentUser.id, String.Join(",", batch)); });
                            if (l != null)
                            {
                                foreach (var item in l)
                                {
                                    pipeline.LoadedTelbevexUsers.Add(A2B_Obj.Go(item));
                                }
                            }
                        }
                        break;
                    case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                        {
                            var additional = await Task.Run(() => { return Telbevex.Ext.ADO._ApiSecured.UsersAndTeams.GetLoadedUsers(pipeline.db, needToLoad_ids); });
                            // The ADO results are appended to the shared cache with AddRange,
                            // which throws ArgumentNullException if additional is null.
                            pipeline.LoadedTelbevexUsers.AddRange(additional);
                        }
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            // The first item is filtered from the whole cache, so users cached by earlier calls
            // are included and the order follows the cache rather than ids. The second item lists
            // the ids that were missing when the call began, even ones the backend returned
            // nothing for.
            return new Tuple<List<User>, List<int>>(pipeline.LoadedTelbevexUsers.Where((User u) => ids.Contains(u.id)).ToList(), needToLoad_ids);
        }

        public static async Task<List<Tuple2_IntString>> GetUserAndTeamNames(PipelineDesktopTelbevex pipeline, List<int> ids)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            if (ids == null || ids.Count == 0)
            {
                return null;
            }


            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.V2:
                    // ids are sent as one comma-joined string, so [1, 2] becomes "1,2".
                    var result = await Task.Run(() => { return pipeline.api.UserCallsUserAndTeamNames_GETAsync(pipeline.currentUser.id, String.Join(",", ids)); });
                    List<Tuple2_IntString> rl = new List<Tuple2_IntString>();
                    if (!Object.ReferenceEquals(result, null))
                    {
                        foreach (var item in result)
                        {
                            // Item1.Value unwraps a nullable id, so a null id in the response
                            // throws InvalidOperationException.
                            rl.Add(new Tuple2_IntString(item.Item1.Value, item.Item2));
                        }
                    }
                    return rl;
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    return await Task.Run(() => { return Telbevex.Ext.ADO.Master.TelbevexMasterCalls.GetUserAndTeamNames(pipeline.db, ids); });
            }

            // Reached only when ConnMethod is neither V2 nor Direct_Use_Of_ADO.
            throw new InvalidOperationException();
        }
    }
}
