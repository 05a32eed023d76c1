/*
 * Sends relation (Rel) operations for the desktop pipeline either to the remote api client or
 * straight to the ADO database layer, chosen by pipeline.ConnMethod. Most methods first await
 * RefreshTokenIfNeeded, then check the relation or parent type against a fixed set of allowed
 * values, then dispatch. V2 results are mapped from API objects with A2B_Rel.Go, while ADO results
 * come back as they are. The overloads that take a Rel unpack its fields and forward them to the
 * int-based versions. The backend calls run inside Task.Run so callers can await them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.CoreCalls;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class RelCalls
    {
        /// <summary>
        /// Forwards the fields of rel unchanged, so rel must be non-null or reading rel.idP throws
        /// a NullReferenceException.
        /// </summary>
        public static async Task<Rel> Create(PipelineDesktopTelbevex pipeline,    Rel rel)
        {
            return await Create(pipeline, rel.idP, rel.idC, rel.rtA, rel.rtB, rel.rtC, rel.Seq);
        }

        /// <summary>
        /// There is no null check on pipeline here, unlike Create_Or_UpdateAsync, so a null
        /// pipeline fails with a NullReferenceException at RefreshTokenIfNeeded.
        /// </summary>
        public static async Task<Rel> Create(PipelineDesktopTelbevex pipeline, int idP, int idC, RelTypes rtA, int rtB, int rtC, int Seq)
        {
            await pipeline.RefreshTokenIfNeeded();

            // Only these seven relation types can be created here; any other, such as MoocEnroll,
            // is rejected before any connection is used.
            switch (rtA)
            {
                case RelTypes.Access_454:
                case RelTypes.Assignment_454:
                case RelTypes.Impersonate_454:
                case RelTypes.Quiz_Allow_Immediate_Review_60:
                case RelTypes.Revoke_454:
                case RelTypes.ClassEnroll_454:
                case RelTypes.ClassImmediateReview_454:
                    break;

                default:
                    throw new ArgumentException("Invalid relation for this operation.");
            }

            

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.V2:
                    // rtA is sent as its int value and the current user id goes along with the
                    // request; A2B_Rel.Go maps the returned API object back to a Rel.
                    return A2B_Rel.Go(await Task.Run(() => { return pipeline.api.RelCallsCreate_GETAsync(pipeline.currentUser.id, (int)rtA, idP, idC, rtB, rtC, Seq); }));
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.ERel.Create(pipeline.db, pipeline.currentUser.id, idP, idC, rtA, rtB, rtC, Seq); });
            }

            // Reached only when ConnMethod is neither V2 nor Direct_Use_Of_ADO.
            throw new InvalidOperationException();
        }

        public static async Task<Rel> Create_Or_UpdateAsync(PipelineDesktopTelbevex pipeline, Rel rel)
        {
            return await Create_Or_UpdateAsync(pipeline, rel.idP, rel.idC, rel.rtA, rel.rtB, rel.rtC, rel.Seq);
        }

        /// <summary>
        /// Uses the same allowed types and the same dispatch as Create, but calls the
        /// create-or-update endpoint and ERel.Create_Or_Update, passing new_rtB, new_rtC and
        /// new_Seq in the same positions.
        /// </summary>
        public static async Task<Rel> Create_Or_UpdateAsync(PipelineDesktopTelbevex pipeline, int idP, int idC, RelTypes rtA, int new_rtB, int new_rtC, int new_Seq)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();

            switch (rtA)
            {
                case RelTypes.Access_454:
                case RelTypes.Assignment_454:
                case RelTypes.Impersonate_454:
                case RelTypes.Quiz_Allow_Immediate_Review_60:
                case RelTypes.Revoke_454:
                case RelTypes.ClassEnroll_454:
                case RelTypes.ClassImmediateReview_454:
                    break;
                default:
                    throw new ArgumentException("Invalid relation for this operation.");
            }


            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.V2:
                    return A2B_Rel.Go(await Task.Run(() => { return pipeline.api.RelCallsCreateOrUpdate_GETAsync(pipeline.currentUser.id, (int)rtA, idP, idC, new_rtB, new_rtC, new_Seq); }));
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.ERel.Create_Or_Update(pipeline.db, pipeline.currentUser.id, idP, idC, rtA, new_rtB, new_rtC, new_Seq); });
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Queries relations of type rtA for every id in idPs in a single request.
        /// </summary>
        public static async Task<System.Collections.Generic.List<Rel>> GetChildMatches(PipelineDesktopTelbevex pipeline, RelTypes rtA, List<int> idPs)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded(); 

            switch (rtA)
            {
                case RelTypes.Assignment_454:
                case RelTypes.Impersonate_454:
                case RelTypes.MoocEnroll:
                    // The allowed set differs from Create's: MoocEnroll is accepted, while
                    // Access_454 and Revoke_454 are not.
                    switch (pipeline.ConnMethod)
                    {
                        case PipelineBase.ConnMethods.V2:
                            // idPs goes out as one comma-joined string, so [3, 7, 12] becomes
                            // "3,7,12"; a null idPs makes String.Join throw inside the task.
                            var iresult = await Task.Run(() => { return pipeline.api.RelCallsChildMatches_PUTAsync(pipeline.currentUser.id, (int)rtA, String.Join(",", idPs) ); });
                            List<Rel> result = new List<Rel>();
                            // A null API response produces an empty list rather than null.
                            if (!Object.ReferenceEquals(iresult, null))
                            {
                                foreach (var item in iresult)
                                {
                                    result.Add(A2B_Rel.Go(item));
                                }
                            }

                            return result;
                        case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                            return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.ERel.GetChildMatches(pipeline.db, rtA, idPs); });
                    }
                    // Thrown for an unknown ConnMethod, whereas GetMatches returns null in that
                    // case.
                    throw new InvalidOperationException();
                default:
                    throw new ArgumentException("Unsupported rel type.");
            }
        }

        /// <summary>
        /// Parses the comma-separated id strings into int lists and queries Tier1 rows through ADO
        /// only, so under V2 it throws InvalidOperationException. Unlike the other methods, it
        /// neither refreshes the token nor checks pipeline for null.
        /// </summary>
        public static async Task<List<Tier1>> GetChildMatches(PipelineDesktopTelbevex pipeline, int source_idP, int source_idC, int source_rtA, int source_rtB, string a, string b,  string c, string rtAs, string exclude_ids_string)
        {
            List<int> result_a = new List<int>();
            List<int> result_b = new List<int>();
            List<int> result_c = new List<int>();
            List<int> result_rtAs = new List<int>();
            List<int> exclude_ids = new List<int>();
            try
            {
                // A null or empty string leaves its list empty. "4,5" gives [4, 5], while "4,,5"
                // fails because int.Parse cannot parse the empty piece between the commas.
                if (!object.ReferenceEquals(a, null) && a.Length > 0)
                {
                    result_a = new List<int>(Array.ConvertAll<string, int>(a.Split(','), int.Parse));
                }
                if (!object.ReferenceEquals(b, null) && b.Length > 0)
                {
                    result_b = new List<int>(Array.ConvertAll<string, int>(b.Split(','), int.Parse));
                }
                if (!object.ReferenceEquals(c, null) && c.Length > 0)
                {
                    result_c = new List<int>(Array.ConvertAll<string, int>(c.Split(','), int.Parse));
                }
                if (!object.ReferenceEquals(rtAs, null) && rtAs.Length > 0)
                {
                    result_rtAs = new List<int>(Array.ConvertAll<string, int>(rtAs.Split(','), int.Parse));
                }
                if (!object.ReferenceEquals(exclude_ids_string, null) && exclude_ids_string.Length > 0)
                {
                    exclude_ids = new List<int>(Array.ConvertAll<string, int>(exclude_ids_string.Split(','), int.Parse));
                }
            }
            catch (Exception exception)
            {
                // Any parse failure, such as a FormatException or an OverflowException, is
                // rethrown as an ArgumentException that keeps the original message and the inner
                // exception.
                throw new ArgumentException(exception.Message, exception);
            }

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    // The argument order differs from this method's own signature: rtA and rtB
                    // come before idP and idC, and null is passed as the final argument.
                    return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.ERel.GetTier1_forApi(pipeline.db, source_rtA, source_rtB, source_idP, source_idC, result_a, result_b, result_c, result_rtAs, exclude_ids, null); });
            }
            throw new InvalidOperationException();
        }

        public static async Task<List<Rel>> GetMatches(PipelineDesktopTelbevex pipeline, RelTypes rtA, int rtB, int idP, int idC)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();

            // Five types are accepted; Quiz_Allow_Immediate_Review_60 and ClassEnroll_454, which
            // Create accepts, are rejected here.
            switch (rtA)
            {
                case RelTypes.Access_454:
                case RelTypes.Assignment_454:
                case RelTypes.Impersonate_454:
                case RelTypes.Revoke_454:
                case RelTypes.ClassImmediateReview_454:
                    break;
                default:
                    throw new ArgumentException("Unsupported rel type.");
            }

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.V2:
                    var iresult = await Task.Run(() => { return pipeline.api.RelCallsGetMatches_PUTAsync(pipeline.currentUser.id, (int)rtA, rtB, idP, idC); });
                    List<Rel> result = new List<Rel>();
                    if (!Object.ReferenceEquals(iresult, null))
                    {
                        foreach (var item in iresult)
                        {
                            result.Add(A2B_Rel.Go(item));
                        }
                    }
                    return result;
                case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                    // For ADO, a Rel of type rtA is built with RelFromType, filled with rtB, idP
                    // and idC, and passed to GetMatches_backendOnly as the query.
                    Rel rel = Rel.RelFromType(rtA);
                    rel.rtB = rtB;
                    rel.idP = idP;
                    rel.idC = idC;
                    return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.ERel.GetMatches_backendOnly(rel, pipeline.db); });
            }
            // An unknown ConnMethod yields null here instead of an exception, so callers must
            // handle a null list.
            return null;
        }


        public static async Task<Rel_Parent_User> GetUserRelWithParent(PipelineDesktopTelbevex pipeline, ObjTypes parent_a, int parent_id, int user_id)
        {
            if (object.ReferenceEquals(pipeline, null))
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();

            // Only an assignment group or a class may be the parent; any other type falls through
            // to the ArgumentException at the end.
            switch (parent_a)
            {
                case ObjTypes.Assignment_Group_601:
                case ObjTypes.Class_607:
                    switch (pipeline.ConnMethod)
                    {
                        case PipelineBase.ConnMethods.V2:
                            // The explicit cast throws InvalidCastException if the mapped object
                            // is not a Rel_Parent_User.
                            return (Rel_Parent_User)A2B_Rel.Go(await Task.Run(() => { return pipeline.api.RelCallsGetParentUser_PUTAsync(pipeline.currentUser.id, (int)parent_a, parent_id, user_id); }));
                        case PipelineBase.ConnMethods.Direct_Use_Of_ADO:
                            return await Task.Run(() => { return Telbevex.Ext.ADO.Master.UsersAndTeams.GetUserRelWithParent(pipeline.db, (int)parent_a, parent_id, user_id); });
                    }
                    // An unknown ConnMethod returns null, while an unsupported parent type throws.
                    return null;
            }
            throw new ArgumentException("Unsupported parent type.");
        }
    }
}
