/*
 * Creates, reads and links user-driven events, the change-log entries kept for activities, pivot
 * trees and activity rulesets. Stored procedures create an event or return a target's log as rows,
 * and GetNewObj turns each row into a UserDrivenEvent. For each event, its blob files and,
 * optionally, its linked activities are then loaded. When the pivot tree or ruleset log comes back
 * empty, a backfill procedure runs once and the log is queried again. A failure while loading an
 * event's files is noted on that event instead of stopping the whole list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EUserDrivenEvent
    {
        public static void AppendActivityDetails(this UserDrivenEvent ude, DbConn dbAE)
        {
            // Collects the distinct activities that are the parent of an
            // ActivityInstance_UserDrivenEvent link to this event, keeping each id with its d
            // value.
            string q = "select distinct ai.id, ai.d from tblRel ai_ude";
            q += " inner join tblObj ai on ai.id = ai_ude.idP ";
            q += " and ai_ude.idC = " + ude.id;
            q += " where ai_ude.rtA = " + (int)RelTypes.ActivityInstance_UserDrivenEvent;
            DataTable dt = dbAE.ExDt(q);

            // Overwrites any ActivityCount read from the event's own row with the number of linked
            // activities found here.
            ude.ActivityCount = dt.Rows.Count;
            ude.Activities = new List<Tuple2_IntString>();
            foreach (DataRow d in dt.Rows)
            {
                ude.Activities.Add(new Tuple2_IntString((int)d[0], (string)d[1]));
            }
        }

        public static UserDrivenEvent CreateUserDrivenEventInstance(
           DbConn dbAE,
           int user_id,
           UserDrivenEvent.Category category,
           int teamAE_id,
           int stateBefore,
           int stateAfter,
           string systemComment,
           string userComment)
        {
            // The procedure's result must have at least one row with the columns GetNewObj reads
            // by name, such as ChangeTicks, teamAE_d, Username, UserId and ActivityCount. A
            // missing column makes the DataRow indexer throw.
            string q = $"exec spCreateUserDrivenEvent2 {(int)category}, {user_id}, {teamAE_id}, {stateBefore}, {stateAfter}, '{Module1.ReturnSQLString(systemComment, true)}', '{Module1.ReturnSQLString(userComment, true)}';";
            DataTable dt = dbAE.ExDt(q);

            return GetNewObj(dt.Rows[0]);
        }

        public static async Task DeleteBlobFileFromFromUserDrivenEvent(DbConn dbAE, int teamAE_id, int user_id, int ude_id, int bf_id)
        {
            // The removal is logged first as a new event with both states 0, so the event exists
            // even if the later file deletion throws.
            var ude = CreateUserDrivenEventInstance(dbAE, user_id, UserDrivenEvent.Category.UserDeletedFileFromUde, teamAE_id, 0, 0, "Attachment removed.", "");
            var tierComment = new Rel_ActivityInstance_UserDrivenEvent {
                idC = ude_id
            };

            var comRels = ERel.GetMatches_backendOnly(tierComment, dbAE);
            var tierCommentNew = new Rel_ActivityInstance_UserDrivenEvent {
                idC = ude.id
            };
            // Copies each activity link of the original event to the new event, so both are linked
            // to the same activities. One relation object is reused, and only idP changes between
            // adds.
            foreach (Rel comRel in comRels) {
                tierCommentNew.idP = comRel.idP;
                ERel.Add_backendOnly(tierCommentNew, dbAE, user_id);
            }

            // A positive teamAE_id deletes through the team path; zero or less deletes through the
            // PC path.
            if (teamAE_id > 0) {
                await EBlob.DeleteBlobFile_ForTeam(dbAE, bf_id);
            }
            else { 
                await EBlob.DeleteBlobFile_ForPC(dbAE, bf_id);
            }
        }

        public static List<BlobFile> GetBlobFiles(DbConn dbAE, Obj o)
        {
            var blobFiles = new List<BlobFile>();

            Rel tier = null;
            // Files are looked up only for UserDrivenEvent objects; for any other type the list
            // comes back empty.
            if (o.A == ObjTypes.UserDrivenEvent)
            {
                tier = new Rel_UserDrivenEvent_BlobFile
                {
                    idP = o.id
                };
            }

            if (tier != null) {
                var tier2 = ERel.GetMatches_backendOnly(tier, dbAE);
                foreach (Rel match in tier2) {
                    var blobFile = (BlobFile)EObj.GetNewObj(dbAE, match.idC);
                    blobFiles.Add(blobFile);
                }
            }

            return blobFiles;
        }

        public static List<UserDrivenEvent> GetUserEventsForActivity2(DbConn dbAE, int ai_id, int teamAE_id, bool loadInvolvedActivities)
        {
            var events = new List<UserDrivenEvent>();

            string q = $"exec spGetActivityChangeLog {ai_id}, {teamAE_id}";
            DataTable dt = dbAE.ExDt(q);

            foreach (DataRow r in dt.Rows)
            {
                var ude = GetNewObj(r);
                // This is optional because it runs one extra query for each event.
                if (loadInvolvedActivities)
                {
                    ude.AppendActivityDetails(dbAE);
                }

                try
                {
                    ude.Files = GetBlobFiles(dbAE, ude);
                }
                catch (Exception)
                {
                    // On failure, Files keeps its previous value and the text is appended as a new
                    // line to the value of the data record at SystemAtts[4], so the error stays
                    // visible with the event. A null value becomes an empty string first.
                    var devRec = ude.SystemAtts[4].DataRec;
                    devRec.v = devRec.v?.ToString() + Environment.NewLine + "Error loading files";
                }

                events.Add(ude);
            }

            return events;
        }

        public static UserDrivenEvent GetNewObj(DataRow dr)
        {
            var ude = (UserDrivenEvent)EObj.GetNewObjFromDataRow(null, dr);
            EObj.PopulateSystemDataRecs_with_idD(ude, dr);

            // Optional columns are read only when they are not DBNull; otherwise they keep their
            // defaults. ChangeTicks is unboxed as long, so the column must be a bigint.
            if (!(dr["ChangeTicks"] is DBNull))
            {
                ude.DateLastModifiedTicks = (long)dr["ChangeTicks"];
            }

            ude.Receipt_id = Helpers.GetIntFromDataRow(dr, "Receipt_id");

            if (!(dr["teamAE_d"] is DBNull))
            {
                ude.Team = (string)dr["teamAE_d"];
            }

            if (!(dr["Username"] is DBNull))
            {
                ude.User = (string)dr["Username"];
            }

            if (!(dr["UserId"] is DBNull))
            {
                ude.UserTelbevex_id = (int)dr["UserId"];
            }

            if (!(dr["ActivityCount"] is DBNull))
            {
                ude.ActivityCount = Helpers.GetIntFromDataRow(dr, "ActivityCount");
            }
            return ude;
        }

        public static List<UserDrivenEvent> GetUserEventsForPivotTree(DbConn dbAE, int pt_id)
        {
            var events = new List<UserDrivenEvent>();

            string q = $"exec spGetPivotTreeChangeLog {pt_id}";
            DataTable dt = dbAE.ExDt(q);

            // The backfill runs only for a positive id and at most once per call; if the second
            // query is still empty, the result is an empty list.
            if (dt.Rows.Count == 0 && pt_id > 0)
            {
                BackfillPivotTreeHistory(dbAE, pt_id);
                dt = dbAE.ExDt(q);
            }

            foreach (DataRow r in dt.Rows)
            {
                var ude = GetNewObj(r);
                try
                {
                    ude.Files = GetBlobFiles(dbAE, ude);
                }
                catch (Exception)
                {
                    var devRec = ude.SystemAtts[4].DataRec;
                    devRec.v = devRec.v?.ToString() + Environment.NewLine + "Error loading files";
                }

                events.Add(ude);
            }

            return events;
        }

        public static void BackfillPivotTreeHistory(DbConn dbAE, int pt_id)
        {
            string q = $"exec spBackfillPivotTreeHistory {pt_id}";
            dbAE.ExNq(q);
        }

        public static List<UserDrivenEvent> GetUserEventsForActivityRuleset(DbConn dbAE, int ar_id)
        {
            var events = new List<UserDrivenEvent>();

            string q = $"exec spGetActivityRulesetChangeLog {ar_id}";
            DataTable dt = dbAE.ExDt(q);

            // Uses the same one-time backfill and re-query as the pivot tree log.
            if (dt.Rows.Count == 0 && ar_id > 0)
            {
                BackfillActivityRulesetHistory(dbAE, ar_id);
                dt = dbAE.ExDt(q);
            }

            foreach (DataRow r in dt.Rows)
            {
                var ude = GetNewObj(r);
                try
                {
                    ude.Files = GetBlobFiles(dbAE, ude);
                }
                catch (Exception)
                {
                    var devRec = ude.SystemAtts[4].DataRec;
                    devRec.v = devRec.v?.ToString() + Environment.NewLine + "Error loading files";
                }

                events.Add(ude);
            }

            return events;
        }

        public static void BackfillActivityRulesetHistory(DbConn dbAE, int ar_id)
        {
            string q = $"exec spBackfillActivityRulesetHistory {ar_id}";
            dbAE.ExNq(q);
        }
    }
}
