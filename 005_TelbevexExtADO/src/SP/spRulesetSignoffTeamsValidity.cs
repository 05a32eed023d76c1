/*
 * Turns each row from the ruleset signoff teams validity procedure into a typed row. Each row
 * holds a team relation, the activity name and id, the current state and a pass flag.
 */
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System.Collections.Generic;
using System.Data;

namespace Telbevex.Ext.ADO.SP
{
    public static class spRulesetSignoffTeamsValidity
    { 
        public static List<spTeamsValidity_Row> Go(DbConn dbAE, int rs_id)
        {
            var ret_A    = new List<spTeamsValidity_Row>();
            string sql = $"exec spRulesetSignoffTeamsValidity {rs_id}";
            DataTable dt = dbAE.ExDt(sql);

            // No rows give an empty list, not null.
            foreach (DataRow dr in dt.Rows)
            {
                var item = new spTeamsValidity_Row();
                // The cast throws if the helper returns a relation of another type.
                item.team_ai    = (Rel_Team_ActivityInstance)dr.GetNewRelFromDataRow("");
                item.Activity_D = dr.GetStringFromDataRow("Activity_D");
                item.Activity_id= dr.GetIntFromDataRow("Activity_id");
                item.CurrState  = dr.GetIntFromDataRow("CurrState");
                item.ExecPassed = dr.GetBoolFromDataRow("ExecPassed");
                ret_A.Add(item);
            }

            return ret_A;
        }
    }
}
