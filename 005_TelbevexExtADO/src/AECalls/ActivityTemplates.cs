using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.SP;

namespace Telbevex.Ext.ADO.AECalls
{
    public static class ActivityTemplates
    {
        // Stored attribute ids of the ruleset's Verb and Scope Description system attributes.
        private static readonly int RulesetVerbAttId = new ActivityRuleset().SystemAtts[(int)ActivityRuleset.SysAttIdx.Verb].id;
        private static readonly int RulesetScopeAttId = new ActivityRuleset().SystemAtts[(int)ActivityRuleset.SysAttIdx.ScopeDescription].id;

        public static List<ActivityTemplate> GetAvailableAdhocTemplates_ForProject(DbConn dbAE)
        {
            // The template's d comes from the ruleset (rs.d), and its e carries the ruleset id.
            var sql =
                @" select ate.id [o3id], ate.a [o3a], ate.b [o3b], ate.c [o3c], rs.d [o3d], rs.id [o3e],
 verb.v [o3verb], scope.v [o3scope]
 from tblObj rs
 inner join tblRel rs_at on rs.id = rs_at.idP and rs_at.rtA = " + (int)RelTypes.ActivityRuleset_ActivityTemplate + @"
 inner join tblObj ate on rs_at.idC = ate.id
 left join tblDat verb on verb.idO = rs.id and verb.idA = " + RulesetVerbAttId + @"
 left join tblDat scope on scope.idO = rs.id and scope.idA = " + RulesetScopeAttId + @"
 where rs.b = " + (int)ActivityRuleset.Category.AdHoc + @"
 order by rs.d";

            var dt = dbAE.ExDt(sql);
            // Returns null when nothing is found, unlike the team variant, which returns an empty
            // list.
            if (dt == null || dt.Rows.Count == 0)
                return null;

            List<ActivityTemplate> Imposters = new List<ActivityTemplate>();
            foreach (DataRow row in dt.Rows)
            {
                var cat = (ActivityTemplate)row.GetNewObjFromDataRow("o3");
                // Verb/Scope are data rows (tblDat) on the ruleset, not real columns of
                // tblObj, so the generic Get*FromDataRow path above can't materialize
                // them.
                cat.RaiseVerb = row["o3verb"] as string;
                cat.RaiseDescription = row["o3scope"] as string;
                // Every template is fully loaded. This costs extra queries per row.
                cat.LoadAndPopulateSystemDataRecs_backendOnly(dbAE);
                cat.TemplateAtts = EObj.GetDataAtts(dbAE, cat.id, (int)RelTypes.ActivityTemplate_Attribute, (int)DataAtt.Category.ActivityTemplate);
                EDat.PopulateBlobIds(dbAE, cat.TemplateAtts);
                Imposters.Add(cat);
            }
            return Imposters;
        }

        /// <summary>
        /// Returns the ad-hoc activity rulesets (adHocType = <see cref="ActivityRuleset.Category.AdHoc"/>) that a team can run, i.e. have a
        /// rel_rulesetTeam (31) row linking the ruleset to the team, plus each ruleset's underlying template activity (rel_template = 29).
        ///
        /// The team link lives on the ruleset's rel_rulesetTeam (31) rel row, NOT on the template activity.
        ///
        /// Reference: <seealso cref="GetAvailableAdhocTemplates_ForProject(DbConn)"/>.
        /// </summary>
        /// <param name="dbAE">AE db connection.</param>
        /// <param name="teamTelbevex_id">The calling team's id.</param>
        /// <param name="fullLoad">Also load system data records, template attributes and blob ids.</param>
        /// <returns>
        /// The team's ad-hoc templates (the ruleset's underlying template activity), with RaiseVerb/RaiseDescription populated, or an empty list.
        /// </returns>
        public static List<ActivityTemplate> GetAvailableAdhocTemplates_ForTeam(DbConn dbAE, int teamTelbevex_id, bool fullLoad)
        {
            var result = new List<ActivityTemplate>();
            // "distinct" collapses duplicates when a ruleset is linked to the same team more than
            // once.
            var sql = $@"
select distinct template.id [o3id], template.a [o3a], template.b [o3b], template.c [o3c], rs.d [o3d], rs.id [o3e],
    verb.v [o3verb], scope.v [o3scope]
from tblObj rs
    inner join tblRel rs_team on rs.id = rs_team.idP AND rs_team.rtA = {(int)RelTypes.ActivityRuleset_Teams}
    inner join tblObj team on team.id = rs_team.idC
    inner join tblRel rs_template on rs.id = rs_template.idP AND rs_template.rtA = {(int)RelTypes.ActivityRuleset_ActivityTemplate}
    inner join tblObj template on template.id = rs_template.idC
    left join tblDat verb on verb.idO = rs.id and verb.idA = {RulesetVerbAttId}
    left join tblDat scope on scope.idO = rs.id and scope.idA = {RulesetScopeAttId}
where rs.a = {(int)ObjTypes.ActivityRuleset}
    and rs.b = {(int)ActivityRuleset.Category.AdHoc}
    and team.c = {teamTelbevex_id}
    and rs_team.rtB = {(int)Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion}
";
            var dt = dbAE.ExDt(sql);
            if (dt == null || dt.Rows.Count == 0)
                return result;

            foreach (DataRow row in dt.Rows)
            {
                var template = (ActivityTemplate)row.GetNewObjFromDataRow("o3");
                // Verb/Scope are data rows (tblDat) on the ruleset, not columns of tblObj — the generic Get*FromDataRow path can't materialize them
                // (same reason GetAvailableAdhocTemplates_ForProject above sets these two explicitly).
                template.RaiseVerb = row["o3verb"] as string;
                template.RaiseDescription = row["o3scope"] as string;
                // When fullLoad is false, each row costs no extra queries, and the template
                // attributes stay unset.
                if (fullLoad)
                {
                    template.LoadAndPopulateSystemDataRecs_backendOnly(dbAE);
                    template.TemplateAtts = EObj.GetDataAtts(dbAE, template.id, (int)RelTypes.ActivityTemplate_Attribute,
                        (int)DataAtt.Category.ActivityTemplate);
                    EDat.PopulateBlobIds(dbAE, template.TemplateAtts);
                }
                result.Add(template);
            }
            return result;
        }
    }
}
