/*
 * Two read calls for projects and teams, each sending its query either to the API client or to the
 * database, as chosen by pipeline.ConnMethod. Each method rejects a null pipeline and refreshes
 * the token first. It then converts the API's generated types into the Base types one item at a
 * time. When the API returns null, the caller gets an empty list, never null, so callers can
 * iterate without a check.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.Master;
using Telbevex.Ext.ADO.SP;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopTelbevex;

public static class ProjAndTeamCalls
{
    /// <summary>
    /// The ADO path casts context to spProjectUserReport.Contexts, while the API path passes the
    /// raw int.
    /// </summary>
    public static async Task<List<spProjectUserReport_Row>> ProjTeamUserReport(PipelineDesktopTelbevex pipeline, int proj_id,
        int context)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }

        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                IList<TrafficRouter.BaseCore.Telbevex_Base_DataResults_spProjectUserReport_Row>? lst =
                    await Task.Run(() => pipeline.api.ProjTeamUserReport_GETAsync(pipeline.currentUser.id, proj_id,
                        context));
                List<spProjectUserReport_Row> res = new();
                if (lst is not null)
                {
                    foreach (var x in lst)
                    {
                        // Fields are copied one by one, with D mapped to d. If LastLoggedIn is
                        // null it stays null; otherwise only its DateTime part is kept and the
                        // offset is dropped.
                        res.Add(new spProjectUserReport_Row{ d = x.D, LastLoggedIn = x.LastLoggedIn?.DateTime,
                            Role = x.Role, 
                            Status = x.Status, Team = x.Team, Email = x.Email, Version = x.Version});
                    }
                }

                return res;
            
            case PipelineBase.ConnMethods.ADO:
                return await Task.Run(() =>
                    spProjectUserReport.Go(pipeline.db, proj_id, (spProjectUserReport.Contexts)context));
            
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns team, client and project links for the given client and project, limited to approved
    /// ones when onlyApproved is true. An API null becomes an empty list.
    /// </summary>
    public static async Task<List<Tuple3_TeamRel_Client_TeamRel_Project_Team>>
        GetTeamsForClientProject(PipelineDesktopTelbevex pipeline, int client_id, int project_id,
            bool onlyApproved)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }

        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                IList<TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple3_TeamRel_Client_TeamRel_Project_Team>? lst =
                    await Task.Run(() => pipeline.api.ObjCallsTeamsForClientProject_GETAsync(
                        pipeline.currentUser.id, client_id, project_id, onlyApproved));
                List<Tuple3_TeamRel_Client_TeamRel_Project_Team> res = new();
                if (lst is not null)
                {
                    foreach (var x in lst)
                    {
                        // Item1 is converted as an object and Item2 and Item3 as relations, and
                        // each keeps its position in the new tuple.
                        res.Add(new Tuple3_TeamRel_Client_TeamRel_Project_Team(A2B_Obj.Go(x.Item1), A2B_Rel.Go(x.Item2),
                            A2B_Rel.Go(x.Item3)));
                    }
                }

                return res;
            
            case PipelineBase.ConnMethods.ADO:
                // The ADO path returns the database result as it is, with no conversion needed.
                return await Task.Run(() =>
                    UsersAndTeams.GetTeamsForClientProject(pipeline.db, client_id, 
                        project_id, onlyApproved));    
            
            default:
                throw new InvalidOperationException();
        }
    }
}
