/*
 * Static helpers that resolve what a ruleset links to: its execution team, sign-off teams,
 * template and the external objects it applies to. Each lookup builds a relationship pattern with
 * the ruleset as parent, fetches matches through ERel, and loads each child through EObj or, for
 * external objects, the DAD interop. Row mapping and a stored-procedure refresh of the ruleset
 * pivot table complete the set.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.DADInterop;
using Telbevex.Ext.ADO.SP;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Extensions
{
	public static class EActivityRuleset
	{
		/// <summary>
		/// Gets the Execution Team assigned to this Ruleset
		/// </summary>
		/// <param name="dbAE"></param>
		/// <param name="ruleset_id"></param>
		/// <returns></returns>
		public static Team GetExecutionTeam(DbConn dbAE, int ruleset_id)
        {
            // Exactly one ForCompletion team must be linked; none or several give null.
            Rel_ActivityRuleset_Teams rel_teams = new Rel_ActivityRuleset_Teams() { idP = ruleset_id, rtB = Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion};
            List<Rel> rels = ERel.GetMatches_backendOnly(rel_teams, dbAE);
            if (rels.Count == 1)
            {
                return (Team)EObj.GetNewObj(dbAE, rels[0].idC);
            }
            return null;
        }

		/// <summary>
		/// Gets a list of Signoff Teams assigned to this Ruleset
		/// </summary>
		/// <param name="dbAE"></param>
		/// <param name="ruleset_id"></param>
		/// <returns></returns>
		public static List<Team> GetSignoffTeams(DbConn dbAE, int ruleset_id)
        {
            Rel_ActivityRuleset_Teams rel_teams = new Rel_ActivityRuleset_Teams() { idP = ruleset_id, rtB = Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking };
            List<Rel> rels = ERel.GetMatches_backendOnly(rel_teams, dbAE);
            List<Team> ret = new List<Team>();

            // With no ForChecking links the result is null rather than an empty list, so callers
            // must check for null.
            if (rels.Count == 0)
                return null;
            else
            {
                foreach(Rel rel in rels)
                {
                    ret.Add((Team)EObj.GetNewObj(dbAE, rel.idC));
                }
            }

            return ret;
        }
		public static ActivityTemplate GetTemplate(DbConn dbAE, int ruleset_id)
		{
			Rel_ActivityRuleset_ActivityTemplate rel = new Rel_ActivityRuleset_ActivityTemplate() { idP = ruleset_id };
			List<Rel> rels = ERel.GetMatches_backendOnly(rel, dbAE);
			// Only a single template link is accepted; otherwise null is returned.
			if (rels.Count == 1)
			{
				ActivityTemplate o = (ActivityTemplate)EObj.GetNewObj(dbAE, rels[0].idC);
                if (o != null)
				    o.E = ruleset_id;

				return o;
			}
			return null;
		}
		public static ActivityRuleset GetNewObj(DataRow dr, string prefix = "")
        {
            ActivityRuleset ret = (ActivityRuleset)EObj.GetNewObjFromDataRow(null, dr, prefix);
            EObj.PopulateSystemDataRecs_with_idD(ret, dr);
            return ret;
        }

        /// <summary>
        /// Step 2 of loading a ruleset: populates Applies To Objects
        /// </summary>
        /// <param name="dbAE">DB connection.</param>
        /// <param name="dbDAD">DB connection.</param>
        /// <param name="rs">The ruleset.</param>
        /// <param name="proj">The project.</param>
        /// <returns>A list of external objects that apply to this ruleset.</returns>
        public static async Task<List<XObj>> GetAppliesTo(DbConn dbAE, DbConn dbDAD, ActivityRuleset rs, Project proj)
        {
            Rel_ActivityRuleset_AppliesToWorldObj rel = new Rel_ActivityRuleset_AppliesToWorldObj() { idP = rs.id };
            List<Rel> rels = ERel.GetMatches_backendOnly(rel, dbAE);

            List<XObj> ret = new List<XObj>();

            // Each link stores the external object id in idE; it is resolved in the DAD database
            // within the project, and ids that resolve to null are skipped.
            foreach (Rel_ActivityRuleset_AppliesToWorldObj r in rels)
            {
                XObj xo = DADInterop.Obj.GetNewObj(dbDAD, r.idE, proj.id);
                if (xo != null)
                    ret.Add(xo);

			}

			return ret;
        }
        public static void UpdateRulesetsPivotTable(DbConn dbAE)
        {
            // The pivot table is rebuilt entirely by spUpdateRulesets.
            spUpdateRulesets.Go(dbAE);
        }
    }
}
