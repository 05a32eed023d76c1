/*
 * Sends project and team operations to one of two backends, chosen by pipeline.ConnMethod. The API
 * branch calls the matching pipeline.api service method with the current user, project and team
 * ids, then converts the reply through A2B_Obj.Go or A2B_Tier1.Go. The ADO branch calls a
 * pipeline.db method or stored-procedure wrapper directly. Every method first rejects a null
 * pipeline and awaits RefreshTokenIfNeeded before choosing a branch, and each backend call runs
 * inside Task.Run and is awaited. A ConnMethod that matches neither case returns null, or does
 * nothing in BumpProjDates and Go_SimpleReparent.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.AECalls;
using Telbevex.Ext.ADO.SP;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseADO.Net7;
using Telbevex.TrafficRouter.BaseCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class ProjAndTeamCalls
    {
        /// <summary>
        /// Passes num unchanged to both backends. The API call also sends the pipeline's user,
        /// project and team ids, while the ADO path passes only pipeline.db and num.
        /// </summary>
        public async static Task BumpProjDates(PipelineDesktopAE pipeline, int num)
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
                        // The lambda returns the service task, so Task.Run unwraps it and the
                        // await ends only when the PUT completes. Any result it carries is
                        // discarded.
                        await Task.Run(() => { return pipeline.api.BumpProjDates_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, num); });
                        break;
                    }
                    catch (Exception ep)
                    {
                        throw ep;
                    }

                case PipelineBase.ConnMethods.ADO:
                    await Task.Run(() => { spBumpProjectDates.BumpProjDates(pipeline.db, num); });
                    break;
            }
        }

        /// <summary>
        /// Here the API branch catches every exception and returns null, so a failed service call
        /// and an unmatched ConnMethod look the same to the caller. Exceptions from the ADO branch
        /// still propagate.
        /// </summary>
        public async static Task<Project> GetProjAE(PipelineDesktopAE pipeline)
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
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetProjAE_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id); }));
                    }
                    catch(Exception)
                    {
                        return null;
                    }
                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetProjAE(); });
            }
            return null;
        }

        /// <summary>
        /// The API call sends the teamTelbevex_id argument where other calls send
        /// pipeline.teamTelbevex_id. teamTelbevex_B and teamTelbevex_D reach both backends
        /// unchanged.
        /// </summary>
        public async static Task<Team> GetTeamAEFromTeamTelbevex(PipelineDesktopAE pipeline, int teamTelbevex_id, int teamTelbevex_B, string teamTelbevex_D)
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
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetTeamAEFromTeamTelbevex_GETAsync(pipeline.currentUser.id, pipeline.proj_id, teamTelbevex_id, teamTelbevex_B, teamTelbevex_D); }));
                    }
                    catch (Exception ep)
                    {
                        throw ep;
                    }
                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetTeamAEFromTeamTelbevex(teamTelbevex_id, teamTelbevex_B, teamTelbevex_D); });
            }
            return null;
        }

        public async static Task<List<Team>> GetTeamAEsFromTeamTelbevex(PipelineDesktopAE pipeline, int teamTelbevex_id, int teamTelbevex_B, string teamTelbevex_D)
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
                        var rs = await Task.Run(async () => { return await pipeline.api.GetTeamAEsFromTeamTelbevex_GETAsync(pipeline.currentUser.id, pipeline.proj_id, teamTelbevex_id, teamTelbevex_B, teamTelbevex_D); });

                        // A null service reply returns null rather than an empty list. A non-null
                        // but empty reply yields an empty list.
                        if (rs == null)
                        {
                            return null;
                        }
                        var ret = new List<Team>();
                        // Each item is converted separately with A2B_Obj.Go and kept in reply
                        // order, so a reply of three items gives a three-element list.
                        foreach (var item in rs)
                        {
                            var newT = A2B_Obj.Go(item);
                            ret.Add(newT);
                        }
                        return ret;
                    }
                    catch(Exception ep)
                    {
                        throw ep;
                    }

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetTeamAEsFromTeamTelbevex(teamTelbevex_id, teamTelbevex_B, teamTelbevex_D); });
            }
            return null;
        }

        /// <summary>
        /// On the API path a null service result becomes an empty list, never null. This differs
        /// from GetTeamAEsFromTeamTelbevex.
        /// </summary>
        public async static Task<List<ActivityInstance>> GetActivitiesWithAlerts(PipelineDesktopAE pipeline)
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
                        var rs = await Task.Run(async () => { return await pipeline.api.GetActivitiesWithAlerts_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id); });
                        var ret = new List<ActivityInstance>();
                        if (rs != null)
                        {
                            foreach (var item in rs)
                            {
                                ret.Add(A2B_Obj.Go(item));
                            }
                        }
                        return ret;
                    }
                    catch(Exception ep)
                    {
                        throw ep;
                    }

                case PipelineBase.ConnMethods.ADO:
                    // The db result is returned as given, without the null-to-empty rule that the
                    // API branch applies.
                    return await Task.Run(() => { return pipeline.db.GetActivitiesWithAlerts(); });
            }
            return null;
        }

        public async static Task<List<Telbevex.Base.CompositeObjects.Tier1>> GetLinkedPicklistAttributes(PipelineDesktopAE pipeline)
        {
            if (pipeline == null)
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    // This branch has no try block, so exceptions from the service call or from
                    // A2B_Tier1.Go reach the caller directly.
                    return A2B_Tier1.Go(await Task.Run(async () => { return await pipeline.api.GetLinkedPicklistAttributes_GETAsync(pipeline.currentUser.id, pipeline.proj_id); }));
                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetLinkedPicklistAttributes(); });
            }
            return null;
        }

        public async static Task<List<ActivityTemplate>> GetAvailableAdhocTemplates_ForProject(PipelineDesktopAE pipeline)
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
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetAvailableAdhocTemplatesForProject_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id); }));
                    }
                    catch (Exception ep) { throw ep; }
                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetAvailableAdhocTemplates_ForProject(); });
            }
            return null;
        }

        public async static Task<List<ActivityTemplate>> GetAvailableAdhocTemplates_ForTeam(PipelineDesktopAE pipeline, int teamb2i_id)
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
                        // Sends teamb2i_id in the slot where the project variant sends
                        // pipeline.teamTelbevex_id, so the team comes from the caller rather than
                        // the pipeline.
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetAvailableAdhocTemplatesForTeam_GETAsync(pipeline.currentUser.id, pipeline.proj_id, teamb2i_id); }));
                    }
                    catch (Exception ep) { throw ep; }
                case PipelineBase.ConnMethods.ADO:
                    // The ADO call gets teamb2i_id plus a fixed false, which has no counterpart in
                    // the API request.
                    return await Task.Run(() => { return pipeline.db.GetAvailableAdhocTemplates_ForTeam(teamb2i_id, false); });
            }
            return null;
        }

        public async static Task<List<DataAtt>> GetEmailAttributes(PipelineDesktopAE pipeline, int proj_or_teamAE_id)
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
                        // The API request carries both pipeline.teamTelbevex_id and
                        // proj_or_teamAE_id, while the ADO call receives only proj_or_teamAE_id.
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetEmailAttributes_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, proj_or_teamAE_id); }));
                    }
                    catch (Exception ep)
                    {
                        throw ep;
                    }

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetEmailAttributes(proj_or_teamAE_id); });
            }
            return null;
        }

        public async static Task Go_SimpleReparent(PipelineDesktopAE pipeline, int new_idP, List<int> idCs, int source_rtA, int new_rtA)
        {
            if (pipeline == null)
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    // The service takes the child ids as one comma-separated string: [4, 7, 9]
                    // becomes "4,7,9", and both a null list and an empty list become "".
                    string _idCs = "";
                    if (idCs != null)
                    {
                        _idCs = String.Join(",", idCs);
                    }
                    try
                    {
                        await Task.Run(() => { return pipeline.api.GoSimpleReparent_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, new_idP, _idCs, source_rtA, new_rtA); });
                    }
                    catch(Exception ep)
                    {
                        throw ep;
                    }
                    break;
                case PipelineBase.ConnMethods.ADO:
                    // The ADO call receives idCs itself, so a null list reaches the db method as
                    // null rather than as an empty string.
                    await Task.Run(() => { return pipeline.db.Go_SimpleReparent(new_idP, idCs, source_rtA, new_rtA); });
                    break;
            }
        }

        /// <summary>
        /// idP and Context reach both backends unchanged. As in GetLinkedPicklistAttributes, the
        /// API branch has no catch, and its reply goes through A2B_Tier1.Go.
        /// </summary>
        public async static Task<List<Telbevex.Base.CompositeObjects.Tier1>> ScopesTree(PipelineDesktopAE pipeline, int idP, int Context)
        {
            if (pipeline == null)
            {
                throw new ArgumentNullException();
            }
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    return A2B_Tier1.Go(await Task.Run(async () => { return await pipeline.api.ScopesTree_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, idP, Context); }));
                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.ScopesTreeLoad(idP, Context); });
            }
            return null;
        }
    }
}
