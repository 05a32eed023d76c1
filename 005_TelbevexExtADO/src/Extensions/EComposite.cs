/*
 * Builds the tiered composites, sets of objects o1 to oN and relations r0 to rN-1, from one flat
 * data row whose columns carry a prefix per member. Each member is read by the shared object and
 * relation readers with its prefix, so a query feeding these must alias its columns to match, such
 * as o1 and r0. The Tier2 to Tier4 methods are called on a placeholder instance and return a new
 * object, while LoadTierFromDataRow fills an existing Tier3 or Tier5 in place. LoadExternalWrapper
 * attaches data from a second connection to a fully loaded activity.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using System.Data;
using System.Security.AccessControl;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EComposite
    {
        /// <summary>
        /// Reads r0 and o1; when GetValue returns null or a value below 1, hasChildren is false, so
        /// 0 gives false and 3 gives true.
        /// </summary>
        public static Telbevex.Base.CompositeObjects.Tier1 GetNewTier1FromDataRow(DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            var ret = new Telbevex.Base.CompositeObjects.Tier1
            {
                rel0 = ERel.GetNewRelFromDataRow(dr, "r0"),
                o1 = EObj.GetNewObjFromDataRow(conn,dr, "o1")
            };

            var o = EDataTable.GetValue(dr, "HasChildren");
            if (o == null || (int)o < 1)
            {
                ret.hasChildren = false;
            }
            else
            {
                ret.hasChildren = true;
            }
            return ret;
        }

        /// <summary>
        /// Called on any Tier2 instance to pick this overload; a new Tier2 is returned and the
        /// receiver is left unchanged.
        /// </summary>
        public static Telbevex.Base.CompositeObjects.Tier2 GetNewTierFromDataRow(this Telbevex.Base.CompositeObjects.Tier2 oPlaceholder,DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            return new Telbevex.Base.CompositeObjects.Tier2()
            {
                o1 = EObj.GetNewObjFromDataRow(conn,dr, "o1"),
                o2 = EObj.GetNewObjFromDataRow(conn,dr, "o2"),
                rel0 = ERel.GetNewRelFromDataRow(dr, "r0"),
                rel1 = ERel.GetNewRelFromDataRow(dr, "r1"),
            };
        }

        /// <summary>
        /// Same pattern with three objects and relations r0 to r2.
        /// </summary>
        public static Telbevex.Base.CompositeObjects.Tier3 GetNewTierFromDataRow(this Telbevex.Base.CompositeObjects.Tier3 oPlaceholder, DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            return new Telbevex.Base.CompositeObjects.Tier3()
            {
                o1 = EObj.GetNewObjFromDataRow(conn, dr, "o1"),
                o2 = EObj.GetNewObjFromDataRow(conn, dr, "o2"),
                o3 = EObj.GetNewObjFromDataRow(conn, dr, "o3"),
                rel0 = ERel.GetNewRelFromDataRow(dr, "r0"),
                rel1 = ERel.GetNewRelFromDataRow(dr, "r1"),
                rel2 = ERel.GetNewRelFromDataRow(dr, "r2"),
            };
        }

        /// <summary>
        /// Same pattern with four objects and relations r0 to r3.
        /// </summary>
        public static Telbevex.Base.CompositeObjects.Tier4 GetNewTierFromDataRow(this Telbevex.Base.CompositeObjects.Tier4 oPlaceholder, DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            return new Telbevex.Base.CompositeObjects.Tier4()
            {
                o1 = EObj.GetNewObjFromDataRow(conn, dr, "o1"),
                o2 = EObj.GetNewObjFromDataRow(conn, dr, "o2"),
                o3 = EObj.GetNewObjFromDataRow(conn, dr, "o3"),
                o4 = EObj.GetNewObjFromDataRow(conn, dr, "o4"),
                rel0 = ERel.GetNewRelFromDataRow(dr, "r0"),
                rel1 = ERel.GetNewRelFromDataRow(dr, "r1"),
                rel2 = ERel.GetNewRelFromDataRow(dr, "r2"),
                rel3 = ERel.GetNewRelFromDataRow(dr, "r3"),
            };
        }

        /// <summary>
        /// Overwrites all six members of the given Tier3 in place instead of returning a new one;
        /// the row needs prefixes o1 to o3 and r0 to r2.
        /// </summary>
        public static void LoadTierFromDataRow(this Telbevex.Base.CompositeObjects.Tier3 t,DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            t.o1 = EObj.GetNewObjFromDataRow(conn, dr, "o1");
            t.o2 = EObj.GetNewObjFromDataRow(conn, dr, "o2");
            t.o3 = EObj.GetNewObjFromDataRow(conn, dr, "o3");
            t.rel0 = ERel.GetNewRelFromDataRow(dr, "r0");
            t.rel1 = ERel.GetNewRelFromDataRow(dr, "r1");
            t.rel2 = ERel.GetNewRelFromDataRow(dr, "r2");
        }

        /// <summary>
        /// Fills all ten members in place; the row must carry prefixes o1 to o5 and r0 to r4.
        /// </summary>
        public static void LoadTierFromDataRow(this Telbevex.Base.CompositeObjects.Tier5 t, DbConn conn, DataRow dr)
        {
            var innerObj = new Telbevex.Base.Objects.Obj();
            t.o1 = EObj.GetNewObjFromDataRow(conn, dr, "o1");
            t.o2 = EObj.GetNewObjFromDataRow(conn, dr, "o2");
            t.o3 = EObj.GetNewObjFromDataRow(conn, dr, "o3");
            t.o4 = EObj.GetNewObjFromDataRow(conn, dr, "o4");
            t.o5 = EObj.GetNewObjFromDataRow(conn, dr, "o5");
            t.rel0 = ERel.GetNewRelFromDataRow(dr, "r0");
            t.rel1 = ERel.GetNewRelFromDataRow(dr, "r1");
            t.rel2 = ERel.GetNewRelFromDataRow(dr, "r2");
            t.rel3 = ERel.GetNewRelFromDataRow(dr, "r3");
            t.rel4 = ERel.GetNewRelFromDataRow(dr, "r4");
        }

        /// <summary>
        /// Does nothing when there is no WorldMatch; otherwise replaces DadWrapper with one built
        /// from the match's rtB and the project id, passing null as the last argument.
        /// </summary>
        public static void LoadExternalWrapper(this Telbevex.Base.CompositeObjects.ActivityFullyLoaded afl, DbConn dbDAD,int proj_id)
        {
            if (afl.WorldMatch == null) return;
            afl.DadWrapper = 
                Telbevex.Ext.ADO.DADInterop.Obj.PopulateSimObjectWrapper(dbDAD, afl.WorldMatch.rtB,proj_id,null);
        }
    }
}
