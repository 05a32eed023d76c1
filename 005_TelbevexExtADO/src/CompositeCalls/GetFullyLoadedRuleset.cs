/*
 * Loads an ActivityRuleset together with its system attributes, execution team, signoff teams and
 * template in one fixed sequence of database calls on the same connection. Before each step it
 * adds a line to callInfo.msgs, so the last message shows which step was running if a later call
 * throws. The template part runs only when a template is found; it then gets its own system
 * attributes and its template attributes. callInfo is used without a null check, so callers must
 * supply one.
 */
using System.Data.SqlClient;
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO;
using Telbevex.Base.Objects.Dad;
using Newtonsoft.Json.Linq;
using Telbevex.Base.CompositeObjects.Tuples;
using System.Net.Http;

namespace Telbevex.Ext.ADO.CompositeCalls
{
    public static class GetFullyLoadedRuleset
    {
        public static ActivityRuleset Go(DbConn dbAE, TrafficRouterCallInfo callInfo, int ruleset_id)
        {
            callInfo.msgs.Add($"Loading ruleset obj {ruleset_id}");
            // The cast throws InvalidCastException if the object stored under ruleset_id is not an
            // ActivityRuleset.
            ActivityRuleset ruleset = (ActivityRuleset)EObj.GetNewObj(dbAE, ruleset_id);

            callInfo.msgs.Add($"Loading SystemAtts for ruleset {ruleset_id}");
            EObj.LoadAndPopulateSystemDataRecs_backendOnly(ruleset, dbAE);

            callInfo.msgs.Add($"Loading ExecutionTeam for ruleset {ruleset_id}");
            ruleset.ExecutionTeam = EActivityRuleset.GetExecutionTeam(dbAE, ruleset.id);

            callInfo.msgs.Add($"Loading SignoffTeams for ruleset {ruleset_id}");
            ruleset.SignoffTeams = EActivityRuleset.GetSignoffTeams(dbAE, ruleset.id);

            callInfo.msgs.Add($"Loading Template for ruleset {ruleset_id}");
            ruleset.Template = EActivityRuleset.GetTemplate(dbAE, ruleset_id);
            // A ruleset with no template comes back with Template null and skips the two template
            // loads below.
            if (ruleset.Template != null)
            {
                callInfo.msgs.Add($"Loading Template.SystemAtts for template {ruleset.Template.id}");
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(ruleset.Template, dbAE);
                callInfo.msgs.Add($"Loading Template.TemplateAtts for template {ruleset.Template.id}");
                ruleset.Template.TemplateAtts = EObj.GetDataAtts(dbAE, ruleset.Template.id, (int)Telbevex.Base.Rel.RelTypes.ActivityTemplate_Attribute, (int)DataAtt.Category.ActivityTemplate);
            }

            return ruleset;
        }
    }
}
