/*
 * Shapes a SQL Server global temp table named ##tempTableRef into a spreadsheet-style query result
 * over the dbAE connection. BuildTempTable creates the table first, and every other method alters
 * or reads that table. Each Add method appends columns for one query attribute, RemoveColumn drops
 * them again, and LoadFinalResultsAsync reads every row back into QueryRowRecord entries. The
 * reader finds its columns by position: fixed columns 0–9, then one block per attribute from index
 * 10. Because of that, the qabs list passed for reading must follow the same order in which the
 * attribute columns were added.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using static Telbevex.Ext.ADO.Helpers;
using Telbevex.Ext.ADO.Pivot;
using Telbevex.Ext.ADO.SP;
using System.Data;
using System.Xml.Serialization;
using static Telbevex.Base.DataResults.SpreadsheetQuery.QueryColumn;

namespace Telbevex.Ext.ADO.DataInterfaces
{
    public class Query_ADO: QueryAE_Base
    {
        /// <summary>
        /// Every statement in this class runs through this connection; the temp table is global (##
        /// prefix), so it stays visible to this connection across separate statements.
        /// </summary>
        DbConn dbAE;
        public Query_ADO(DbConn dbAE, int user_id) : base(user_id) { this.dbAE = dbAE; }

        /// <summary>
        /// This overload hands an existing tempTableRef to the base class, and every method here
        /// then uses it as the name after ## of the table it alters or reads.
        /// </summary>
        public Query_ADO(DbConn dbAE, string tempTableRef, int user_id) : base(tempTableRef, user_id)
        {
            this.dbAE = dbAE;
        }

        /// <summary>
        /// Creates ##tempTableRef from sourceActivityTable by way of the stored-procedure wrapper;
        /// it must run before any Add or Remove call, since those alter this table.
        /// </summary>
        public override async Task BuildTempTable(int teamAE_id, string sourceActivityTable)
        {
            await spBuildTempTable_Spreadsheet.Go(dbAE, sourceActivityTable, this.tempTableRef, teamAE_id);            
        }

        /// <summary>
        /// Adds two adjacent columns per template attribute, for example da_id 12 gives data_tag_12
        /// and data_val_12. The reader depends on the tag sitting at idx and the value at idx+1.
        /// </summary>
        public override async Task AddTemplateAttributeDataColumn(int da_id)
        {
            string q = $"alter table ##{this.tempTableRef} add data_tag_{da_id} int, data_val_{da_id} varchar(MAX);";
            dbAE.ExNq(q);
            // Inner join on tblDat with idA = da_id, so rows with no match keep NULL in both
            // columns, which the reader turns into an empty placeholder record.
            q = $"update t1 set data_tag_{da_id} = idD, data_val_{da_id} = v from tblDat inner join ##{tempTableRef} t1 on t1.id = tblDat.idO and tblDat.idA = {da_id};";
            dbAE.ExNq(q);
        }

        /// <summary>
        /// Casts gd_id to GeneralDataAttributes and adds that attribute's column, either inline
        /// with alter plus update or through a stored procedure. Values with no case fall to
        /// default and add nothing. proj_id and teamAE_id are used only by DateDue, DaysOverdue and
        /// DaysUntilDue.
        /// </summary>
        public override async Task AddGeneralDataColumn(int gd_id, int proj_id, int teamAE_id)
        {
            string q;
            switch ((QueryColumn.GeneralDataAttributes)gd_id)
            {
                case GeneralDataAttributes.ActivityId:
                    q = $"alter table ##{tempTableRef} add gen_ActivityId int;";
                    dbAE.ExNq(q);
                    q = $"update ai set gen_ActivityId = Activity_id from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.ActivityType:
                    q = $"alter table ##{tempTableRef} add gen_ActivityType varchar(512);";
                    dbAE.ExNq(q);
                    // Correlated subquery on tblObj by Ruleset_id, so a row with no matching
                    // tblObj entry gets NULL rather than being dropped.
                    q = $"update ai set gen_ActivityType = (select D from tblObj rs where rs.id = ai.Ruleset_id) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.DateCreated:
                    q = $"alter table ##{tempTableRef} add gen_DateCreated bigint;";
                    dbAE.ExNq(q);
                    // Earliest ChangeTicks among the events linked to the row through tblRel (idP
                    // = row id); rows with no linked event stay NULL.
                    q = $"update ai set gen_DateCreated = (select min(ude.ChangeTicks) from tblRel ai_ude inner join vwUserDrivenEvents ude on ude.id = ai_ude.idC where ai_ude.idP = ai.id) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.DateModified:
                    // The column is named gen_LastModifiedDate, not gen_DateModified, and
                    // RemoveColumn drops it under that same name.
                    q = $"alter table ##{tempTableRef} add gen_LastModifiedDate bigint;";
                    dbAE.ExNq(q);
                    q = $"update ai set gen_LastModifiedDate = (select max(ude.ChangeTicks) from tblRel ai_ude inner join vwUserDrivenEvents ude on ude.id = ai_ude.idC where ai_ude.idP = ai.id) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.DateDue:
                    q = $"alter table ##{tempTableRef} add gen_DateDue bigint;";
                    dbAE.ExNq(q);
                    // Three passes fill gen_DateDue, and each later pass overwrites the rows it
                    // matches: first the latest recurring due ticks, then the project-plan value
                    // under proj_id, then the team value. The team value therefore wins over the
                    // project value, which wins over the recurring value.
                    q = $"update ai set gen_DateDue = (select max(RecurringDueDateTicks) from [vwRecurringDueDateTicks] rdd where rdd.id = ai.id) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    q = GetDueDateSQLString(proj_id);
                    dbAE.ExNq(q);
                    // The team pass runs only when teamAE_id is positive, so 0 leaves the project
                    // or recurring value in place.
                    if (teamAE_id > 0)
                    {
                        q = GetDueDateSQLString(teamAE_id);
                        dbAE.ExNq(q);
                    }
                    break;

                case GeneralDataAttributes.ExecutionTeam:
                    // These cases hand the full table name, ## included, as a quoted string
                    // literal to a stored procedure, which adds and fills its own column.
                    q = $"exec spQueryAddExecutionTeamColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.SignoffTeams:
                    q = $"exec spQueryAddSignoffTeamsColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.Attachments:
                    q = $"exec spQueryAddAttachmentsColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.AssignedTeamMembers:
                    q = $"exec spQueryAddAssignTeamMembersColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.DateLastActivityPDFUploaded:
                    q = $"exec spQueryAddDateLastActivityPDFUploadedColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.ActivityRecurringFrequency:
                    q = $"exec spQueryAddActivityRecurringFrequencyColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.Comments:
                    q = $"exec spQueryAddCommentsColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.DaysOverdue:
                    q = $"alter table ##{tempTableRef} add gen_DaysOverdue int;";
                    dbAE.ExNq(q);
                    // Builds the ##tempTableRef_OpsDD sidecar and keeps only positive DaysOverdue.
                    // For example, 5 gives gen_DaysOverdue 5, while 0 or -3 leave it NULL.
                    spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(dbAE, tempTableRef, proj_id, teamAE_id, null);
                    q = $"update ai set gen_DaysOverdue = (select DaysOverdue from ##{tempTableRef}_OpsDD due1 where due1.Activity_id = ai.id and DaysOverdue > 0) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);                    
                    break;

                case GeneralDataAttributes.DaysUntilDue:
                    q = $"alter table ##{tempTableRef} add gen_DaysUntilDue int;";
                    dbAE.ExNq(q);
                    // Calls the same sidecar builder with the same arguments as DaysOverdue, then
                    // negates the non-positive values. For example, DaysOverdue -3 gives
                    // gen_DaysUntilDue 3, 0 gives 0, and 5 leaves it NULL.
                    spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(dbAE, tempTableRef, proj_id, teamAE_id, null);
                    q = $"update ai set gen_DaysUntilDue = (select -1 * DaysOverdue from ##{tempTableRef}_OpsDD due1 where due1.Activity_id = ai.id and DaysOverdue <= 0) from ##{tempTableRef} ai";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.Milestones:
                    q = $"exec spQueryAddMilestonesColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.CurrentlySittingWith:
                    q = $"exec spQueryAddCurrentlySittingWithColumn '##{tempTableRef}'";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.PivotTag1:
                    // Passes tag number 1 as the procedure's second argument.
                    q = $"exec spQueryAddPivotTagColumn '##{tempTableRef}', 1";
                    dbAE.ExNq(q);
                    break;

                case GeneralDataAttributes.AdhocCustomDescription:
                    q = $"alter table ##{tempTableRef} add gen_AdhocCustomDescription varchar(MAX);";
                    dbAE.ExNq(q);
                    // Reads tblDat at the fixed idA 1027 through an inner join, so rows with no
                    // such entry keep NULL.
                    q = @$"update ai set gen_AdhocCustomDescription = dat.v 
                from ##{tempTableRef} ai 
                inner join tblDat dat on dat.idO = ai.id and dat.idA = 1027;";
                    dbAE.ExNq(q);
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Adds planned_ai_{rs_id} and planned_status_{rs_id} as a pair. The update takes a tblObj
        /// row linked to the row's xobj_id by an rtA 37 relation whose parent is ruleset rs_id by
        /// an rtA 36 relation, writing its id and c. Rows with no match stay NULL.
        /// </summary>
        public override async Task AddPlannedColumn(int rs_id)
        {
            string q = $"alter table ##{tempTableRef} add planned_ai_{rs_id} int, planned_status_{rs_id} int;";
            dbAE.ExNq(q);
            q = $@"update ai set planned_ai_{rs_id} = ms.id, planned_status_{rs_id} = ms.c from ##{tempTableRef} ai
inner join tblRel ms_xo on ms_xo.rtB = ai.xobj_id and ms_xo.rtA = {37}   
inner join tblRel rs_ms on ms_xo.idP = rs_ms.idC and rs_ms.rtA = {36} and rs_ms.idP = {rs_id}
inner join tblObj ms on ms.id = ms_xo.idP";
            dbAE.ExNq(q);
        }

        /// <summary>
        /// Runs spPivot_GetAttributesFast against the temp table and maps each returned row with
        /// EDat.GetNewObj; an empty DataTable yields an empty list.
        /// </summary>
        public override async Task<List<DataAtt>> FindAllAvailableDataAtts()
        {
            List<DataAtt> results = new();
            DataTable dtAtts = await spPivot_GetAttributesFast.Go(dbAE, this.tempTableRef);
            foreach (DataRow d in dtAtts.Rows) results.Add(EDat.GetNewObj(d));
            return results;
        }

        /// <summary>
        /// Two steps. The first finds ids of tblObj rows with B of 1 or 5 that are rtA 36 parents
        /// of any object sharing an rtB value, through rtA 37 relations, with a row in the temp
        /// table. The second loads full records for those ids from vwActivityRulesets.
        /// </summary>
        public override async Task<List<ActivityRuleset>> FindAllPertinentPlannedRulesets()
        {
            string q = $@"
 select rs.id from tblObj rs where rs.B in ({1}, {5}) 
 and id in (
     select distinct rs_ai.idP from ##{tempTableRef} ai
     inner join tblRel ai_xo_src on ai_xo_src.idP = ai.id and ai_xo_src.rtA = {37} 
     inner join tblRel ai_xo_other on ai_xo_src.rtB = ai_xo_other.rtB and ai_xo_other.rtA = {37}  
     inner join tblRel rs_ai on ai_xo_other.idP = rs_ai.idC and rs_ai.rtA = {36}   
 )
";
            DataTable dtRulesets = dbAE.ExDt(q);
            List<int> rs_ids = new();
            List<ActivityRuleset> results = new();
            ActivityRuleset e;
            // The (int) cast needs a non-null int id column.
            foreach(DataRow dr in dtRulesets.Rows) rs_ids.Add((int)dr["id"]);
            // Skips the second query when no ids were found, because "in ()" with an empty list is
            // not valid SQL, and returns an empty list.
            if (rs_ids.Count > 0) { 
                q = $"select * from vwActivityRulesets where id in ({String.Join(", ", rs_ids)})";
                dtRulesets = dbAE.ExDt(q);
                foreach (DataRow d in dtRulesets.Rows) { e = EActivityRuleset.GetNewObj(d); results.Add(e); }
            }
            return results;
        }

        /// <summary>
        /// Reads every temp-table row and converts each one with QueryResults_AddResultFromDataRow;
        /// no rows gives an empty QueryResults. qabs must be in the same order the attribute
        /// columns were added.
        /// </summary>
        public override async Task<QueryResults> LoadFinalResultsAsync(List<QueryAttributeBase> qabs)
        {
            string q = $"select * from ##{tempTableRef};";
            DataTable dt = dbAE.ExDt(q);
            QueryResults qr = new();
            foreach (DataRow d in dt.Rows)
            {
                QueryResults_AddResultFromDataRow(qr, d, qabs);
            }
            return qr;
        }

        /// <summary>
        /// Builds the update that sets gen_DateDue from vwProjectPlans.att_1441_v for rows linked
        /// under parent_id by an rtA 34 relation through tblRelToObj. NULL or empty plan values are
        /// filtered out, so they never blank a value set by an earlier pass, and unmatched rows
        /// keep their previous value.
        /// </summary>
        protected string GetDueDateSQLString(int parent_id)
        {
            return $@"
update ai set gen_DateDue = att_1441_v 
from ##{tempTableRef} ai 
inner join tblRel team_ai on team_ai.idC = ai.id
inner join tblRelToObj r2o on r2o.Rel_id = team_ai.id
inner join vwProjectPlans pp on pp.id = r2o.Obj_id
where 
team_ai.idC = ai.id
and team_ai.rtA = 34
and team_ai.idP = {parent_id}
and pp.att_1441_v is not null
and pp.att_1441_v <> ''
";
        }

        /// <summary>
        /// Fills the object's system data records over this connection, then returns o.SystemAtts
        /// as left by that call.
        /// </summary>
        public override async Task<List<DataAtt>> GetSystemDataRecs(Obj o)
        {
            o.LoadAndPopulateSystemDataRecs_backendOnly(this.dbAE);
            return o.SystemAtts;
        }

        /// <summary>
        /// Casts colType to ColTypes. param1 is a data attribute id, a ruleset id or a
        /// GeneralDataAttributes value, depending on the type. Icon and Description have no table
        /// columns, so nothing is dropped, and column types with no case fall out of the switch
        /// silently.
        /// </summary>
        public override async Task RemoveColumn(int colType, int param1)
        {
            string q;
            switch ((QueryColumn.ColTypes)colType)
            {
                case ColTypes.Icon:
                case ColTypes.Description: break;
                case ColTypes.TemplateAttributeData:
                    // Drops both columns of the pair in one statement, so columns after them shift
                    // left by two together, which keeps the positional reader consistent.
                    q = $"alter table ##{tempTableRef} drop column data_tag_{param1}, data_val_{param1};";
                    dbAE.ExNq(q, 30, true);
                    break;

                case ColTypes.PlannedRuleset:
                    q = $"alter table ##{tempTableRef} drop column planned_ai_{param1}, planned_status_{param1};";
                    dbAE.ExNq(q, 30, true);
                    break;

                case ColTypes.GeneralData:
                    // Each case must drop the exact column name its add path created: DateModified
                    // drops gen_LastModifiedDate and AssignedTeamMembers drops
                    // gen_AssignTeamMembers. Values with no case drop nothing.
                    switch ((QueryColumn.GeneralDataAttributes)param1)
                    {
                        case QueryColumn.GeneralDataAttributes.ActivityId:
                            q = $"alter table ##{tempTableRef} drop column gen_ActivityId;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.ActivityType:
                            q = $"alter table ##{tempTableRef} drop column gen_ActivityType;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DateCreated:
                            q = $"alter table ##{tempTableRef} drop column gen_DateCreated;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DateModified:
                            q = $"alter table ##{tempTableRef} drop column gen_LastModifiedDate;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DateDue:
                            q = $"alter table ##{tempTableRef} drop column gen_DateDue;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.ExecutionTeam:
                            q = $"alter table ##{tempTableRef} drop column gen_ExecutionTeam;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.SignoffTeams:
                            q = $"alter table ##{tempTableRef} drop column gen_SignoffTeams;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.Attachments:
                            q = $"alter table ##{tempTableRef} drop column gen_Attachments;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.Comments:
                            q = $"alter table ##{tempTableRef} drop column gen_Comments;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DaysOverdue:
                            q = $"alter table ##{tempTableRef} drop column gen_DaysOverdue;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DaysUntilDue:
                            q = $"alter table ##{tempTableRef} drop column gen_DaysUntilDue;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.AssignedTeamMembers:
                            q = $"alter table ##{tempTableRef} drop column gen_AssignTeamMembers;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.DateLastActivityPDFUploaded:
                            q = $"alter table ##{tempTableRef} drop column gen_DateLastActivityPDFUploaded;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.ActivityRecurringFrequency:
                            q = $"alter table ##{tempTableRef} drop column gen_ActivityRecurringFrequency;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.Milestones:
                            q = $"alter table ##{tempTableRef} drop column gen_Milestones;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.CurrentlySittingWith:
                            q = $"alter table ##{tempTableRef} drop column gen_CurrentlySittingWith;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.PivotTag1:
                            q = $"alter table ##{tempTableRef} drop column gen_PivotTag1;";
                            dbAE.ExNq(q, 30, true);
                            break;
                        case QueryColumn.GeneralDataAttributes.AdhocCustomDescription:
                            q = $"alter table ##{tempTableRef} drop column gen_AdhocCustomDescription;";
                            dbAE.ExNq(q, 30, true);
                            break;

                        default: break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Converts one temp-table row into a QueryRowRecord. Fixed columns give the activity
        /// instance, the xobj id at index 6 and the status at index 9, and the attribute blocks
        /// follow from index 10 in qabs order.
        /// </summary>
        public static void QueryResults_AddResultFromDataRow(QueryResults qr, DataRow dr, List<QueryAttributeBase> qabs)
        {
            // Passes a null connection, so the instance is built from the row's values alone.
            ActivityInstance ai = (ActivityInstance)EObj.GetNewObjFromDataRow((DbConn)null, dr);
            XObj? xo = null;
            object oXo = dr[6];
            // Only a positive int counts; DBNull is not int, so it leaves xo null. Each distinct
            // id is added to qr.xo_ids once across all rows.
            if (oXo != null && oXo is int && (int)oXo>0)
            {
                xo = new() { id = (int)oXo };
                if (!qr.xo_ids.Contains((int)oXo)) qr.xo_ids.Add((int)oXo);
            }
            int status_id = 0;
            object oStatus = dr[9];
            // A NULL or non-positive status leaves status_id at 0.
            if (oStatus != null && oStatus is int && (int)oStatus > 0)
            {
                status_id = (int)oStatus;
            }
            // If any cast inside fails, such as a non-int tag cell, the exception reaches the
            // caller and this row is not added, though its xobj id may already be in qr.xo_ids.
            try
            {
                List<DataRec> drs = new();
                List<Tuple3_IntIntInt> plans = new();
                // Columns 0–9 are the fixed row columns. Each attribute then moves idx forward by
                // qc.dataCols. For example, a template attribute at 10 reads its tag at 10 and
                // value at 11, and if its dataCols is 2 the next block starts at 12.
                int idx = 10;
                foreach (QueryAttributeBase qab in qabs)
                {
                    QueryColumn qc = new(qab);
                    switch (qc.colType)
                    {
                        case ColTypes.GeneralData:
                            QueryAttributeGeneral qab_gd = (QueryAttributeGeneral)qc.qab;
                            // Client-side general data has no table column, so idx must not move
                            // for it.
                            if (!QueryColumn.IsClientSide(qab_gd.gd))
                            {
                                // Id 0 with the general attribute value as the second argument;
                                // the raw cell, possibly DBNull, is stored as the value.
                                DataRec d = new(0, (int)qab_gd.gd, ai.id, qab_gd.dt, dr[idx]);
                                drs.Add(d);
                                idx += qc.dataCols;
                            }
                            break;
                        case ColTypes.TemplateAttributeData:
                            QueryAttributeDataAtt qab_da = (QueryAttributeDataAtt)qc.qab;
                            // A NULL tag means tblDat had no match, so a placeholder record
                            // carrying only the data type is added in its place.
                            if (dr[idx] != DBNull.Value)
                            {
                                // The tag cell (idD) goes in as the int second argument and the
                                // value cell at idx+1 as the value.
                                DataRec d = new(qab_da.da.id, (int)dr[idx], ai.id, qab_da.da.C, dr[idx+1]);
                                drs.Add(d);
                            }
                            else
                            {
                                drs.Add(new() { dt = qab_da.da.C });
                            }
                            idx += qc.dataCols;
                            break;
                        case ColTypes.PlannedRuleset:
                            QueryAttributePlannedRuleset qab_pl = (QueryAttributePlannedRuleset)qc.qab;
                            // An unmatched planned ruleset becomes (rs_id, 0, 0) instead of being
                            // skipped, so each planned attribute yields exactly one tuple.
                            if (dr[idx] != DBNull.Value)
                            {
                                Tuple3_IntIntInt p = new(qab_pl.rs.id, (int)dr[idx], (int)dr[idx + 1]);
                                plans.Add(p);
                            }
                            else
                            {
                                plans.Add(new(qab_pl.rs.id, 0, 0));
                            }
                            idx += qc.dataCols;
                            break;
                        // Other column types such as Icon and Description read no cell and leave
                        // idx unchanged.
                        default: break;                        
                    }
                }

                // Appends one QueryRowRecord per DataRow, in the order the rows were read.
                qr.UnorderedResultList.Add(new QueryRowRecord(ai, xo, drs, plans, status_id));
            }
            catch(Exception)
            {
                throw;
            }


        }
    }
}
