/*
 * Gives the desktop client two async operations on access requests for the signed-in user: listing
 * pending requests and answering one. Each method rejects a null pipeline and refreshes the token.
 * It then sends the call either through pipeline.api over HTTP or straight to the database via
 * ERel_Parent_User, depending on pipeline.ConnMethod. Both routes run on the thread pool through
 * Task.Run and always pass pipeline.currentUser.id, so currentUser must be set before either
 * method is called.
 */
using Telbevex.Base.Notifications;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.BaseCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Notifications;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class AccessRequestCalls
    {
        #region GetPendingAccessRequests

        public static async Task<List<PendingAccessRequest>> GetPendingAccessRequests(PipelineDesktopTelbevex pipeline)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    return await Task.Run(() => pipeline.api.GetPendingAccessRequests_GETAsync(pipeline.currentUser.id));

                case PipelineBase.ConnMethods.Db:
                    return await Task.Run(() => ERel_Parent_User.GetPendingAccessRequests(pipeline.db, pipeline.currentUser.id));

            }
            // Reached only when ConnMethod is neither Http nor Db, since both known cases return
            // from inside the switch.
            throw new InvalidOperationException();
        }

        #endregion

        #region RespondToAccessRequest

        /// <summary>
        /// relId, newStatus and newRole are passed unchanged to whichever route is taken; this
        /// method does no checking of their values.
        /// </summary>
        public static async Task<RespondToAccessRequestResponse> RespondToAccessRequest(PipelineDesktopTelbevex pipeline, int relId, int newStatus, int newRole)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();


            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    return await Task.Run(() => pipeline.api.RespondToAccessRequest_POSTAsync(pipeline.currentUser.id, relId,
                          newStatus, newRole));

                case PipelineBase.ConnMethods.Db:
                    return await Task.Run(() => ERel_Parent_User.RespondToAccessRequest(pipeline.db, pipeline.currentUser.id, relId,
                        newStatus,
                        newRole
                    ));

            }
            throw new InvalidOperationException();
        }

        #endregion
    }
}
