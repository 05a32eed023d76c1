/*
 * Exports the activity rulesets under a selected parent. Each row of spExportActivityRulesets
 * holds the parent name in column 0, then a ruleset and a template. These are read from the same
 * row by means of the "rs" and "te" arguments. Each template's attributes are then loaded with a
 * separate query.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.Extensions;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telbevex.Base.Objects.Dad;

namespace Telbevex.Ext.ADO.SP
{
    public static class spExportActivityRulesets
    {
        public static async Task<List<Tuple3_StringActivityRulesetActivityTemplate>> Go(DbConn dbAE, int selectedParent_id)
        {
            List<Tuple3_StringActivityRulesetActivityTemplate> list = new List<Tuple3_StringActivityRulesetActivityTemplate>();
            string sql = "exec spExportActivityRulesets " + selectedParent_id;
            DataTable dt = dbAE.ExDt(sql);
            foreach (DataRow dr in dt.Rows)
            {
                string parentName = (string)dr[0];
                ActivityRuleset ruleset = EActivityRuleset.GetNewObj(dr, "rs");
                ActivityTemplate template = EActivityTemplate.GetNewObj(dr,"te");
                // Runs one extra query per exported row, so n rulesets mean n + 1 database calls
                // in all.
                template.TemplateAtts = EObj.GetDataAtts(dbAE, template.id, (int)Telbevex.Base.Rel.RelTypes.ActivityTemplate_Attribute, (int)DataAtt.Category.ActivityTemplate);
                list.Add(new Tuple3_StringActivityRulesetActivityTemplate(parentName, ruleset, template));
            }
            return list;
        }
    }
}
