#if WINDOWS || net7
#nullable enable
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Ext.ADO.ChangeSetManagement;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base.A2B_Core;


namespace Telbevex.TrafficRouter.DesktopAE
{
  public static class ChangeSetCalls
  {
    #region A2B_Implementation
    public static async Task<TrafficRouterCallInfo?> UploadPayload(PipelineDesktopAE pipeline, 
                                                                   ChangeSetPayload payload, 
                                                                   ClientAssetProjectTeamUser captu,
                                                                   Project projAE, Team teamAE, Team teamTelbevex, 
                                                                   DbConn? dbDAD)
    {
      if (pipeline == null) throw new ArgumentNullException();
      await pipeline.RefreshTokenIfNeeded();

      payload.LocalClientSubmittedTicks = DateTime.Now.Ticks;

      switch (pipeline.ConnMethod)
      {
        case Base.PipelineBase.ConnMethods.A2BAPI:
							var json = payload.SerializeToJson();
							var telbevex_tri_callInfo = await Task.Run(() => pipeline.api.ReceivePayload_POSTAsync(json));
              return Telbevex.TrafficRouter.Base.A2B_Core.A2B_TrafficRouterCallInfo.Go(telbevex_tri_callInfo); 

        case Base.PipelineBase.ConnMethods.DirectDbConn:
          var callInfo = new TrafficRouterCallInfo("ChangeSetCalls.UploadPayload");
          callInfo = await Task.Run(() => ProcessPayload.Go(callInfo, payload, 
                                                                              PayloadReceipt.ReceivalMethods.DesktopAE, 
                                                                              captu,
                                                                              projAE, teamAE, teamTelbevex, 
                                                                              null /*this is DesktopAE and should never be connecting to ADO*/, 
                                                                              pipeline.db, 
                                                                              dbDAD));
          return callInfo;
          
        default:
          break;
      }

      return null;
    }
    #endregion
  }
}
#endif
