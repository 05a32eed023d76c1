/*
 * Sends each relation read or write either to in-process ERel calls or to the generated REST
 * client, and returns Base types either way. Every positional method first prepares the pipeline
 * and then switches on ConnMethod. Create uses PreCallChecks and the rest use
 * RefreshTokenIfNeeded. In the sharedAPI branch, list arguments are flattened into comma-joined
 * strings. The class holds no state: all connection and identity data comes from the pipeline
 * passed in. Create records failures on a TrafficRouterCallInfo and returns null, while the other
 * methods let exceptions reach the caller, and an unknown ConnMethod throws, returns null or 0, or
 * does nothing depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Rest;
using Telbevex.Base;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.Extensions;
using System.Reflection;

namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// Static wrappers for relation operations. Each method chooses between ERel on pipeline.db and
    /// the generated client on pipeline.api using pipeline.ConnMethod. API results are converted to
    /// Base types through the A2B_Core Go methods. Every API call carries currentUser.id, proj_id
    /// and teamTelbevex_id.
    /// </summary>
    public class RelCalls
    {
        /// <summary>
        /// Unpacks a Base Rel into the positional overload, so it shares that overload's failure
        /// handling: errors come back as a null result rather than an exception. rel itself must be
        /// non-null, because its fields are read before the delegated call starts.
        /// </summary>
        public static async Task<Telbevex.Base.Rel.Rel> Create(PipelineDesktopAE pipeline, Telbevex.Base.Rel.Rel rel)
        {
            return await Create(pipeline, rel.idP, rel.idC, rel.rtA, rel.rtB, rel.rtC, rel.Seq);
        }

        public static async Task<Telbevex.Base.Rel.Rel> Create(PipelineDesktopAE pipeline, int idP, int idC, Telbevex.Base.Rel.RelTypes rtA, int rtB, int rtC, int Seq)
        {
            // Created before the try so that both the catch and the finally block can always reach
            // it.
            TrafficRouterCallInfo callInfo = new TrafficRouterCallInfo(MethodBase.GetCurrentMethod().Name);
            Telbevex.Base.Rel.Rel result = null;
            try
            {
                // A null pipeline fails here, inside the try, so it also ends as a null result
                // rather than an exception.
                await pipeline.PreCallChecks();

                switch (pipeline.ConnMethod)
                {
                    case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                        // Task.Run moves the synchronous ERel call onto a thread-pool thread, so
                        // the caller's thread is not held while the database work runs.
                        result = await Task.Run(() => { return ERel.Create(pipeline.db, pipeline.currentUser.id, idP, idC, rtA, rtB, rtC, Seq); });
                        break;
                    case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                        // rtA is sent as its integer value. The Task.Run overload that takes a
                        // Task-returning lambda unwraps the inner task, so await yields the
                        // response object itself.
                        Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel core_result = await Task.Run(() => { return pipeline.api.RelCreate_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idP, idC, (int)rtA, rtB, rtC, Seq); });
                        // Maps the API model back to the Base Rel, so both branches hand the
                        // caller the same type.
                        result = TrafficRouter.Base.A2B_Core.A2B_Rel.Go(core_result);
                        break;
                    default:
                        // Thrown inside the try, so an unknown ConnMethod is caught below and the
                        // caller receives null instead of this exception.
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded and not rethrown; result stays null, so callers must
                // treat null as a failed create.
                callInfo.SetException(ex);
            }
            finally
            {
                // Runs on success and failure alike, after SetException when an exception
                // occurred.
                callInfo.Stop();
            }
            return result;
        }

        public static async Task<Telbevex.Base.Rel.Rel> Create_Or_Update(PipelineDesktopAE pipeline, Telbevex.Base.Rel.Rel rel)
        {
            // rtA travels as an int from here on and is cast back to RelTypes only in the db
            // branch.
            return await Create_Or_Update(pipeline, rel.idP, rel.idC, (int)rel.rtA, rel.rtB, rel.rtC, rel.Seq);
        }        

        /// <summary>
        /// Unlike Create, this overload has no callInfo and no catch, so errors from the token
        /// refresh, ERel or the API all reach the caller.
        /// </summary>
        public static async Task<Telbevex.Base.Rel.Rel> Create_Or_Update(PipelineDesktopAE pipeline, int idP, int idC, int rtA, int new_rtB, int new_rtC, int new_Seq)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    // The cast accepts any int, including one with no named RelTypes member; for
                    // example, 3 simply becomes (RelTypes)3.
                    Telbevex.Base.Rel.RelTypes rta = (Telbevex.Base.Rel.RelTypes)rtA;
                    return await Task.Run(() => { return ERel.Create_Or_Update(pipeline.db, pipeline.currentUser.id, idP, idC, rta, new_rtB, new_rtC, new_Seq); });                                      
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel result = await Task.Run(() => { return pipeline.api.RelCreateOrUpdate_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idP, idC, (int)rtA, new_rtB, new_rtC, new_Seq); });
                    return TrafficRouter.Base.A2B_Core.A2B_Rel.Go(result);
            }
            // Reached only when ConnMethod matches neither case, because both cases return.
            throw new InvalidOperationException();
        }

        public static async Task<List<Telbevex.Base.Rel.Rel>> GetChildMatches(PipelineDesktopAE pipeline, int rtA, List<int> idPs)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            // The empty check runs after the token refresh. A null or empty idPs still triggers
            // the refresh, then returns null rather than an empty list, and neither backend is
            // called.
            if (idPs == null || idPs.Count == 0) { return null; }

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    Telbevex.Base.Rel.RelTypes rta = (Telbevex.Base.Rel.RelTypes)rtA;
                    return await Task.Run(() => { return ERel.GetChildMatches(pipeline.db, rta, idPs); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    string _idPs = "";
                    // The ids are flattened for the query string; for example, [3, 7, 9] is sent
                    // as "3,7,9".
                    if (idPs != null) { _idPs = string.Join(",", idPs); }
                    try
                    {
                        // The catch below rethrows whatever the API call or the A2B conversion
                        // raised, so the caller sees that same exception object.
                        IList<TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel> result = await Task.Run(() => { return pipeline.api.RelGetChildMatchesByIdps_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rtA, _idPs); });
                        return TrafficRouter.Base.A2B_Core.A2B_Rel.Go(result);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Returns Tier1 composites for a single parent. The db branch gets the three lists as
        /// given, nulls included. The API branch turns each list into a comma-joined string, and a
        /// null list becomes "" just as an empty list would.
        /// </summary>
        public static async Task<List<Telbevex.Base.CompositeObjects.Tier1>> GetChildMatches(PipelineDesktopAE pipeline, int idP, List<int> rtA, List<int> childA, List<int> childB)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetChildMatches(pipeline.db, idP, rtA, childA, childB); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    string childAOp = "";
                    string childBOp = "";
                    string rtAOp = "";
                    if (rtA != null) { rtAOp = string.Join(",", rtA); }
                    if (childB != null) { childBOp = string.Join(",", childB); }
                    if (childA != null) { childAOp = string.Join(",", childA); }
                    try
                    {
                        // The strings go to the API in the order rtA, childA, childB, which is the
                        // parameter order and not the order in which they were built above.
                        IList<TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> result = await Task.Run(() => { return pipeline.api.RelGetChildMatchesByChildAndIdp_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idP, rtAOp, childAOp, childBOp); });
                        return TrafficRouter.Base.A2B_Core.A2B_Tier1.Go(result);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Multi-parent form of the query above, with rtB and rtC filters added. Unlike the two
        /// overloads above, an unknown ConnMethod makes this one return null instead of throwing.
        /// </summary>
        public static async Task<List<Telbevex.Base.CompositeObjects.Tier1>> GetChildMatches(PipelineDesktopAE pipeline, List<int> idPs, List<int> rtA, List<int> rtB, List<int> rtC, List<int> childA, List<int> childB)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetChildMatches(pipeline.db, idPs, rtA, rtB, rtC, childA, childB); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:

                    // All six lists are flattened the same way: null and empty both become "", and
                    // [1, 2] becomes "1,2". The API therefore receives the same value for an
                    // omitted filter and an empty one.
                    string idPsOp = "";
                    if (idPs != null) { idPsOp = string.Join(",", idPs); }

                    string rtAOp = "";
                    if (rtA != null) { rtAOp = string.Join(",", rtA); }

                    string rtBOp = "";
                    if (rtB != null) { rtBOp = string.Join(",", rtB); }

                    string rtCOp = "";
                    if (rtC != null) { rtCOp = string.Join(",", rtC); }

                    string childAOp = "";
                    if (childA != null) { childAOp = string.Join(",", childA); }

                    string childBOp = "";
                    if (childB != null) { childBOp = string.Join(",", childB); }

                    try
                    {
                        IList<TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> result = await Task.Run(() => { return pipeline.api.RelGetChildMatchesByIdpsAndRts_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idPsOp, rtAOp, rtBOp, rtCOp, childAOp, childBOp); });
                        return TrafficRouter.Base.A2B_Core.A2B_Tier1.Go(result);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            return null;
        }


        /// <summary>
        /// Only rtA, rtB, idP and idC of the given Rel take part in the match; its rtC and Seq are
        /// not passed on.
        /// </summary>
        public static async Task<List<Telbevex.Base.Rel.Rel>> GetMatches(PipelineDesktopAE pipeline, Telbevex.Base.Rel.Rel rel)
        {
            return await GetMatches(pipeline, (int)rel.rtA, rel.rtB, rel.idP, rel.idC);
        }

        public static async Task<List<Telbevex.Base.Rel.Rel>> GetMatches(PipelineDesktopAE pipeline, int rtA, int rtB, int idP, int idC)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();
            // RelFromType builds a Rel for rtA, and then rtB, idP and idC are assigned to it. This
            // object is used only by the db branch; the API branch sends the raw integers.
            Telbevex.Base.Rel.Rel rel = Telbevex.Base.Rel.Rel.RelFromType((Telbevex.Base.Rel.RelTypes)rtA);
            rel.rtB = rtB; rel.idP = idP; rel.idC = idC;

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetMatches_backendOnly(rel, pipeline.db); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        IList<TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel> result = await Task.Run(() => { return pipeline.api.RelGetMatches_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rtA, rtB, idP, idC); });
                        return TrafficRouter.Base.A2B_Core.A2B_Rel.Go(result);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            return null;
        }


        /// <summary>
        /// Returns a single Tier1 for the parent side of the relation described by the four values.
        /// </summary>
        public static async Task<Telbevex.Base.CompositeObjects.Tier1> GetParent(PipelineDesktopAE pipeline, int rtA, int rtB, int idP, int idC)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();
            // The db branch receives a Rel carrying rtA's type, idP and idC but not rtB. The API
            // branch sends idC, rtA and rtB but not idP, so the two paths use different inputs.
            Telbevex.Base.Rel.Rel rel = Telbevex.Base.Rel.Rel.RelFromType((Telbevex.Base.Rel.RelTypes)rtA);
            rel.idP = idP; rel.idC = idC;

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetParent_backendOnly(rel, pipeline.db); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1 result = await Task.Run(() => { return pipeline.api.RelGetParent_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idC, rtA, rtB); });
                        return TrafficRouter.Base.A2B_Core.A2B_Tier1.Go(result);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            return null;
        }


        /// <summary>
        /// The db branch passes idCs to ERel unchanged, null or empty included, in one call. Only
        /// the API branch splits the list and checks for emptiness.
        /// </summary>
        public static async Task<List<Telbevex.Base.CompositeObjects.Tier1>> GetParentMatches(PipelineDesktopAE pipeline, List<int> idCs, int rtA)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetParentMatches(pipeline.db, idCs, rtA); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    
                    //The WebApi will break if we try to pass in too many arguments!
                    List<Telbevex.Base.CompositeObjects.Tier1> results = new List<Telbevex.Base.CompositeObjects.Tier1>();
                    // A null or empty list returns an empty list here, not null, and no request is
                    // sent.
                    if(idCs == null || idCs.Count == 0) { return results; }

                    // Each non-empty group from SplitList becomes one request carrying that
                    // group's ids comma-joined, and the results are appended in group order.
                    var chunks = Telbevex.Base.Helpers.SplitList(idCs, 150);
                    foreach(var smallList in chunks)
                    {
                        if(smallList != null && smallList.Count > 0)
                        {
                            // The await sits inside the loop, so groups are requested one after
                            // another and never in parallel; a failure in any group propagates and
                            // discards the results gathered so far.
                            List<Telbevex.Base.CompositeObjects.Tier1> temp_results = TrafficRouter.Base.A2B_Core.A2B_Tier1.Go(await Task.Run(() => { return pipeline.api.RelGetParentMatches_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, string.Join(",", smallList), rtA); }));
                            // A null or empty response from one group is skipped and does not stop
                            // the loop.
                            if (temp_results != null && temp_results.Count > 0) { results.AddRange(temp_results); }
                        }
                    }
                    return results;
            }
            // Reached only for an unknown ConnMethod.
            return null;
        }


        /// <summary>
        /// user_id is passed to both backends alongside id; in the API branch it is sent in
        /// addition to currentUser.id. An unknown ConnMethod lets the method return without
        /// deleting anything.
        /// </summary>
        public static async Task Delete(PipelineDesktopAE pipeline, int user_id, int id)
        {

            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    await Task.Run(() => { ERel.Delete(pipeline.db, user_id, id); });
                    break;
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        await Task.Run(() => { return pipeline.api.RelDelete_DELETEAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, user_id, id); });
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;
            }

            return;
        }


        /// <summary>
        /// Passes this attribute relation's rtA, rtB, rtC, idP and idC to the positional overload,
        /// which applies its own argument check.
        /// </summary>
        public static async Task DeleteMatches(PipelineDesktopAE pipeline, Telbevex.Base.Rel.Rel_Attribute_ExternalAttribute rel)
        { await DeleteMatches(pipeline, (int)rel.rtA, rel.rtB, rel.rtC, rel.idP, rel.idC); }


        public static async Task DeleteMatches(PipelineDesktopAE pipeline, Telbevex.Base.Rel.Rel_Attribute_ExternalObject rel)
        { await DeleteMatches(pipeline, (int)rel.rtA, rel.rtB, rel.rtC, rel.idP, rel.idC); }


        /// <summary>
        /// Removes the relations that match the given values. An unknown ConnMethod lets the method
        /// return with nothing deleted.
        /// </summary>
        public static async Task DeleteMatches(PipelineDesktopAE pipeline, int rtA, int rtB, int rtC, int idP, int idC)
        {
            // The guard ignores rtA: at least one of rtB, rtC, idP and idC must be non-zero. For
            // example, (rtA 5, 0, 0, 0, 0) throws ArgumentException, while (5, 0, 0, 12, 0)
            // proceeds. The check runs before the pipeline null check and before any token
            // refresh.
            if (rtB == 0 && rtC == 0 && idP == 0 && idC == 0) { throw new ArgumentException("Delete requires a minimum of 1 variable to be set."); }
            if (pipeline == null) { throw new ArgumentNullException(); }

            await pipeline.RefreshTokenIfNeeded();
            // The Rel for the db branch carries rtA's type plus idP and idC; rtB and rtC reach
            // only the API request.
            Telbevex.Base.Rel.Rel rel = Telbevex.Base.Rel.Rel.RelFromType((Telbevex.Base.Rel.RelTypes)rtA);
            rel.idP = idP; rel.idC = idC;

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    // The lambda returns the value of ERel.DeleteMatches, and this method discards
                    // it.
                    await Task.Run(() => { return ERel.DeleteMatches(pipeline.db, rel); });
                    break;
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        await Task.Run(() => { return pipeline.api.RelDeleteMatches_DELETEAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rtA, rtB, rtC, idP, idC); });
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;
            }

            return;
        }


        /// <summary>
        /// Passes rtA, idP, idC and Seq to both backends unchanged, with rtA as a plain int on both
        /// paths. An unknown ConnMethod does nothing.
        /// </summary>
        public static async Task UpdateSeq(PipelineDesktopAE pipeline, int rtA, int idP, int idC, int Seq)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    await Task.Run(() => { ERel.UpdateSeq(pipeline.db, rtA, idP, idC, Seq); });
                    break;
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        await Task.Run(() => { return pipeline.api.RelUpdateSeq_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rtA, idP, idC, Seq); });
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;
            }

            return;
        }


        /// <summary>
        /// Addresses one relation by rel_id rather than by its endpoints. The API call has no catch
        /// of its own, and its errors reach the caller as they do in the methods with a rethrowing
        /// catch.
        /// </summary>
        public static async Task UpdateBCSeq(PipelineDesktopAE pipeline, int rel_id, int rtB, int rtC, int Seq)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    await Task.Run(() => { ERel.UpdateRel_BCSeq(pipeline.db, rel_id, rtB, rtC, Seq); });
                    break;
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    await Task.Run(() => { return pipeline.api.RelUpdateBCSeq_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rel_id, rtB, rtC, Seq); });
                    break;
            }

            return;
        }


        /// <summary>
        /// rtAs and exclude_ids are optional. Left null, they reach ERel as null and reach the API
        /// as empty strings, as do null result lists.
        /// </summary>
        public static async Task<List<Telbevex.Base.CompositeObjects.Tier1>> GetTier1_forApi(PipelineDesktopAE pipeline, int source_rtA, int source_rtB, int source_idP, int source_idC, List<int> result_a, List<int> result_b, List<int> result_c, List<int> rtAs = null, List<int> exclude_ids = null)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    return await Task.Run(() => { return ERel.GetTier1_forApi(pipeline.db, source_rtA, source_rtB, source_idP, source_idC, result_a, result_b, result_c, rtAs, exclude_ids); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:

                    string result_aOp = "";
                    if (result_a != null) { result_aOp = string.Join(",", result_a); }

                    string result_bOp = "";
                    if (result_b != null) { result_bOp = string.Join(",", result_b); }

                    string result_cOp = "";
                    if (result_c != null) { result_cOp = string.Join(",", result_c); }

                    string rtAsOp = "";
                    if (rtAs != null) { rtAsOp = string.Join(",", rtAs); }

                    string exclude_idsOp = "";
                    if (exclude_ids != null) { exclude_idsOp = string.Join(",", exclude_ids); }

                    try
                    {
                        // The four source values are sent first, followed by the five flattened
                        // list strings in the order they were built above.
                        IList<TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> results = await Task.Run(() => { return pipeline.api.RelGetTier1_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, source_rtA, source_rtB, source_idP, source_idC, result_aOp, result_bOp, result_cOp, rtAsOp, exclude_idsOp); });
                        return TrafficRouter.Base.A2B_Core.A2B_Tier1.Go(results);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            return null;
        }


        /// <summary>
        /// Both backends receive only idP and rtA as match values, besides the identity fields that
        /// the API call always carries.
        /// </summary>
        public static async Task DeleteAllMatchesNoHistory_idP_rtA(PipelineDesktopAE pipeline, int idP, int rtA)
        {
            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                    await Task.Run(() => { ERel.DeleteAllMatchesNoHistory_idP_rtA(pipeline.db, idP, rtA); });
                    break;
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        await Task.Run(() => { return pipeline.api.RelDeleteAllMatchesNoHistoryidPrtA_DELETEAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idP, rtA); });
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;
            }

            return;
        }


        /// <summary>
        /// Returns the integer that ERel.GetNextSequence or the API reports for rtA and idP, and 0
        /// when ConnMethod matches neither case.
        /// </summary>
        public static async Task<int> GetNextSequence(PipelineDesktopAE pipeline, int rtA, int idP)
        {

            if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case TrafficRouter.Base.PipelineBase.ConnMethods.db:
                           // ERel takes a RelTypes, so the int is cast here; the API branch keeps
                           // the plain int.
                           Telbevex.Base.Rel.RelTypes rta = (Telbevex.Base.Rel.RelTypes)rtA;
                    return await Task.Run(() => { return ERel.GetNextSequence(pipeline.db, rta, idP); });
                case TrafficRouter.Base.PipelineBase.ConnMethods.sharedAPI:
                    try
                    {
                        return await Task.Run(() => { return pipeline.api.RelGetNextSequence_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, rtA, idP); });
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
            }
            return 0;
        }

    }
}
