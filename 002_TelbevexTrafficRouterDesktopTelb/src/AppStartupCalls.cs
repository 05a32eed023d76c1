/*
 * Provides the calls the desktop client makes at startup: a connectivity test that loads the Root,
 * loading the project selection list and a single loaded ClientAssetProjectTeamUser, logging
 * access, and submitting an access request code. Every method checks the pipeline for null,
 * refreshes the token, then branches on pipeline.ConnMethod. The Http branch uses the generated
 * client in pipeline.api, and the Db branch uses TelbevexMasterCalls, UsersAndTeams or LogAccess
 * with pipeline.db. Where a method returns objects, HTTP results go through Go, while the database
 * helpers return the target types directly. Apart from the connectivity test, each call is made
 * for pipeline.currentUser.id.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using Telbevex.TrafficRouter.Base;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.BaseCore;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Obj;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Composite;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Enums;
using Telbevex.Ext.ADO.Master;


namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class AppStartupCalls
    {  
        #region ConnectivityTestAndLoadRoot

        public static async Task<Root> ConnectivityTestAndLoadRoot (PipelineDesktopTelbevex pipeline)
        {
            if (pipeline == null)
                throw new ArgumentNullException();
            
            // The refresh happens before the test itself, so an exception from the refresh
            // propagates out of this call before any connectivity check is made.
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    var telbevexRoot = await Task.Run(() => pipeline.api.AppStartupConnectivityTestAndLoadRoot_GETAsync ());
                    return Go(telbevexRoot);

                case PipelineBase.ConnMethods.Db:
                    return await Task.Run(() =>TelbevexMasterCalls.CloudConnectivityTestAndLoadRoot(pipeline.db));
            }
            // Reached only for a ConnMethod other than Http or Db.
            throw new InvalidOperationException();
        }

        #endregion

        #region GetLoadedCAPTU

        public static async Task<ClientAssetProjectTeamUser> GetLoadedCAPTU(PipelineDesktopTelbevex pipeline, int proj_id, int teamTelbevex_id, bool loadDbConnInfoIfAvailable)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    var captuTelbevex = await Task.Run(() =>
                        pipeline.api.AppStartupLoadedCAPTU_GETAsync(pipeline.currentUser.id, proj_id, teamTelbevex_id, loadDbConnInfoIfAvailable));
                    // A null HTTP result is returned as null rather than being handed to Go.
                    if (captuTelbevex == null)
                        return null;

                    return Go(captuTelbevex);
                    
                case PipelineBase.ConnMethods.Db:
                    // The Db route passes an extra true argument that the HTTP endpoint call has
                    // no counterpart for; loadDbConnInfoIfAvailable is forwarded on both routes.
                    return await Task.Run(() =>
                        TelbevexMasterCalls.GetLoadedCAPTU(pipeline.db, pipeline.currentUser.id, proj_id, teamTelbevex_id, true, loadDbConnInfoIfAvailable));

            }
            throw new InvalidOperationException();
        }

        #endregion

        #region GetProjectSelectionDetails

        public static async Task<List<ClientAssetProjectTeamUser>> GetProjectSelectionDetails(PipelineDesktopTelbevex pipeline)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    var captusTelbevex = await Task.Run(() =>
                        pipeline.api.AppStartupProjectSelection_GETAsync(pipeline.currentUser.id, true));

                    if (captusTelbevex == null)
                        return null;

                    // Each element is converted one by one with Go, keeping the original order; a
                    // null list yields null, and an empty list yields an empty list.
                    var captus = new List<ClientAssetProjectTeamUser>();
                    foreach (var captuTelbevex in captusTelbevex)
                        captus.Add (Go(captuTelbevex));

                    return captus;
                    
                case PipelineBase.ConnMethods.Db:
                    return await Task.Run(() =>
                        UsersAndTeams.GetProjectSelectionDetails(pipeline.db, pipeline.currentUser.id));
            }
            throw new InvalidOperationException();
        }

        #endregion

        #region LogAccess

        /// <summary>
        /// Returns no value, and both routes forward every argument unchanged. If ConnMethod is
        /// neither Http nor Db, the switch falls through and the method completes without logging
        /// and without throwing, unlike the other methods in this class.
        /// </summary>
        public static async Task LogAccess (PipelineDesktopTelbevex pipeline, int project_id, int teamTelbevex_id, string deviceDetails, string versionInfo, string errorMsg)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                        await Task.Run(() => pipeline.api.AppStartupLogAccess_PUTAsync(pipeline.currentUser.id, project_id, teamTelbevex_id, deviceDetails, versionInfo, errorMsg));
                        break;

                case PipelineBase.ConnMethods.Db:
                        await Task.Run(() => Telbevex.Ext.ADO.AECalls.LogAccess.LogTelbevexAccess(pipeline.db, pipeline.currentUser.id, project_id, teamTelbevex_id, deviceDetails, versionInfo, errorMsg));
                        break;

            }
        }


        #endregion

        #region RequestAccess

        /// <summary>
        /// Returns an int on both routes: the HTTP endpoint yields one directly, and the database
        /// helper's enum result is cast to its underlying number.
        /// </summary>
        public static async Task<int> RequestAccess(PipelineDesktopTelbevex pipeline, string code, string msg)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    return await Task.Run(() => 
                        pipeline.api.AppStartupRequestAccess_GETAsync(pipeline.currentUser.id, code, msg));
                    
                case PipelineBase.ConnMethods.Db:
                        var enumRetVal = await Task.Run (() => UsersAndTeams.RequestAccess(pipeline.db, pipeline.currentUser.id, code, msg));
                        return (int) enumRetVal;

            }
            throw new InvalidOperationException();
        }

        #endregion


    }
}
