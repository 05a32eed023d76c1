/*
 * Named tuple holding a ClientAssetProject together with two separate DbConnInfo values, in Item2
 * and Item3.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_ClientAssetProject_DbConnInfo_DbConnInfo : System.Tuple<ClientAssetProject, DbConnInfo, DbConnInfo>
    {
        public Tuple3_ClientAssetProject_DbConnInfo_DbConnInfo(ClientAssetProject item1, DbConnInfo item2, DbConnInfo item3) : base(item1, item2, item3) { }
    }
}
