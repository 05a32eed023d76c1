/*
 * Gathers calls with no other home: creating a user-driven event, preparing and running a delete,
 * reading inboxes, and finding DataAtts that match a string. Each method refreshes the pipeline
 * token and then branches on ConnMethod. Service sends the current user, project and team ids to
 * the API and converts the reply with A2B_Obj or A2B_DataResults. Direct calls the ADO layer with
 * pipeline.db on a worker thread. The methods differ in what they do for an unknown ConnMethod:
 * some return null, one throws, and PrepareForDeleteAsync reports a failure tuple.
 */
using Telbevex.Base.Attributes;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.TrafficRouter.BaseCore.A2B_Core;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Microsoft.Rest;
using static Telbevex.TrafficRouter.Base.Misc.Constants;



namespace Telbevex.TrafficRouter.DesktopAE
{
    /// <summary>
    /// All Calls (AE-AE Only) in Dp that have no where else to be sorted out.
    /// </summary>
    public static class UnsortedCalls
    {

        /// <summary>
        /// Call on Dp for CreateUserDrivenEventInstance_POST
        /// </summary>
        public static async Task<UserDrivenEvent> CreateUserDrivenEventInstance(PipelineDesktopAE pipeline, int category, int teamAE_id, int stateBefore, int stateAfter, string systemComment, string userComment)
        {
            if (pipeline == null) throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Service:
                    {
                        try
                        {
                            // The API call gets currentUser.id twice: once as the caller and once
                            // as the event's user. The reply is converted to a UserDrivenEvent by
                            // A2B_Obj.Go.
                            return A2B_Obj.Go(await Task.Run(() => { return pipeline.api.CreateUserDrivenEventInstance_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,pipeline.currentUser.id, category, teamAE_id, stateBefore, stateAfter, systemComment, userComment); }));
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                case PipelineBase.ConnMethods.Direct:
                    {
                        // The Direct path casts the integer category to UserDrivenEvent.Category
                        // before the call. The Service path sends the raw int.
                        return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.EUserDrivenEvent.CreateUserDrivenEventInstance(pipeline.db,pipeline.currentUser.id,(UserDrivenEvent.Category)category, teamAE_id, stateBefore, stateAfter, systemComment, userComment); });
                    }
                default:
                    // An unknown ConnMethod returns null instead of throwing.
                    return null;
            }

        }

        /// <summary>
        /// Call on Dp for PrepareForDelete_PUT
        /// </summary>
        public static async Task<Tuple<bool,string>> PrepareForDeleteAsync(PipelineDesktopAE pipeline, int o_id,int role)
        {
            if (pipeline == null) throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();
            // Every exception inside this try comes back as (false, message), so this method
            // reports failures through its tuple rather than by throwing.
            try
            {


                switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.Service:
                    {
                            var result = await Task.Run(() => { return pipeline.api.PrepareForDelete2_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,o_id,role); });

                            // The status comes from result.Item2.Item1 as a nullable bool. If it
                            // has no value, .Value throws, and the catch below turns that into
                            // (false, message).
                            return new Tuple<bool, string>(result.Item2.Item1.Value, result.Item2.Item2);
                        }
                    case PipelineBase.ConnMethods.Direct:
                    {

                            Telbevex.Ext.ADO.Deletions.DeleteHelperBase dh = null;
                            // Only roles 5 and 6 are accepted. For example, role 7 throws "Invalid
                            // role.", which the catch returns as (false, "Invalid role.").
                            if(role == 5)
                            {
                                dh = new Ext.ADO.Deletions.DeleteHelperProject();
                            }
                            else if (role == 6)
                            {
                                dh = new Ext.ADO.Deletions.DeleteHelperTeam();
                            }
                            else
                            {
                                throw new Exception("Invalid role.");
                            }
                            
                            // The object is loaded by o_id first, because the helper's
                            // PrepareForDelete needs it.
                            var _obj = await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.EObj.GetNewObj(pipeline.db,o_id); });
                            // PrepareForDelete must finish before Delete runs. These awaits keep
                            // the two steps in order, so the Direct path both prepares and
                            // performs the deletion.
                            await Task.Run(() => { dh.PrepareForDelete(_obj,pipeline.db); });
                            await Task.Run(() => { dh.Delete(pipeline.db); });

                            return new Tuple<bool, string>(true, "");

                        }
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
            // This is reached only when ConnMethod matches neither case.
            return new Tuple<bool, string>(false, "Unknown Failure");

        }


        /// <summary>
        /// issues a GetInbox command againts the DB/server
        /// </summary>
        /// <returns>The inboxes found.</returns>
        public static async Task<IEnumerable<Telbevex.Base.DataResults.spGetInboxes_Inbox>> GetInboxes(
            
            PipelineDesktopAE pipeline,
            int project_id,
            int teamAE_id,
            Boolean limitToTeam,
            Boolean limitToUser,
            List<int> visibleActivityStates, 
            string tempTableRef, 
            int alertIndex, 
            int MaxCount
            )
        {
            if (pipeline == null) throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();


            // The state list is sent to the service as one comma-joined string. For example, [1,
            // 3] becomes "1,3", and a null list becomes the empty string.
            string visibleActivityStatesOp = "";
            if(visibleActivityStates != null)
                visibleActivityStatesOp = String.Join(",",visibleActivityStates);

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Service:
                    {
                        List<Telbevex.Base.DataResults.spGetInboxes_Inbox> results = new List<Telbevex.Base.DataResults.spGetInboxes_Inbox>();
                        var result = await Task.Run(() => { return pipeline.api.GetInboxes_GETAsync(pipeline.currentUser.id, pipeline.proj_id,pipeline.teamTelbevex_id,limitToTeam,limitToUser, visibleActivityStatesOp,tempTableRef,alertIndex,MaxCount); });
                        // A null or empty reply gives an empty list rather than null, so the
                        // caller always gets a sequence.
                        if (result == null || result.Count == 0)
                            return results;

                        return A2B_DataResults.Go(result);
                    }
                case PipelineBase.ConnMethods.Direct:
                    {

                        // The Direct path turns each flag into an id. limitToTeam passes
                        // teamAE_id, limitToUser passes the current user's id, and a flag that is
                        // off passes 0.
                        int limitToTeamAE_id = 0;
                        if (limitToTeam)
                            limitToTeamAE_id = teamAE_id;

                        int limitToUserTelbevex_id = 0;
                        if (limitToUser)
                            limitToUserTelbevex_id = pipeline.currentUser.id;

                        return await Task.Run(() =>
                        {
                            // This path receives the project_id argument and the list itself. The
                            // Service path sends pipeline.proj_id and the joined string.
                            return Telbevex.Ext.ADO.SP.spGetInboxes.Go(
                                pipeline.db,
                                project_id,
                                limitToTeamAE_id,
                                limitToUserTelbevex_id,
                                visibleActivityStates,
                                tempTableRef,
                                alertIndex,
                                MaxCount);
                        });
                    }
                default:
                    // Unlike the event and DataAtt calls, an unknown ConnMethod throws here.
                    throw new InvalidOperationException();
            }

        }

        /// <returns>A list of DataAtts</returns>
        public static async Task<List<Telbevex.Base.Objects.DataAtt>> GetAttributeMatchingD(PipelineDesktopAE pipeline, string d)
        {
            if (pipeline == null) throw new ArgumentNullException();
            await pipeline.RefreshTokenIfNeeded();

            
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Service:
                {
                        try
                        {
                            // d is passed unchanged to the API, and the reply is converted into a
                            // list of DataAtt by A2B_Obj.Go.
                            return A2B_Obj.Go(await Task.Run(() => { return pipeline.api.GetAttributeMatchingD_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, d); }));
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                case PipelineBase.ConnMethods.Direct:
                {
                        return await Task.Run(() => { return Telbevex.Ext.ADO.Extensions.EDat.GetAttributeMatchingD(pipeline.db, d); });
                    }
                default:
                    // An unknown ConnMethod returns null, so callers of this method must handle
                    // null as well as a list.
                    return null;

            }
        }

    }





}
