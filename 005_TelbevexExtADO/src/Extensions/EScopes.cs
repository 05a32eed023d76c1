using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EScopes
    {
        /// <summary>
        /// Gets the scopes tree data (items and what relationships the desktop api thinks they are) starting from the given idP and Context.
        /// </summary>
        /// <param name="dbAE"> The database connection to use for the query. </param>
        /// <param name="idP"> The ID of the scope to start the search from. This is typically the root project ID or the project ID from the navigation link </param>
        /// <param name="Context"> The context that the it is being called from. This is the turning thing being looked at (1512) or the comparing thing being looked at (1510=default comparing, 1517=user comparing)</param>
        /// <returns></returns>
        public static List<Tier1> ScopesTreeLoad(DbConn dbAE, int idP, int Context)
        {
            /// 1512 is always 1 (Context Turns), 1510 is always 2 (Context Compares) or custom 1517 (Context User Compares). So this could be 1 or 2 or a user id.
            var thisSql = $"exec spTier1s_Scopes {idP}, {Context}";
            List<Tier1> lst = new List<Tier1>();
            DataTable dt = dbAE.ExDt(thisSql);
            foreach (DataRow dr in dt.Rows)
            {
                var t1 = new Tier1();
                // Each row carries the tier object under the "o1" prefix and its relation under
                // "r0".
                t1.o1 = EObj.GetNewObjFromDataRow(null, dr, "o1");
                t1.rel0 = ERel.GetNewRelFromDataRow(dr, "r0");

                // Only turn and scope objects get their system data records filled from the row;
                // other types are returned without them.
                switch (t1.o1.A)
                {
                    case ObjTypes.tuTurn:
                    case ObjTypes.tuScope:
                        EObj.PopulateSystemDataRecs_with_idD(t1.o1, dr);
                        break;
                    default:
                        break;
                }

                var thisVal = EDataTable.GetValue(dr, "HasChildren");
                // A null or zero HasChildren count means the node is drawn as a leaf.
                if (thisVal == null || (int)thisVal < 1)
                {
                    t1.hasChildren = false;
                }
                else
                {
                    t1.hasChildren = true;
                }
                lst.Add(t1);
            }
            return lst;
        }
    }
}
