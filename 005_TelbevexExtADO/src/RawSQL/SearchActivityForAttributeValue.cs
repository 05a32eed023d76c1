/*
 * Finds the idO values of tblDat rows that match both the attribute and the value and whose idP
 * equals rs_id, keeping only rows linked through tblRel with the ActivityRuleset_ActivityInstance
 * relation type.
 */
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Telbevex.Ext.ADO.RawSQL
{
    public static class SearchActivityForAttributeValue
    {
        public static List<int> Go(DbConn dbAE, int rs_id, int attrib_id, string value)
        {
            string sql = $@"select idO 
from tblDat da1
inner join tblRel rs_ai on rs_ai.idC = da1.idO 
   and rs_ai.rtA = {(int)Telbevex.Base.Rel.RelTypes.ActivityRuleset_ActivityInstance} 
where idA = {attrib_id} and v = '{value.ReturnSQLString()}' and idP = {rs_id}";

            var dt = dbAE.ExDt(sql);
            var ret_A = new List<int>();

            foreach (DataRow r in dt.Rows)
            {
                // The cast needs idO to come back as an int, and no matching rows give an empty
                // list.
                ret_A.Add((int)r["idO"]);
            }

            return ret_A;
        }
    }
}
