/*
 * Looks up AEUsers by Telbevex id, using pipeline.CachedAEUsers as a shared cache that is matched
 * on each user's C field. UpdateCachedAEUsers finds which requested ids are not cached and loads
 * only those, appending them to the cache. GetAEUserFromTelbevexId returns a cached user when one
 * matches. Otherwise it asks the service or the database directly, without adding the result to
 * the cache. Calling UpdateCachedAEUsers first lets the later single lookups be answered from
 * memory.
 */
using Telbevex.Base.Attributes;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.TrafficRouter.BaseCore.A2B_Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;



namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// All Calls (AE-AE Only) in Dp that are pertinent to AEUsers
    /// </summary>
    public static class UserCalls
    {

        /// <summary>
        /// Call on Dp for GetAEUsersFromTelbevexIds_GET; adds any AEUsers not yet cached to the pipeline's cache.
        /// </summary>
        /// <param name="telbevex_ids">Telbevex id's we need an AEUser for.</param>
        public static async Task UpdateCachedAEUsers(PipelineDesktopAE pipeline, List<int> telbevex_ids)
        {
            // A null or empty list returns before the pipeline is checked or the token refreshed.
            if(telbevex_ids == null || telbevex_ids.Count == 0)
                return;

            if (pipeline == null) throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();

            List<int> needToLoad_telbevex_ids = new List<int>();
            foreach (int telbevex_id in telbevex_ids)
            {
                // Ids already in the cache are skipped. Duplicates in the input are not removed,
                // so a missing id listed twice is requested twice.
                if (pipeline.CachedAEUsers.Exists(x => x.C == telbevex_id) == false)
                    needToLoad_telbevex_ids.Add(telbevex_id);                
            }

            if(needToLoad_telbevex_ids.Count > 0)
            {
                switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.Service:
                        {

                            // For the service, the missing ids go through SplitList with 100 as
                            // the size. Each group is sent as one comma-joined string in its own
                            // request.
                            foreach (var batch in Telbevex.Base.Helpers.SplitList(needToLoad_telbevex_ids, 100))
                            {
                                var result = await Task.Run(() => { return pipeline.api.GetAEUsersFromTelbevexIds_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, String.Join(",", batch)); });
                                 if (result != null)
                                    {
                                        foreach (var x in result)
                                        {
                                            // Each returned user is converted with A2B_Obj.Go and
                                            // appended to the cache. Nothing is checked for an
                                            // existing entry at this point.
                                            pipeline.CachedAEUsers.Add(A2B_Obj.Go(x));
                                        }
                                    }
                            }
                            break;
                        }
                    case PipelineBase.ConnMethods.Direct:
                        {
                            // The Direct path sends every missing id in a single comma-joined
                            // string, without batching.
                            var users = await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.EUser.GetAEUsersFromTelbevexIds(pipeline.db, String.Join(",", needToLoad_telbevex_ids)); });
                            pipeline.CachedAEUsers.AddRange(users);
                            break;

                        }
                    default:
                        throw new InvalidOperationException();

                }
            }

        }

        /// <summary>
        /// Gets the AEUser for the provided Telbevex_Id.
        /// </summary>
        /// <param name="telbevex_id">ID to lookup.</param>
        /// <returns>The corresponding AEUser to the provided ID.</returns>
        public static async Task<Telbevex.Base.Objects.User> GetAEUserFromTelbevexId(PipelineDesktopAE pipeline, int telbevex_id)
        {
            if (pipeline == null) throw new ArgumentNullException();
            // The token refresh happens before the cache lookup, so it runs even when the user is
            // served from the cache.
            await pipeline.RefreshTokenIfNeeded();

            var cachedUser = pipeline.CachedAEUsers.FirstOrDefault(x => x.C == telbevex_id);

            if (cachedUser != null)
                return cachedUser;

            switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.Service:
                        {
                            try
                            {
                                var result = await Task.Run(() => { return pipeline.api.GetAEUserFromTelbevexId_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, telbevex_id); });
                                // An Id of zero or less is treated as not found and returns null.
                                // That result is not cached, so a later call for the same id asks
                                // again.
                                if (result == null || result.Id <= 0)
                                    return null;
                                return A2B_Obj.Go(result);
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                        }
                    case PipelineBase.ConnMethods.Direct:
                        {
                            var result = Telbevex.Ext.ADO.Extensions.EUser.GetAEUserFromTelbevexId(pipeline.db, telbevex_id);
                            // The Direct path applies the same rule to the lowercase id field and
                            // does not add the user to the cache either.
                            if (result == null || result.id <= 0)
                                return null;
                            return result;
                    }
                default:
                    // An unknown ConnMethod returns null, the same as a user that was not found.
                    return null;

            }
        }



    }





}
