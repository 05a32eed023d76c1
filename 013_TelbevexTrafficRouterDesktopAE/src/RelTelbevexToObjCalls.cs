/*
 * Loads relation data for the desktop pipeline from the API service or the database, chosen by
 * pipeline.ConnMethod. The category lookup follows the usual pattern: a null check, a token
 * refresh, then one call per backend. The extended-object lookup instead runs PreCallChecks and
 * sends its keys to the API in batches. It reports any exception to a TrafficRouterCallInfo
 * instead of throwing, so callers see a failure only as a null or partial result.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Telbevex.TrafficRouter.Base.APICalls;
using Telbevex.Base.Rel;
using static Telbevex.Base.CompositeObjects.BurnedData;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public class RelTelbevexToObjCalls
    {
        public async static Task<List<string>> GetDistinctUserCategoryValues(PipelineDesktopAE pipeline, RelTypes rtA, int idP)
        {
            if (pipeline == null)
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    try
                    {
                        // rtA is sent as its integer value. The reply is cast to List<string>,
                        // which throws InvalidCastException for any other runtime type, while a
                        // null reply stays null.
                        return (List<string>)await Task.Run(async () => { return await pipeline.api.RelTelbevexToObjGetCategoryValues_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, (int)rtA, idP); });
                    }
                    catch(Exception ep)
                    {
                        throw ep;
                    }

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetDistinctCategoryValues(rtA, idP); });
            }
            return null;
        }

        public async static Task<List<RelParentUserExtended>> GetExtendedObjectsForTelbevexRelations(PipelineDesktopAE pipeline, List<Tuple3_IntIntInt> extendeds_to_load)
        {
            // Created before the try so that the finally block can stop it on every path,
            // including a failure in PreCallChecks.
            var callInfo = new TrafficRouterCallInfo(System.Reflection.MethodBase.GetCurrentMethod().Name);
            List<RelParentUserExtended> results = null;

            try
            {
                await pipeline.PreCallChecks();

                switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.API:
                        results = new List<RelParentUserExtended>();
                        try
                        {
                            // The tuples go out in chunks made by SplitList with size 20, one
                            // request per chunk. Each chunk is serialized to a JSON string and
                            // passed as an argument.
                            var batches = Helpers.SplitList(extendeds_to_load, 20);
                            foreach (var batch in batches)
                            {
                                var serializedList = Newtonsoft.Json.JsonConvert.SerializeObject(batch);
                                var rsp = await Task.Run(async () => { return await pipeline.api.GetExtendedObjectsForTelbevexRelations_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, serializedList); });

                                // A null reply for a chunk is skipped. Converted items are
                                // appended in chunk order, so results follow the order of the
                                // requests.
                                if (rsp != null)
                                {
                                    foreach (var item in rsp)
                                    {
                                        results.Add(A2B_Obj.Go(item));
                                    }
                                }
                            }

                        }
                        catch (Exception ep) { throw ep; }
                        break;

                    case PipelineBase.ConnMethods.ADO:
                        // The whole list goes to the database in one call, with no batching.
                        results = await Task.Run(() => { return pipeline.db.GetExtendedObjectsForTelbevexRelations(extendeds_to_load); });
                        break;

                    default:
                        // Thrown inside the outer try, so it is only recorded on callInfo and the
                        // method returns null.
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ep) { callInfo.SetException(ep); }
            finally { callInfo.Stop(); }

            // If a later API chunk fails, items from earlier chunks are still returned. A failure
            // before results is assigned returns null, whether it comes from PreCallChecks, the
            // ADO call or an unknown ConnMethod.
            return results;
        }
    }
}
