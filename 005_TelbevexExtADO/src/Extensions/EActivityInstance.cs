/*
 * Static extension helpers that read and write activity instances through a DbConn. They build SQL
 * text or relationship match objects, run them through ExDt/ExNq or the ERel/EObj helpers, and map
 * the returned rows into ActivityInstance, DataRec, User and view-model objects. Creating an
 * activity runs a stored procedure, finds the template through the ruleset relationship, refreshes
 * template attributes and attaches clones of them to the new instance. The assignment methods
 * delete the matching relationships before adding new ones, so only the latest allocation remains.
 * Several lookups catch exceptions and return null or 0, so callers must treat those values as
 * "not found".
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Ext.ADO.Api;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.DADInterop;
using Telbevex.Ext.ADO.SP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EActivityInstance
    {
        // To assist identifying when there are multiple Work Package allocations for an activity (and therefore, potentially, when an activity ref date may change times)
        public static void AppendWorkPackageData(this ActivityInstance ai, List<DataRow> drs)
        {
			// The first row seeds every field, including the execution team; later rows only merge
			// dates, so the team always comes from the first row in the caller's order.
			bool first = true;

			// We are loading data from multiple work packages associated with one activity instance
			// Accumulate for min date if needed
			foreach (DataRow dr in drs)
            {
				if (first)
                {
                    first = false;
                    ai.DueDate_planned = dr["DueDate_planned"] as long?;
                    ai.FinishDate_planned = dr["FinishDate_planned"] as long?;
                    ai.FinishDate_actual = dr["FinishDate_actual"] as long?;
                    ai.StartDate_planned = dr["StartDate_planned"] as long?;
                    // Empty date columns read as null; each date column is expected to be a
                    // bigint in the row.
                    ai.Execution_teamTelbevex_id = (dr["Execution_teamTelbevex_id"] == DBNull.Value) ? (int?)null : (int)dr["Execution_teamTelbevex_id"];
                }
                else
                {
                    // Later rows are read the same way and are merged by the rules below, not
                    // copied wholesale.
                    long? DueDate_planned = dr["DueDate_planned"] as long?;
                    long? FinishDate_planned = dr["FinishDate_planned"] as long?;
                    long? FinishDate_actual = dr["FinishDate_actual"] as long?;
                    long? StartDate_planned = dr["StartDate_planned"] as long?;

                    // The due date keeps the earliest non-null value: with a stored 500, a row
                    // with 400 replaces it and a row with 600 is ignored.
                    if (DueDate_planned != null && (ai.DueDate_planned == null || DueDate_planned < ai.DueDate_planned))
						ai.DueDate_planned = DueDate_planned;

					// Both finish dates take the last non-null value in row order rather than a
					// minimum or maximum: rows of 700 then 650 leave 650, and rows of 700 then
					// null leave 700.
					if (FinishDate_planned != null)
						ai.FinishDate_planned = FinishDate_planned;

					if (FinishDate_actual != null)
						ai.FinishDate_actual = FinishDate_actual;

					// The start date keeps the latest non-null value: with a stored 100, a row
					// with 150 replaces it and a row with 90 is ignored.
					if (StartDate_planned != null && (ai.StartDate_planned == null || StartDate_planned > ai.StartDate_planned))
						ai.StartDate_planned = StartDate_planned;
                }
			}
		}
        /// <summary>
        /// Loads every planning row for this activity and merges it through AppendWorkPackageData;
        /// if there are no rows, the loop never runs and the existing dates and team stay as they
        /// were.
        /// </summary>
        public static void LoadAndAppendWorkPackageData(this ActivityInstance ai, DbConn dbAE)
        {
            // The sort order matters: the first row by Ruleset_Seq then wp_category supplies the
            // execution team, and the last non-null row supplies the finish dates.
            string sql = "select * from tblActivityPlanning where ai_id = " + ai.id.ToString() + " order by Ruleset_Seq, wp_category";
            DataTable dt = dbAE.ExDt(sql);

            // The DataRowCollection is copied into a List because AppendWorkPackageData takes
            // List<DataRow>.
            List<DataRow> drs = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
                drs.Add(dr);

            ai.AppendWorkPackageData(drs);
        }

        /// <summary>
        /// Exactly one row must match; both zero rows and duplicate rows throw.
        /// </summary>
        public static ActivityInstance GetNewObj(DbConn conn, int id)
        {
            string sql = $"select * from vwActivityInstances where id = {id}";
            DataTable dt = conn.ExDt(sql);
            if (dt.Rows.Count != 1)
                throw new Exception($"Activity not found in database ({id}).");

            return EActivityInstance.GetNewObj(dt.Rows[0] as DataRow);
        }
        /// <summary>
        /// Builds the object from the row through EObj with a null first argument, then fills its
        /// system data records from the same row. Every path in this class that creates an instance
        /// from a row uses this method.
        /// </summary>
        public static ActivityInstance GetNewObj(DataRow dr)
        {
            ActivityInstance ai = (ActivityInstance)EObj.GetNewObjFromDataRow(null, dr);
            EObj.PopulateSystemDataRecs_with_idD(ai, dr);
            return ai;
        }

        /// <summary>
        /// The query uses IN, so a repeated id returns its row only once, e.g. ids [4, 4, 9] yield
        /// two instances. No ORDER BY is given, so the result follows the database's row order, not
        /// the order of ids.
        /// </summary>
        public static List<ActivityInstance> GetActivities(DbConn dbAE, List<int> ids)
        {
			string sql = $"select * from vwActivityInstances where id in (" + string.Join(",", ids) + ")";
			DataTable dt = dbAE.ExDt(sql);

			// No match gives null rather than an empty list, so callers must check for null.
			if (dt == null || dt.Rows.Count == 0)
				return null;

            List<ActivityInstance> ais = new List<ActivityInstance>();

            foreach (DataRow dr in dt.Rows)
            {
				ActivityInstance ai = GetNewObj(dr);
                ais.Add(ai);
			}

			return ais;
		}

		/// <summary>
		/// Creation runs spCreateActivity and then looks up the template through the ruleset
		/// relationship of the new id. Next it refreshes template attributes with
		/// spUpdateTemplateAtts and, only when dbDAD is given, populates external special
		/// attributes. Last it attaches the template's attributes to the returned instance.
		/// </summary>
		public static ActivityInstance CreateActivityInstanceFromRuleset_Step1(
            DbConn dbAE,
            GenericParams dadParams,
            ActivityInstance.State state,
            int ruleset_id,
            int ruleset_b,
            string desc_including_verb,
            int xo_id,
            string desc_excluding_verb,
            int proj_id = 0,
            DbConn dbDAD = null)
        {
			// The two descriptions go through Module1.ReturnSQLString because they sit inside
			// quoted literals; the state enum is sent as its integer value and the user id comes
			// from the connection.
			string sql = $@"exec spCreateActivity '{Module1.ReturnSQLString(desc_including_verb)}', {(int)state}, {ruleset_b}, {ruleset_id}, {dbAE.User.id}, {xo_id}, '{Module1.ReturnSQLString(desc_excluding_verb)}'";
			DataTable dt1 = dbAE.ExDt(sql);
			// The procedure's first result row is mapped as the newly created activity.
			ActivityInstance ai = GetNewObj(dt1.Rows[0]);

            ActivityTemplate template = GetMyTemplate(dbAE, ai.id);
            spUpdateTemplateAtts.Go(dbAE, template.id, dbAE.User.id, ai.id, true, dadParams);
            // GetAwaiter().GetResult() blocks until the external population finishes and rethrows
            // its exception directly rather than wrapped in an AggregateException.
            if (dbDAD != null)
                ExternalSpecialAttributePopulator.PopulateForActivity(dbAE, dbDAD, proj_id, dbAE.User.id, ai.id).GetAwaiter().GetResult();

            // Passing null activity data means no stored records are matched, so the list holds
            // plain clones of the template's attributes.
            List<DataAtt> das =
                EActivityInstance.LoadExistingTemplateDataRecs_Step2(null, template);
            ai.InstanceAtts = das;
            return ai;
        }

        /// <summary>
        /// Relinks an activity to an external world object. An existing activity first loses its
        /// old link. Then the activity is renamed if the derived name differs. A link is added only
        /// for a positive id with a description; for an existing activity a rename event is
        /// recorded as well. Finally the template attributes are refreshed. Without a valid object
        /// the activity ends up unlinked.
        /// </summary>
        public static void UpdateExternalObject(DbConn dbAE, GenericParams dadParams, int user_id, string ruleset_verb, int ai_id, int ai_C, string ai_D, int xo_id, string xo_D, string xo_custom, int teamAE_id, bool isNewActivity, int proj_id = 0, DbConn dbDAD = null)
        {
            // The same object serves first as the delete pattern, with the activity as parent, and
            // later, once rtB holds the external object id, as the row to add; GetMySimObject
            // reads that rtB back.
            Rel_ActivityInstance_WorldObj rel = new Rel_ActivityInstance_WorldObj()
            {
                idP = ai_id,
                idC = 0
            };

            // Remove an existing link to an external object if one exists
            if (!isNewActivity)
                ERel.DeleteMatches(dbAE, rel);

            // The new name is built from the verb, the external object's description and the
            // custom text, then escaped; UpdateD runs only when it differs from ai_D.
            string new_ai_d = Module1.ReturnSQLString(ActivityInstance.GetAdhocName(ruleset_verb, xo_D, xo_custom));
            if (ai_D != new_ai_d)
                EObj.UpdateD(dbAE, ai_id, ai_D, new_ai_d);

            if (xo_D != null && xo_id > 0)
            {
                rel.rtB = xo_id;
                ERel.Add_backendOnly(rel, dbAE, dbAE.User.id);

                if (!isNewActivity)
                {
                    // Only existing activities get an event, and it is tied to the activity
                    // through its own relationship so the rename appears in the activity's
                    // history.
                    UserDrivenEvent ude = EUserDrivenEvent.CreateUserDrivenEventInstance(dbAE, user_id, UserDrivenEvent.Category.UserRenamed, teamAE_id, ai_C, ai_C, $"Activity linked to SIM object and renamed to '{new_ai_d}'.", "");

                    Rel_ActivityInstance_UserDrivenEvent rel_ude = new Rel_ActivityInstance_UserDrivenEvent()
                    {
                        idP = ai_id,
                        idC = ude.id,
                    };
                    ERel.Add_backendOnly(rel_ude, dbAE, dbAE.User.id);
                }

                // Goal is to repopulate empty fields only across the activity's attributes
                // Existing attribute entries should only be updated if a field in the attribute was NULL and is now populated from the newly linked external object
                try
                {
                    // Any exception during this refresh is caught and discarded, so the link,
                    // rename and event already written stay in place even if the refresh fails.
                    ActivityTemplate template = EActivityInstance.GetMyTemplate(dbAE, ai_id);
                    spUpdateTemplateAtts.Go(dbAE, template.id, dbAE.User.id, ai_id, true, dadParams);
                    if (dbDAD != null)
                        ExternalSpecialAttributePopulator.PopulateForActivity(dbAE, dbDAD, proj_id, dbAE.User.id, ai_id).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Retires one team from an activity. It keeps the team relationship but marks it inactive,
        /// then deletes that team's user assignments and work package allocations for the activity,
        /// both matched on the activity id and on rtB equal to the team id.
        /// </summary>
        private static void UpdateParentAssignments_RemoveActivityFromTeam(DbConn dbAE, int ai_id, Rel_Team_ActivityInstance rel_team_ai)
        {
            int teamAE_id = rel_team_ai.idP;
            rel_team_ai.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_no_longer_assigned_to_this_team;    // Completed status used to mark Teams as removed
            ERel.UpdateRel_BCSeq_backendOnly(rel_team_ai, dbAE);

            // Note, we're not storing Teams in the rel_user_ai table (unlike the way we store WorkPackages)
            // So no need to query the rel_user_ai table, we're removing only those relationships where user's are assigned (not Teams)
            Rel_User_ActivityInstance r1 = new Rel_User_ActivityInstance()
            {
                idC = ai_id,
                rtB = teamAE_id
            };
            ERel.DeleteMatches(dbAE, r1);

            // Remove WorkPackage allocations
            Rel_WorkPackage_ActivityInstance r2 = new Rel_WorkPackage_ActivityInstance()
            {
                idC = ai_id,
                rtB = teamAE_id
            };
            ERel.DeleteMatches(dbAE, r2);
        }
        /// <summary>
        /// Makes teamAE_id the only team with ForCompletion. A matching relationship is reactivated
        /// as ForCompletion. Any other ForCompletion team is retired. Teams with other required
        /// actions are left alone. Example: with team 5 on ForCompletion, team 7 on ForChecking and
        /// teamAE_id 7, team 7 switches to ForCompletion, team 5 is retired and nothing is added. A
        /// teamAE_id of 0 or less retires every ForCompletion team and adds none.
        /// </summary>
        public static void UpdateParentAssignments_AllocateExecuteTeam(DbConn dbAE, int ai_id, int teamAE_id)
        {
            // Zero is rejected before any relationship is read or written.
            if (ai_id == 0)
                throw new ArgumentOutOfRangeException("Activity not specified.");

            // Update execution team
            List<Rel> rels;
            bool match_found = false;
            // This pattern is matched on the activity id alone and is later reused as the new row
            // when no match is found.
            Rel_Team_ActivityInstance rel_team_ai = new Rel_Team_ActivityInstance()
            {
                idC = ai_id
            };

            rels = ERel.GetMatches_backendOnly(rel_team_ai, dbAE);
            if (rels != null && rels.Count > 0)
            {
                // The foreach casts each Rel to Rel_Team_ActivityInstance, so a result of any
                // other type would raise InvalidCastException.
                foreach (Rel_Team_ActivityInstance rel1 in rels)
                {
                    if (teamAE_id > 0 && rel1.idP == teamAE_id)
                    {
                        rel1.rtB = Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion;
                        rel1.rtC = Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team; // status is a universal marker: it should mark rows with some status other than Deleted
                        ERel.UpdateRel_BCSeq_backendOnly(rel1, dbAE);
                        match_found = true;
                    }
                    else
                    {
                        if (rel1.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion)
                        {
                            UpdateParentAssignments_RemoveActivityFromTeam(dbAE, ai_id, rel1);
                        }
                    }
                }
            }

            // If no record links the current team and activity, create one
            if (!match_found && teamAE_id > 0)
            {
                // Reuses the pattern object, so the new row keeps idC as the activity and gains
                // the team as parent.
                rel_team_ai.idP = teamAE_id;
                rel_team_ai.rtB = Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion;
                rel_team_ai.rtC = Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team; // status is a universal marker: it should mark rows with some status other than Deleted
                ERel.Add_backendOnly(rel_team_ai, dbAE, dbAE.User.id);
            }
        }

        /// <summary>
        /// Returns the users linked to this activity under one team; the team id is stored in rtB
        /// of each user relationship, and an empty list means no members.
        /// </summary>
        public static List<User> GetAssignedTeamMembers(DbConn dbAE, int ai_id, int team_id)
        {
            List<User> ret = new List<User>();

			// Joins on o1.c rather than o1.id, so idP stores the user's Telbevex id; 503 and e = 0
			// narrow the rows to active user objects.
			string sql = $@"select o1.* from tblRel user_ai
inner join tblObj o1 on user_ai.idP = o1.c and o1.a = 503 and o1.e = 0 and user_ai.rtA = {(int)RelTypes.User_ActivityInstance} and user_ai.rtB = {team_id}
where user_ai.idC = {ai_id}";

			DataTable dt = dbAE.ExDt(sql);
            foreach (DataRow dr in dt.Rows)
            {
                // Every joined row is mapped through EObj and cast to User.
                User u = (User)EObj.GetNewObjFromDataRow(null, dr);
                ret.Add(u);
            }

            return ret;
        }

        /// <summary>
        /// Replaces a team's member list for one activity: for users 11 and 12 under team 5, a call
        /// with [12, 13] deletes both links and then adds 12 and 13. A null list only clears the
        /// links.
        /// </summary>
        public static void UpdateParentAssignments_AllocateTeamMembers(DbConn dbAE, int ai_id, int teamAE_id, List<int> userTelbevex_ids)
        {
            // This will remove all existing user assignments
            Rel_User_ActivityInstance rel_user_ai = new Rel_User_ActivityInstance()
            {
                rtB = teamAE_id
            };
            rel_user_ai.idC = ai_id;
            rel_user_ai.idP = 0;
            ERel.DeleteMatches(dbAE, rel_user_ai);

            if (userTelbevex_ids != null)
                foreach (int userTelbevex_id in userTelbevex_ids)
                {
                    // One object is reused for every insert; only idP changes between calls.
                    rel_user_ai.idP = userTelbevex_id;
                    ERel.Add_backendOnly(rel_user_ai, dbAE, dbAE.User.id);
                }
        }
        /// <summary>
        /// Loads the activity's stored values for template-category attributes, one DataRec per
        /// row; its result is meant to be passed to LoadExistingTemplateDataRecs_Step2 as
        /// activity_data.
        /// </summary>
        public static List<DataRec> LoadExistingTemplateDataRecs_Step1(DbConn dbAE, int ai_id)
        {
            DataRec dd;
            List<DataRec> das = new List<DataRec>();
            string sql = $@"select * from tblDat inner join tblObj Atts on Atts.id = idA where tblDat.idO = {ai_id} and Atts.e = {(int)DataAtt.Category.ActivityTemplate}";
            DataTable dt = dbAE.ExDt(sql);

            foreach (DataRow dr in dt.Rows)
            {
                dd = new DataRec();

                EDat.LoadFromDataRow_backendOnly(dd, dr);

                das.Add(dd);
            }
            return das;
        }
        /// <summary>
        /// Clones every template attribute in template order and attaches the first stored record
        /// whose idA equals the attribute id. For template attributes 40 and 41 and one record with
        /// idA 41, the clone of 41 gets that record and the clone of 40 keeps whatever Clone
        /// produced. A null template or null attribute list gives an empty list.
        /// </summary>
        public static List<DataAtt> LoadExistingTemplateDataRecs_Step2(List<DataRec> activity_data, ActivityTemplate loaded_template)
        {
            DataRec dd;
            List<DataAtt> das = new List<DataAtt>();

            if (loaded_template != null && loaded_template.TemplateAtts != null)
                foreach (DataAtt da in loaded_template.TemplateAtts)
                {
                    DataAtt new_da = da.Clone();

                    dd = activity_data?.FirstOrDefault(q => q.idA == da.id);
                    if (dd != null)
                        new_da.DataRec = dd;
                    
                    das.Add(new_da);
                }

            return das;
        }

        /// <summary>
        /// A null or empty id list returns an empty list without querying.
        /// </summary>
        public static List<DataSignoff_VM> GetDataSignOffs(DbConn dbAE, List<int> idDs)
        {
            List<DataSignoff_VM> o = new List<DataSignoff_VM>();

            if (idDs == null || idDs.Count == 0)
                return o;

            string sql = $"select * from tblDatSignoffs where idD in ({string.Join(", ", idDs)})";
            DataTable dt = dbAE.ExDt(sql);

            foreach (DataRow dr in dt.Rows)
            {
                // The direct casts require non-null idD, TeamAE_id and isApproved columns; a
                // DBNull value would throw InvalidCastException.
                o.Add(new DataSignoff_VM((int)dr["idD"], (int)dr["TeamAE_id"], (bool)dr["isApproved"]));
            }
            return o;
        }

        public static long? GetLastModifiedTicks(int ai_id, DbConn dbAE)
        {
			// A missing row gives null, which callers cannot tell apart from a stored null tick
			// value.
			string sql = $@"select * from vwLastModified2 where id = {ai_id}";
			DataTable dt = dbAE.ExDt(sql);

			if (dt == null || dt.Rows.Count == 0)
				return null;

			return Helpers.GetLongFromDataRow(dt.Rows[0], "LastModifiedTicks");
		}

        /// <summary>
        /// Gets the ruleset object assigned to an activity instance. Returns result NOT an explicit new object instance.
        /// </summary>
        /// <param name="dbAE">DB connection.</param>
        /// <param name="ai_id">The activity instance id</param>
        /// <returns>The ruleset object</returns>
        public static ActivityRuleset GetMyLoadedRuleset(DbConn dbAE, int ai_id)
        {
            // Any failure, including a parent that is not an ActivityRuleset, is caught and turned
            // into null, the same result as having no ruleset.
            try
            {
                Rel_ActivityRuleset_ActivityInstance rel = new Rel_ActivityRuleset_ActivityInstance() { idC = ai_id };
                Tier1 t1 = ERel.GetParent_backendOnly(rel, dbAE);
                if (t1 == null || t1.o1 == null)
                    return null;

                ActivityRuleset ret = (ActivityRuleset)t1.o1;
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(ret, dbAE);
                return ret;
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Gets my ruleset object (assigned to this activity through tbl Rel) along with the quals that are assigned to it.
        /// Returns result NOT as an explicit new object instance.
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="ai_id"></param>
        /// <returns></returns>
        public static Tuple<ActivityRuleset, Rel_ActivityRuleset_ActivityInstance> GetMyLoadedRulesetAndRel(DbConn dbAE, int ai_id)
        {
            try
            {
                Rel_ActivityRuleset_ActivityInstance rel = new Rel_ActivityRuleset_ActivityInstance() { idC = ai_id };
                Tier1 t1 = ERel.GetParent_backendOnly(rel, dbAE);
                if (t1 == null || t1.o1 == null)
                    return null;

                ActivityRuleset ret = (ActivityRuleset)t1.o1;
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(ret, dbAE);

				// QualificationRequirements is replaced only when qualification children exist,
				// and only children that are UserQualificationType objects are added; otherwise
				// the loaded value is left untouched.
				List<Tier1> t1s = ERel.GetChildMatches(dbAE, ret.id, new List<int> { (int)RelTypes.ActivityRuleset_UserQualificationType }, null, null);
                if (t1s != null && t1s.Count > 0)
                {
                    ret.QualificationRequirements = new List<UserQualificationType>();
                    foreach (Tier1 t1_child in t1s)
                    {
                        if (t1_child.o1 is UserQualificationType)
                            ret.QualificationRequirements.Add((UserQualificationType)t1_child.o1);
                    }
				}

				// The second item is the ruleset-to-activity relationship found by the parent
				// lookup, returned so callers can read its fields.
				return new Tuple<ActivityRuleset, Rel_ActivityRuleset_ActivityInstance>(ret, (Rel_ActivityRuleset_ActivityInstance)t1.rel0);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the rtB of the activity's only external object link, as written by
        /// UpdateExternalObject; no link, more than one link or an exception all give 0.
        /// </summary>
        public static int GetMySimObject(int ai_id, DbConn dbAE)
        {
            try
            {
                Rel_ActivityInstance_WorldObj rel = new Rel_ActivityInstance_WorldObj() { idP = ai_id };
                List<Rel> rels = ERel.GetMatches_backendOnly(rel, dbAE);
                if (rels.Count == 0)
                    return 0;
                if (rels.Count > 1)
                    return 0;
                else
                    return rels[0].rtB;

            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Resolves the ruleset that is parent of the activity, then its template children; exactly
        /// one template is required, otherwise, or on any exception, null is returned.
        /// </summary>
        public static ActivityTemplate GetMyTemplate(DbConn dbAE, int ai_id)
        {
            try
            {
                Rel_ActivityRuleset_ActivityInstance rel = new Rel_ActivityRuleset_ActivityInstance() { idC = ai_id};
                Tier1 t1 = ERel.GetParent_backendOnly(rel, dbAE);
                if (t1 == null || t1.o1 == null)
                    return null;

                ActivityRuleset ruleset = (ActivityRuleset)t1.o1;
                List<Tier1> t1s = ERel.GetChildMatches(dbAE, ruleset.id, new List<int> { (int)RelTypes.ActivityRuleset_ActivityTemplate }, null, null);
                if (t1s != null && t1s.Count == 1)
                {
                    return (ActivityTemplate)t1s[0].o1;
                }
                return null;
            }
            catch (Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the list of users who last modified tblDat for this ai
        /// </summary>
        /// <param name="dbAE"></param>
        /// <param name="ai_id"></param>
        /// <returns></returns>
        public static async Task<List<spGetWhoLastModifiedData_Row>> GetWhoLastModifiedMyDataAsync(DbConn dbAE, int ai_id)
        {
            // A zero id returns null without calling the procedure.
            if (ai_id == 0)
                return null;

            return await spGetWhoLastModifiedData.Go(dbAE, ai_id);
        }

        /// <summary>
        /// Reads the tag from the category object linked to the activity. Only the first
        /// relationship is used, which matches UpdateAssignments_AllocateUserCategory keeping a
        /// single link. Null comes back at any missing step: no link, no positive child id, no data
        /// row or a null value.
        /// </summary>
        public static string GetAssignedUserCategory(DbConn dbAE, int ai_id)
        {
            if (ai_id == 0)
                return null;

            // Get RelActivityInstanceUserCategory for this activity
            Rel_ActivityInstance_UserCategory r = new Rel_ActivityInstance_UserCategory();
            r.idP = ai_id;
            List<Rel> rels = ERel.GetMatches_backendOnly(r, dbAE);

            if (rels == null || rels.Count == 0)
                return null;

            // Get the category tag from the DataAtt
            Rel first_rel = rels[0];
            // idC holds the category object whose data row stores the tag; zero or below means
            // there is nothing to read.
            if (first_rel.idC <= 0)
                return null;

            // Cast Enums, because MSSQL doesn't support byte
            int T_Att_id =  (int)RelActivityInstanceUserCategoryExtended.SysAttId.CategoryTag;
            // Restricts the lookup to the object type that holds the category tag.
            int T_CategoryObjType = (int)ObjTypes.RelActivityInstanceUserCategoryExtended;

            string sql = $@"SELECT d.v FROM tblDat d 
                           INNER JOIN tblObj o ON o.id = d.idO AND o.a = {T_CategoryObjType}
                           WHERE d.idO = {first_rel.idC} AND d.idA = {T_Att_id}";
            DataTable dt = dbAE.ExDt(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The first row's value is cast to string, so the column must hold text.
                object val = dt.Rows[0]["v"];
                if (val != DBNull.Value && val != null)
                    return (string)val;
            }

            return null;
        }

        /// <summary>
        /// Clears every category link and its object. When categoryTag is null or empty, nothing
        /// more is done. Otherwise a new category object is created, the tag is written into its
        /// data, and the object is linked as the activity's only category.
        /// </summary>
        public static void UpdateAssignments_AllocateUserCategory(DbConn dbAE, int ai_id, string categoryTag, int user_id)
        {
            if (ai_id == 0)
                throw new ArgumentOutOfRangeException("Activity not specified.");

            Rel_ActivityInstance_UserCategory rel_existing = new Rel_ActivityInstance_UserCategory();
            rel_existing.idP = ai_id;
            List<Rel> rels_existing = ERel.GetMatches_backendOnly(rel_existing, dbAE);

            if (rels_existing != null && rels_existing.Count > 0)
            {
                foreach (Rel rel in rels_existing)
                {
                    // Check if it was a manual category (RelActivityInstanceUserCategoryExtended)
                    // If so, delete the object too
                    if (rel.idC > 0)
                    {
                        // The linked object is loaded and deleted before its relationship row, so
                        // both go for each existing link.
                        Telbevex.Base.Objects.Obj obj = EObj.GetNewObj(dbAE, rel.idC);
                        if (obj != null)
                        {
                            EObj.Delete(obj, dbAE);
                        }
                    }

                    // Delete the relationship
                    ERel.Delete(dbAE, user_id, rel.id);
                }
            }

            if (!string.IsNullOrEmpty(categoryTag))
            {
                RelActivityInstanceUserCategoryExtended rel_custom = new RelActivityInstanceUserCategoryExtended() { D = categoryTag };
                Tuple<int, List<DataAtt>> results = EObj.AddAndReturnIdAndSystemData_backendOnly(rel_custom, dbAE);
                rel_custom.id = results.Item1;
                rel_custom.SystemAtts = results.Item2;

                // Save the tag string into the new object's attribute
                DataAtt attTag = rel_custom.SystemAtts[0];
                // When the new object already has a data record for its first system attribute,
                // that record is updated; otherwise a tblDat row is inserted with the CategoryTag
                // attribute id. The update path assumes the tag is the first system attribute.
                if (attTag.DataRec != null && attTag.DataRec.idD > 0)
                {
                    EDat.UpdateString(dbAE, attTag.DataRec.idD, categoryTag, user_id);
                }
                else
                {
                    string sqlTag = $@"INSERT INTO tblDat (idO, idA, v, idU) 
                                   VALUES ({rel_custom.id}, {(int)RelActivityInstanceUserCategoryExtended.SysAttId.CategoryTag}, '{Module1.ReturnSQLString(categoryTag)}', {user_id})";
                    dbAE.ExNq(sqlTag);
                }

                // Link the new category object to the activity
                Rel_ActivityInstance_UserCategory rel_new = new Rel_ActivityInstance_UserCategory();
                rel_new.idP = ai_id;
                rel_new.idC = rel_custom.id;
                // The link is added last, after the tag is stored, so GetAssignedUserCategory
                // finds the tag through this single relationship.
                ERel.Add_backendOnly(rel_new, dbAE, user_id);
            }
        }
    }
}
