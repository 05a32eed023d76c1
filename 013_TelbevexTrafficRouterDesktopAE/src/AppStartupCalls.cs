/*
 * Holds the calls made at application start: reading the project count and writing an access-log
 * entry. Each one refreshes the token and then goes to either the REST client or the ADO helpers,
 * depending on pipeline.ConnMethod.
 */
using Telbevex.Ext.ADO.AECalls;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.SP;
using Telbevex.TrafficRouter.Base;
using Telbevex.Base;
using System;
using System.Threading.Tasks;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class AppStartupCalls
    {

        /// <summary>
        /// On REST, the server's call info is converted locally. On ADO, a new call info is built
        /// with the count in result_int. Null is returned when ConnMethod matches neither case.
        /// </summary>
        public static async Task<TrafficRouterCallInfo> GetProjectCount(PipelineDesktopAE pipeline)
        {
			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }


            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    return Base.A2B_Core.A2B_TrafficRouterCallInfo.Go(await Task.Run(() => pipeline.api.GetProjectCountController2_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id)));
                case PipelineDesktopAE.ConnMethods.ADO:
					int count = await Task.Run(() => ProjCalls.GetProjectCount(pipeline.db));
					return new TrafficRouterCallInfo("AppStartupCalls.GetProjectCount2"){result_int = count}; 

            }
			
			return null;
        }


        /// <summary>
        /// The REST path forwards user_d as given, while the ADO path logs pipeline.currentUser.D
        /// in its place.
        /// </summary>
        public static async Task LogAccess(
                PipelineDesktopAE pipeline,
                string team_d,
                string team_abbrev,
                string user_d,
                int project_id,
                int team_id,
                int userTelbevex_id,
                string deviceDetails,
                string versionInfo,
                string errorMessage,
                string v)
        {

            if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }


            await pipeline.RefreshTokenIfNeeded();

            // There is no default case, so an unrecognised ConnMethod returns without writing a
            // log entry.
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    await Task.Run(() => pipeline.api.LogAccessAE2_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,  team_d, team_abbrev, user_d, project_id, team_id, userTelbevex_id, deviceDetails, versionInfo, errorMessage));
                    break;
                case PipelineDesktopAE.ConnMethods.ADO:
					await Task.Run(() => Telbevex.Ext.ADO.AECalls.LogAccess.LogAEAccess2(pipeline.db, team_d, team_abbrev, pipeline.currentUser.D, project_id, team_id, userTelbevex_id, deviceDetails, versionInfo, errorMessage));
                    return;

            }
            
        }
    }
}
