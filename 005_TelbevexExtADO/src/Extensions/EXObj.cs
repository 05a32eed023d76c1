/*
 * Lists the activity instances linked to one world object, ordered by where their rulesets sit in
 * the ruleset view folders.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EXObj
    {
        public static async System.Threading.Tasks.Task<List<ActivityInstance>> GetMyActivitiesAsync(DbConn dbAE, int xo_id)
        {
            var aiList = new List<ActivityInstance>();

            // The world object id is matched against rtB of the link, not idC. The inner joins
            // drop activities whose ruleset has no RulesetViewFolders link, and parent_rs.Seq sets
            // the order of the result.
            string q = $@"select distinct * from tblObj ai
inner join tblRel ai_xo on ai_xo.idP = ai.id and ai_xo.rtA = {(int)RelTypes.ActivityInstance_WorldObj} and ai_xo.rtB = {xo_id}
inner join tblRel rs_ai on ai_xo.idP = rs_ai.idC and rs_ai.rtA = {(int)RelTypes.ActivityRuleset_ActivityInstance}  
inner join tblObj rs on rs_ai.idP = rs.id -- and rs.B in (1,5,4,2)
inner join tblRel parent_rs on parent_rs.idC = rs.id and parent_rs.rtA = {(int)RelTypes.RulesetViewFolders} 
order by parent_rs.Seq;";

            DataTable dt = dbAE.ExDt(q);
            foreach (DataRow r in dt.Rows)
            {
                aiList.Add((ActivityInstance)EObj.GetNewObjFromDataRow(null, r));
            }

            return aiList;
        }
    }
}
