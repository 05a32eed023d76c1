/*
 * Carries a TrafficRouterCallInfo, a Root and a list of ClientAssetProjectTeamUser entries, and
 * can prepare that list for JSON output.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_TrafficRouterCallInfo_Root_ListCAPTU : System.Tuple<TrafficRouterCallInfo, Root, List<ClientAssetProjectTeamUser>>
    {
        public Tuple3_TrafficRouterCallInfo_Root_ListCAPTU(TrafficRouterCallInfo item1, Root item2, List<ClientAssetProjectTeamUser> item3) : base(item1, item2, item3) { }
        /// <summary>
        /// Calls CleanBeforeJson on the client, asset, project and team of each list entry,
        /// skipping null members; the Root in Item2 is left untouched.
        /// </summary>
        public void CleanBeforeJson()
        {
            // A null list makes this a no-op.
            if (this.Item3 == null)
            {
                return;
            }
            foreach(ClientAssetProjectTeamUser o in this.Item3)
            {
                if(o.client != null)
                {
                    o.client.CleanBeforeJson();
                }
                if(o.asset != null)
                {
                    o.asset.CleanBeforeJson();
                }
                if(o.project != null)
                {
                    o.project.CleanBeforeJson();
                }
                if(o.team != null)
                {
                    o.team.CleanBeforeJson();
                }
            }
        }
    }
}
