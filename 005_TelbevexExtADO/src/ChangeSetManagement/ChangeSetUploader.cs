/*
 * Applies a payload of change sets to activity instances through the dbAE and dbDAD connections,
 * in numbered steps that callers run in order on one instance. Step1 makes one effort per change
 * set, batch-loads the referenced instances, initialises each effort and gathers the distinct
 * (ai.C, NewState) pairs. Step2 creates one user driven event per pair, records it in
 * state_ude_list and links it to payloadReceipt and any uploaded files. Step3 runs per effort: it
 * reads its event id from state_ude_list, writes the state, data, adhoc name, signoffs and sync,
 * and for Accountability rulesets may spawn the next recurring instance. Each activity Step3
 * finishes and each spawned one lands in processed_activities, which Step4 passes to the date
 * table update, while Step5 hands this whole object to ChangeSetUploaderEmails. Defining TRACE
 * keeps the Trace.TraceError call in GetRuleset compiled in.
 */
#define TRACE

using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Api;
using Telbevex.Ext.ADO.ChangeSets;
using Telbevex.Ext.ADO.CompositeCalls;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.SP;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static Telbevex.Base.Objects.ActivityInstance;
using static Telbevex.Base.Objects.UserDrivenEvent;
using static Telbevex.Base.Rel.Rel_ActivityRuleset_Teams;
using static Telbevex.Base.Rel.Rel_Team_ActivityInstance;

namespace Telbevex.Ext.ADO.ChangeSetManagement {
    /// <summary>
    /// Holds the connections, teams and per-upload lists that the step methods share. Nothing here
    /// clears efforts, uniqueSourceDestStates or processed_activities, so a second payload run on
    /// the same instance would append to the first one's entries.
    /// </summary>
    public class ChangeSetUploader {
        public DbConn dbAE { get; private set; }
        public DbConn dbDAD { get; private set; }
        public Project projAE { get; set; }
        /// <summary>
        /// projTelbevex and user are read through captu on every access, and captu is set only in
        /// the constructor, so both stay fixed for the life of the instance.
        /// </summary>
        public Project projTelbevex { get { return captu.project; } }
        public User user { get { return captu.user; } }

        protected GenericParams dadCreds { get; set; }
        public Team teamAE { get; private set; }
        public Team teamTelbevex { get; private set; }
        /// <summary>
        /// teamAE_id is 0 when no teamAE was given. That 0 reaches the user driven events and the
        /// signoff update, and it makes CreateActivity_Step2_AssignToTeam write nothing.
        /// </summary>
        public int teamAE_id { get; private set; }
        public ClientAssetProjectTeamUser captu { get; private set; }

        /// <summary>
        /// Has one entry per change set, in payload order. It is filled by Step1 and read by Step3
        /// callers and by the email step.
        /// </summary>
        public List<effort> efforts { get; private set; }
        public PayloadReceipt payloadReceipt { get; set; }
        public List<ActivityRuleset> rulesets { get; private set; }

        /// <summary>
        /// Step4 refreshes the date table for exactly these ids: activities that got through every
        /// stage of Step3, plus recurring instances spawned along the way.
        /// </summary>
        public List<int> processed_activities { get; private set; } = new List<int>();
        /// <summary>
        /// Each entry is (source state, destination state, user driven event id). The list is null
        /// until Step2 runs, so GetUserDrivenState_id needs Step2 to have been called first.
        /// </summary>
        public List<Tuple<ActivityInstance.State, ActivityInstance.State, int>> state_ude_list { get; private set; }
        public List<ActivityStateForAppScope> customStates { get; private set; }

        /// <summary>
        /// Holds the distinct state pairs collected in Step1. Step2 creates exactly one event for
        /// each pair.
        /// </summary>
        public List<Tuple<ActivityInstance.State, ActivityInstance.State>> uniqueSourceDestStates { get; private set; }
        /// <summary>
        /// ude_fileAdditions, ude_systemComments and ude_userComments are only read in Step2, so
        /// they must be set before it runs.
        /// </summary>
        public List<FileAddition> ude_fileAdditions { get; set; }
        public string ude_systemComments { get; set; }
        public string ude_userComments { get; set; }

        public bool skipDueDateAssignment { get; set; }
        public bool skipPivotTableAppend { get; set; }

        public ChangeSetUploader(ClientAssetProjectTeamUser captu, Project projAE, Team teamAE, Team teamTelbevex, DbConn dbAE, DbConn dbDAD) {
            this.dadCreds = this.dadCreds;
            this.captu = captu;
            this.projAE = projAE;
            this.teamAE = teamAE;
            this.teamTelbevex = teamTelbevex;
            teamAE_id = 0;
            // A null teamAE leaves the id at 0 instead of dereferencing the team.
            if (teamAE != null) teamAE_id = teamAE.id;
            efforts = new List<effort>();
            uniqueSourceDestStates = new List<Tuple<State, State>>();

            // With a team, the custom states come from that team and the captu project. Without
            // one, they come from projAE alone.
            if (teamAE != null) customStates = ActivityStateForAppScope.GetStates_TL_AE(teamAE, captu.project);
            else customStates = ActivityStateForAppScope.GetStates_PC_AE(projAE);

            this.dbAE = dbAE;
            this.dbDAD = dbDAD;
        }

        //-----------------------
        // STEP 1
        //-----------------------
        public async Task Step1_AddChangeSets_and_CreateEffortAsync(ChangeSetPayload payload) {
            // Collects the distinct activity ids so that one GetActivities call loads them all.
            // For example, change sets with Activity_id 7, 7 and 9 give ids [7, 9].
            var ids = new List<int>();
            foreach (var cs in payload.ChangeSets) {
                effort effort = new effort() { cs = cs };
                efforts.Add(effort);
                if (effort.cs.Raising_Template_id == 0 && cs.Activity_id > 0) { //if NOT doing a raise process, also load AIs
                    if (!ids.Contains(cs.Activity_id)) ids.Add(cs.Activity_id);
                }
            }
            if (ids.Count > 0) {
                // Change sets with a raising template are kept out of ids, but the match below
                // runs for every effort with a positive Activity_id. A raising effort therefore
                // still gets an instance if another change set loaded the same id.
                var list_ai = EActivityInstance.GetActivities(dbAE, ids);
                foreach (var effort in efforts) {
                    if (effort.cs.Activity_id > 0)
                        effort.ai = list_ai.FirstOrDefault(q => q.id == effort.cs.Activity_id);
                }
            }

            // Efforts are initialised one after another, in payload order.
            foreach (var effort in efforts) {
                // An effort that errored in InitAsync may have no loaded activity, so it is skipped
                // before effort.ai.C is read.
                await effort.InitAsync(this, payload.SpecialCircumstances);
                if (effort.errorEncountered) continue;
                // Efforts that share a pair reuse the same tuple. Two efforts moving ASSIGNED to
                // WIP_SUBMITTED add one entry, so Step2 creates a single event for both.
                Tuple<State, State> sd = uniqueSourceDestStates.FirstOrDefault(x => x.Item1 == effort.ai.C && x.Item2 == effort.cs.NewState);
                if (!effort.errorEncountered && sd == null) uniqueSourceDestStates.Add(new Tuple<State, State>(effort.ai.C, effort.cs.NewState));
            }
        }

        //-----------------------
        // STEP 2
        //-----------------------
        public async Task Step2_CreateUserDrivenEventsAsync(Category eventCategory) {
            // Rebuilt on every call, so calling Step2 again creates a fresh set of events and
            // drops the earlier ids.
            state_ude_list = new List<Tuple<State, State, int>>();
            foreach (var sds in uniqueSourceDestStates) {
                // Every pair gets the same system and user comments. The team id is 0 when there
                // is no teamAE.
                var ude = await CreateUserDrivenEvent(eventCategory, teamAE_id, (int)sds.Item1, (int)sds.Item2, ude_systemComments, ude_userComments);
                state_ude_list.Add(new Tuple<State, State, int>(sds.Item1, sds.Item2, ude.id));

                //relate to payload receipt
                Rel_PayloadReceipt_UserDrivenEvent rel_pr_ude = new Rel_PayloadReceipt_UserDrivenEvent();
                // payloadReceipt is read without a null check, so it must be assigned before
                // Step2.
                rel_pr_ude.idP = payloadReceipt.id;
                rel_pr_ude.idC = ude.id;
                ERel.Add_backendOnly(rel_pr_ude, dbAE, user.id);
            }

            //add file additions for each ude, should pick from UserUploadPortal
            if (ude_fileAdditions != null) {
                foreach (FileAddition fa in ude_fileAdditions) {
                    // Each file is written once as a blob and then linked to every event created
                    // above. Two files and three pairs give two blobs and six relations.
                    int blobId = await EBlob.WriteBlob(dbAE, user.id, fa, fa.BinaryData.Length);
                    foreach (var sds in state_ude_list) {
                        Rel_UserDrivenEvent_BlobFile rel_ude_blobfile = new();
                        rel_ude_blobfile.idP = sds.Item3; //ude id
                        rel_ude_blobfile.idC = blobId; //added file
                        ERel.Add_backendOnly(rel_ude_blobfile, dbAE, user.id);
                    }
                }
            }
        }

        //-----------------------
        // STEP 3
        //-----------------------
        public async Task Step3_PerformUpdateForEffort(TrafficRouterCallInfo callInfo, effort eff) {

            // An effort that failed earlier only adds a message and sets the exception flag.
            // Nothing is written for it.
            if (eff.errorEncountered) {
                callInfo.msgs.Add("eff has encountered an error, can not perform step 3, " + eff.errorMessage + ".");
                callInfo.exceptionEncountered = true;
                return;
            }

            // level names the stage being run. The catch prefixes the message with it, for example
            // "ChangeSets.PerformUpdateAsync updating data signoffs. <message>".
            string level = "begin";

            try {
                //create the ude
                level = "creating ude";
                // This reads ai.C before the state write below, so the lookup uses the same pair
                // that Step1 recorded. A pair with no event gives 0.
                var idUDS = await GetUserDrivenState_id(eff.ai.C, eff.cs.NewState);
                Rel_ActivityInstance_UserDrivenEvent rel_ude = new() { idC = idUDS };
                rel_ude.idP = eff.ai.id;
                ERel.Add_backendOnly(rel_ude, dbAE, dbAE.User.id);
                // Unknown or an unchanged state skips the state write, but the event relation
                // above has already been added.
                if (eff.cs.NewState != State.Unknown && eff.cs.NewState != eff.ai.C) {
                    level = "updating ai c";
                    EObj.UpdateX(dbAE, "C", eff.ai.id, (int)eff.cs.NewState);
                    // The in-memory value is kept in step so that the sync check below sees the
                    // new state.
                    eff.ai.C = eff.cs.NewState;
                }

                level = "updating data changes";
                //if any data changes, perform them within the activity instance
                await PerformUpdate_DataChangesAsync(eff.cs.DataChanges, eff.ai);

                level = "updating adhoc custom description";
                //if a new custom description has been provided for an adhoc activity
                await PerformUpdate_AdhocCustomDescriptionAsync(callInfo, eff);

                level = "updating data signoffs";
                await PerformUpdate_DataSignoffsAsync(eff.cs.DataSignoffs, teamAE_id);

                // Data sync runs only when the state after the update is one of these three.
                if (eff.ai.C == State.ASSIGNED || eff.ai.C == State.WIP || eff.ai.C == State.WIP_SPAWNED_AWAITING_APPROVAL) {
                    level = "synching data";
                    await PerformUpdate_DataSync(eff);
                }

                level = "ETeamChecking " + eff.cs.NewState.ToString();
                // The switch is on the requested NewState, not on ai.C. Every state other than the
                // three listed resets checking progress, passing the relation's event id.
                switch (eff.cs.NewState) {
                    case State.COMPLETE_VERIFIED_ISSUES:
                        ETeamChecking.ApprovedByPC(dbAE, eff.ai.id);
                        break;

                    case State.WIP_SUBMITTED:
                        ETeamChecking.ApproveActivityAndMoveNext(dbAE, eff.ai.id, teamAE_id);
                        break;

                    case State.Unknown:
                        break;

                    default:
                        ETeamChecking.ResetActivityCheckingProgress(dbAE, true, eff.ai.id, teamAE_id, user.id, rel_ude.idC);
                        break;
                }

                // eff.rs is read without a null check here. PerformUpdate_ProcessRecurringActivity
                // repeats the category test when it is called on its own.
                if (eff.rs.B == ActivityRuleset.Category.Accountability) {
                    level = "recurring";
                    await PerformUpdate_ProcessRecurringActivity(eff);
                }
                // The id is added only after every stage succeeds, so an effort that threw is not
                // passed to Step4.
                processed_activities.Add(eff.ai.id);
            } catch (Exception ex) {
                callInfo.msgs.Add("ChangeSets.PerformUpdateAsync " + level + ". " + ex.Message);
                callInfo.SetException(ex);
            }

        }

        //-----------------------
        // STEP 4
        //-----------------------
        public async Task Step4_UpdateDateTableForAllEfforts() {
            // The whole list is passed in, spawned recurring ids included.
            spUpdateActivityDateTable.Go_SpecificActivities(dbAE, processed_activities);
        }

        //-----------------------
        // STEP 5
        //-----------------------
        public async Task Step5_EmailNotifsForAllEfforts(TrafficRouterCallInfo callInfo, List<string> emails, string emailSubject) {
            // The email builder gets this instance, so it sees the efforts and state left by the
            // earlier steps.
            var xx = new ChangeSetUploaderEmails(this, emails, emailSubject);
            await xx.Go(callInfo);
        }

        //-----------------------

        public async Task<ActivityInstance> CreateActivity_Step1_InstanceFromRuleset(State state, ActivityRuleset ruleset, string desc_including_verb, int xo_id, string desc_excluding_verb)
            => EActivityInstance.CreateActivityInstanceFromRuleset_Step1(dbAE, dbDAD.Params, state, ruleset.id, (int)ruleset.B, Helpers.ReturnSQLString(desc_including_verb, true), xo_id, Helpers.ReturnSQLString(desc_excluding_verb, true), projTelbevex.id, dbDAD);
        //-----------------------
        public async Task<Rel> CreateActivity_Step2_AssignToTeam(ActivityInstance ai, int teamAE_id, enRequiredActions action, enStatus status, int seq = 1) {
            // Without a positive team id, no relation is written and null is returned. Callers
            // ignore the result.
            if (teamAE_id <= 0) return null;
            Rel_Team_ActivityInstance rel = new Rel_Team_ActivityInstance() { rtB = action, rtC = status };
            rel.idP = teamAE_id;
            rel.idC = ai.id;
            // Seq orders the team links. The execution team keeps the default 1 and signoff teams
            // count up from 2.
            rel.Seq = seq;
            // The id returned by Add_backendOnly is stored on the relation that is returned.
            rel.id = ERel.Add_backendOnly(rel, dbAE, user.id);
            return rel;
        }

        public async Task<Rel> CreateActivity_Step3_LinkToUserWhoRaised(int ai_id) {
            Rel_User_ActivityInstance rel = new Rel_User_ActivityInstance();
            rel.idP = user.id;
            rel.idC = ai_id;
            // rtB carries teamAE_id, so it is 0 when the uploader has no team.
            rel.rtB = teamAE_id;
            rel.id = ERel.Add_backendOnly(rel, dbAE, user.id);
            return rel;
        }

        public async Task CreateActivity_Step4_AssignDueDate(int ai_id, int proj_or_teamAE_id, int yy, int mm, int dd) {
            // The activity id is passed as a string. The first argument is fixed at 0 and the last
            // at an empty string.
            spSetDueDate.Go(dbAE, 0, ai_id.ToString(), yy, mm, dd, projTelbevex.id, proj_or_teamAE_id, "");
        }

        public async Task CreateActivity_Step5_CheckForAndAppendToPivotTable(int xo_id) {
            // captu.project.id is the same value as projTelbevex.id.
            await EPivot.CheckForAndAppendToPivotTableAsync(dbAE, dbDAD, captu.project.id, user.id, xo_id);
        }

        /// <summary>
        /// Only SUBMITTED, WIP_SUBMITTED and COMPLETE_VERIFIED_ISSUES are considered. Any other
        /// state returns without loading anything.
        /// </summary>
        public async Task PerformUpdate_ProcessRecurringActivity(effort eff) {
            if (eff.rs.B != ActivityRuleset.Category.Accountability) return;

            switch (eff.cs.NewState) {
                case State.SUBMITTED:
                case State.WIP_SUBMITTED:
                case State.COMPLETE_VERIFIED_ISSUES:

                    //assume loaded effort atts
                    if (eff.ai.SystemAtts[2].DataRec == null)
                        EObj.LoadAndPopulateSystemDataRecs_backendOnly(eff.ai, dbAE);

                    if (!eff.ai.SystemAtts[0].DataRec.vBoolean()) return; //must be a recurring activity

                    // The ruleset's records are loaded only when slot 1 is empty. Slot 1 holds the
                    // interval and slot 7 the trigger read below.
                    if (eff.rs.SystemAtts[1].DataRec == null)
                        EObj.LoadAndPopulateSystemDataRecs_backendOnly(eff.rs, dbAE);


                    //determine if we have a spawning trigger
                    bool spawn = false;
                    // The trigger stays SpawnOnCompleted when slot 7 is null, has no value or is
                    // not above 0. Otherwise the double is cast to the enum, so 2.0 becomes
                    // (RecurringTrigger)2.
                    ActivityRuleset.RecurringTrigger recurringTrigger = ActivityRuleset.RecurringTrigger.SpawnOnCompleted; //default
                    var dr = eff.rs.SystemAtts[7].DataRec;
                    if (dr != null && dr.v != null && dr.vDouble() > 0) recurringTrigger = (ActivityRuleset.RecurringTrigger)(int)dr.vDouble();
                    // SpawnOnSubmitted spawns on all three states, SpawnOnCompleted on
                    // WIP_SUBMITTED and COMPLETE_VERIFIED_ISSUES, and SpawnOnApproved only on
                    // COMPLETE_VERIFIED_ISSUES. With SpawnOnCompleted, a SUBMITTED change spawns
                    // nothing.
                    switch (recurringTrigger) {
                        case ActivityRuleset.RecurringTrigger.SpawnOnSubmitted:
                            switch (eff.cs.NewState) {
                                case State.SUBMITTED:
                                case State.WIP_SUBMITTED:
                                case State.COMPLETE_VERIFIED_ISSUES:
                                    spawn = true;
                                    break;
                            }
                            break;
                        case ActivityRuleset.RecurringTrigger.SpawnOnCompleted:
                            switch (eff.cs.NewState) {
                                case State.WIP_SUBMITTED:
                                case State.COMPLETE_VERIFIED_ISSUES:
                                    spawn = true;
                                    break;
                            }
                            break;
                        case ActivityRuleset.RecurringTrigger.SpawnOnApproved:
                            if (eff.cs.NewState == State.COMPLETE_VERIFIED_ISSUES) //release of data issues
                                spawn = true;
                            break;
                        default:
                            // The throw reaches Step3's catch, which records it under the
                            // "recurring" stage.
                            throw new ArgumentException("Spawn trigger not recognised.");
                    }
                    if (!spawn) return;
                    await PerformUpdate_CreateNewRecurringActivityAsync(eff);
                    break;
            }
        }

        private async Task PerformUpdate_CreateNewRecurringActivityAsync(effort eff) {

            var teamAE_id = this.teamAE_id; //only interested in creating activities at reviewer team side

            //update existing ai
            await UpdateDataRec(eff.ai.SystemAtts[0].DataRec, false);

            //create new ai
            try {
                // The old instance's slot 0 flag is cleared before this try, so if the steps below
                // fail the flag stays cleared and only the effort is marked as errored. A sim_id
                // of 0 or less leaves xo null.
                int sim_id = EActivityInstance.GetMySimObject(eff.ai.id, dbAE);
                XObj xo = null;
                if (sim_id > 0)
                    xo = DADInterop.Obj.GetNewObj(dbDAD, sim_id, projTelbevex.id);

                //name for new ai
                string desc_excluding_verb = "";
                // The name starts as the ruleset verb. With an external object it becomes "Verb:
                // D" and desc_excluding_verb takes D.
                string name_including_verb = eff.rs.Verb;
                if (xo != null) {
                    desc_excluding_verb = xo.D;
                    name_including_verb += ": " + xo.D;
                }
                //instance ints expect them to exist, so need to update first
                double inst = eff.ai.SystemAtts[2].DataRec.vDouble();
                // The new instance number is the old slot 2 value plus one, padded to four digits.
                // A stored 7 gives "0008", so the name ends in " '0008'".
                int instance_int = Convert.ToInt32(inst) + 1;
                var s = "0000" + instance_int.ToString();
                s = s.Substring(s.Length - 4);
                name_including_verb += " '" + s + "'";
                //

                //instance states
                var state = ActivityInstance.State.ASSIGNED;
                // A ruleset with an execution team starts the spawned instance as
                // WIP_SPAWNED_AWAITING_APPROVAL, and one without starts it as ASSIGNED. The same
                // state goes into the spawn event.
                if (eff.rs.ExecutionTeam != null) state = ActivityInstance.State.WIP_SPAWNED_AWAITING_APPROVAL;

                //fragmenting key steps into concise methods - do the spawn pt1 then catch the output
                var spawned_ai = await CreateActivity_Step1_InstanceFromRuleset(state, eff.rs, name_including_verb, sim_id, desc_excluding_verb);
                //

                await PerformUpdate_CreateNewRecurringActivity_PopulateAsync(eff.ai, spawned_ai, eff.rs, xo, instance_int, (int)state);
                // The spawned id is queued so that Step4 also refreshes its dates.
                processed_activities.Add(spawned_ai.id);

            } catch (Exception x) {
                eff.errorEncountered = true;
                eff.errorMessage = "Error creating instance for this effort. " + x.Message;
            }
        }
        /// <summary>
        /// Runs in this order: team links, next due date, the spawned instance's system records,
        /// plan due dates, then one event linked to both instances.
        /// </summary>
        private async Task PerformUpdate_CreateNewRecurringActivity_PopulateAsync(ActivityInstance old_ai, ActivityInstance spawned_ai, ActivityRuleset rs, XObj xo, int instance_int, int state) {
            // The execution team gets Execute and NotYetStarted at the default seq of 1.
            if (rs.ExecutionTeam != null)
                await CreateActivity_Step2_AssignToTeam(spawned_ai, rs.ExecutionTeam.id, enRequiredActions.Execute, enStatus.NotYetStarted);

            //link to each supporting team. I'm rolling this out beyond the initial reviewing team
            if (rs.SignoffTeams != null) {
                // Signoff teams get Approve and DueSoonNotStarted with seq 2, 3 and so on, in list
                // order. Two teams get 2 and 3.
                int seq = 2;
                foreach (var team in rs.SignoffTeams) {
                    await CreateActivity_Step2_AssignToTeam(spawned_ai, team.id, enRequiredActions.Approve, enStatus.DueSoonNotStarted, seq);
                    seq++;
                }
            }

            //compute next date, do it prior to appending instance int, so we can still get the date from the sysatt - the previous ai has been updated
            //sysatt5 - new next due dates
            var enum_RecurringDateSpawn = ActivityRuleset.RecurringDateSpawn.FromOldDate;
            // Slot 6 picks where the next date counts from. It falls back to FromOldDate when the
            // slot is null, empty or not above 0.
            var dr = rs.SystemAtts[6].DataRec;
            if (dr != null && dr.v != null && dr.vDouble() > 0) enum_RecurringDateSpawn = (ActivityRuleset.RecurringDateSpawn)(int)dr.vDouble();
            //

            //sysatt1 - next date due interval
            var interval = ActivityRuleset.RecurringIntervals.Yearly;
            // Slot 1 holds the interval, which falls back to Yearly the same way.
            dr = rs.SystemAtts[1].DataRec;
            if (dr != null && dr.v != null && dr.vDouble() > 0) interval = (ActivityRuleset.RecurringIntervals)(int)dr.vDouble();
            //

            //nested loop, loops until next due date is after current date
            DateTime nextDueDate = DateTime.Now;
            bool loop = true;
            switch (enum_RecurringDateSpawn) {
                case ActivityRuleset.RecurringDateSpawn.FromOldDate:
                    DateTime old_dt = DateTime.Now; //start position
                    // The old instance's slot 1 date is the start. A missing record, a
                    // non-positive value or a null vDate leaves the start at now.
                    dr = old_ai.SystemAtts[1].DataRec;
                    if (dr != null && dr.v != null && dr.vDouble() > 0) {
                        DateTime? tmp_dt = dr.vDate();
                        if (tmp_dt != null)
                            old_dt = tmp_dt.Value;
                    }
                    nextDueDate = old_dt;
                    while (loop) {
                        nextDueDate = ActivityRuleset.IncrementRecurringDate(nextDueDate, interval);
                        if (nextDueDate.Date > DateTime.Now.Date) break; //no time - between now and then is tricky and approximate
                    }
                    break;

                case ActivityRuleset.RecurringDateSpawn.FromToday:
                default:
                    // FromToday starts at today's midnight. Any mode value that is not recognised
                    // also lands here.
                    nextDueDate = DateTime.Now.Date; //start position
                    while (loop) {
                        nextDueDate = ActivityRuleset.IncrementRecurringDate(nextDueDate, interval);
                        if (nextDueDate.Date > DateTime.Now.Date) break; //no time - between now and then is tricky and approximate
                    }
                    break;
            }
            //

            //store updated sys atts before we do anything, using the params method
            await UpdateDataRec(spawned_ai.SystemAtts[2].DataRec, instance_int.ToString());
            // Slot 2 has just received the instance number as a string, slot 1 now gets the
            // computed date and slot 0 is set true. This way the spawned instance passes the
            // recurring gate when it is next submitted.
            await UpdateDataRec(spawned_ai.SystemAtts[1].DataRec, nextDueDate);
            await UpdateDataRec(spawned_ai.SystemAtts[0].DataRec, true);
            //update plan

            await PerformUpdate_CreateNewRecurringActivity_ProjectPlan(old_ai, spawned_ai, interval);

            //write UDE to table
            var ude = await CreateUserDrivenEvent(Category.RecurringActivitySpawned, -1, (int)ActivityInstance.State.Unknown, state, "Next recurring activity has been generated.", "");
            //create relationship from ai_id to ude_id
            Rel_ActivityInstance_UserDrivenEvent rel_udeai = new Rel_ActivityInstance_UserDrivenEvent();
            // One relation object is added twice: first for the spawned instance, then with idP
            // switched to the old one. Both activities point at the same event, created with team
            // -1 and state Unknown before.
            rel_udeai.idC = ude.id;
            rel_udeai.idP = spawned_ai.id; // ai_id;
            ERel.Add_backendOnly(rel_udeai, dbAE, user.id);
            rel_udeai.idP = old_ai.id;
            ERel.Add_backendOnly(rel_udeai, dbAE, user.id);
        }
        /// <summary>
        /// Assignments are fetched only when they are not cached on the old instance. Each one with
        /// a plan due date gives the spawned instance a due date under the assignment's parent id.
        /// </summary>
        private async Task PerformUpdate_CreateNewRecurringActivity_ProjectPlan(ActivityInstance old_ai, ActivityInstance spawned_ai, ActivityRuleset.RecurringIntervals interval) {
            if (old_ai.Assignments == null) {
                old_ai.Assignments = EActivityAssignments.GetAssignmentsForActivity(dbAE, old_ai.id);
            }
            foreach (var eap in old_ai.Assignments) {
                if (eap.Plan == null) continue; //either has a plan or not
                DateTime dt;
                if (eap.Plan.DueDate != null) {
                    //better options would be to automate it so that you can have due this month, due today, etc, but this does seem
                    //reasonable, putting it inside a big while loop to make sure there are no issues with time
                    dt = ActivityRuleset.IncrementRecurringDate((DateTime)eap.Plan.DueDate, interval);
                    // The date is stepped at least once and then until it is after today, so a
                    // plan due date far in the past still yields a future date.
                    while (dt.Date <= DateTime.Now.Date) {
                        dt = ActivityRuleset.IncrementRecurringDate((DateTime)dt, interval);
                    }

                    await CreateActivity_Step4_AssignDueDate(spawned_ai.id, eap.Parent.id, dt.Year, dt.Month, dt.Day);
                }
            }
        }

        /// <summary>
        /// Item1 is matched against InstanceAtts ids, and ids with no match are skipped without a
        /// message. Item2 is a string, so a date field needs ticks text and a bool field treats
        /// only "1" as true.
        /// </summary>
        public async Task PerformUpdate_DataChangesAsync(List<Tuple2_IntString> dataChanges, ActivityInstance loaded_ai) {
            if (dataChanges == null) return;

            foreach (var change in dataChanges) {
                var att = loaded_ai.InstanceAtts.FirstOrDefault(x => x.id == change.Item1);
                if (att != null) {
                    // An attribute with no record first gets an empty one. The id returned by
                    // EDat.Add_backendOnly is stored as idD, so the update below has a row to
                    // write.
                    if (att.DataRec == null) {
                        att.DataRec = new DataRec(att.id, loaded_ai.id, att.C, "");
                        att.DataRec.idD = EDat.Add_backendOnly(att.DataRec, dbAE, user.id);
                    }
                }
                if (att != null && att.DataRec != null) {
                    await UpdateDataRec(att.DataRec, change.Item2);
                }
            }
        }


        public async Task PerformUpdate_AdhocCustomDescriptionAsync(TrafficRouterCallInfo callInfo, effort eff) {
            // A null description means no change was asked for. Every later early return leaves a
            // message in callInfo instead.
            if (eff.cs.AdhocCustomDescription == null) return;
            if (eff.rs == null || eff.rs.B != ActivityRuleset.Category.Adhoc) {
                callInfo.msgs.Add($"Activity {eff.ai.id}: custom description not saved, its ruleset is not adhoc.");
                return;
            }
            //check that the team has access to edit this description
            if (!CanEditAdhocCustomDescription(eff.ai.id)) {
                callInfo.msgs.Add($"Activity {eff.ai.id}: custom description not saved, this user can not rename it.");
                return;
            }

            //get description attribute
            if (eff.ai.SystemAtts[6].DataRec == null) //rulesets have 0, ais have six to allow for backend customisation
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(eff.ai, dbAE);
            var dr_custom = eff.ai.SystemAtts[6].DataRec;
            if (dr_custom == null || dr_custom.idD == 0) {
                callInfo.msgs.Add($"Activity {eff.ai.id}: custom description not saved, it has no data record.");
                return;
            }

            //update description attribute
            string custom = eff.cs.AdhocCustomDescription;

            //update activity name - either replace using external object, or just use custom
            var dr = eff.ai.SystemAtts[3].DataRec;
            string objName = null;
            //skip this if the adhoc was spawned off another workflow
            if (dr == null || !dr.vBoolean()) {
                objName = GetLinkedExternalObjectDescription(eff);
            }
            // ReturnSQLString runs before the compare, so ai.D is checked against the same escaped
            // form that would be stored.
            var new_name = ActivityInstance.GetAdhocName(eff.rs.Verb, objName, custom).ReturnSQLString(true);

            await UpdateDataRec(dr_custom, custom);
            dr_custom.v = custom; //update the cached value
            // The description is saved and cached even when the computed name matches the current
            // one. Only the rename and its event are skipped.
            if (new_name == eff.ai.D) return;
            //update activity and track change
            var ude = await CreateUserDrivenEvent(Category.AdhocActivityRenameByTeam, teamAE_id, (int)eff.ai.C, (int)eff.ai.C, $"Activity renamed from '{eff.ai.D}' to '{new_name}'.", "");
            Rel_ActivityInstance_UserDrivenEvent rel_ude = new Rel_ActivityInstance_UserDrivenEvent();
            rel_ude.idP = eff.ai.id;
            rel_ude.idC = ude.id;
            ERel.Add_backendOnly(rel_ude, dbAE, user.id);
            // UpdateD gets the old and the new name, and the cached ai.D is then brought in line
            // with it.
            EObj.UpdateD(dbAE, eff.ai.id, eff.ai.D, new_name);
            eff.ai.D = new_name;
        }

        /// <summary>
        /// ... weird name, adhoc is loaded into each team, only one team should be able to rename it
        /// </summary>
        private bool CanEditAdhocCustomDescription(int ai_id) {
            // With no teamAE, every rename is allowed. With a team, that team needs an Execute
            // link to the activity; a team linked only for Approve is refused.
            if (teamAE == null) return true;

            Rel_Team_ActivityInstance rel_ta = new Rel_Team_ActivityInstance();
            rel_ta.idC = ai_id;
            var rel_tas = ERel.GetMatches_backendOnly(rel_ta, dbAE);
            // A null match list is refused. An empty list falls through the loop to false.
            if (rel_tas == null) return false;
            foreach (var rel_ta2 in rel_tas) {
                var rel = rel_ta2 as Rel_Team_ActivityInstance;
                if (rel.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.Execute && rel.idP == teamAE_id) return true;
            }
            return false;
        }


        private string GetLinkedExternalObjectDescription(effort eff) {
            // Sources are tried in order: the effort's own xo description if it is non-empty, then
            // the first external link of the activity. That link needs a positive rtB, and its
            // wrapper description is taken through null-conditional reads.
            if (eff.xo != null && !string.IsNullOrEmpty(eff.xo.D))
                return eff.xo.D;

            // Without a dbDAD connection, the external description cannot be resolved.
            if (dbDAD == null)
                return null;

            var objExternalLink_ai_xo_list = ERel.GetMatches_backendOnly(new Rel_ActivityInstance_ExternalObj {
                idP = eff.ai.id
            },dbAE);//liked to telbevex internal objects so we store them in AE
            
            if (objExternalLink_ai_xo_list == null || objExternalLink_ai_xo_list.Count == 0)
                return null;
        
            // Only the first relation is used when several exist.
            var objExternalLink_ai_xo = (Rel_ActivityInstance_ExternalObj)objExternalLink_ai_xo_list[0];
            if(objExternalLink_ai_xo.rtB <= 0)
                return null;

            return DADInterop.Obj.PopulateSimObjectWrapper(dbDAD, objExternalLink_ai_xo.rtB, projTelbevex.id)?.Obj?.D;
        }

        public async Task PerformUpdate_DataSignoffsAsync(List<Tuple2_BoolInt> dataSignoffs, int teamAE_id) {
            // A null or empty list returns before any database call. The team id comes in as a
            // parameter, and Step3 passes the field's value.
            if (dataSignoffs == null || dataSignoffs.Count == 0) return;
            EDat.UpdataDataSignoffValues(dbAE, dataSignoffs, teamAE_id, user.id);  //user.id = blended TL user id in app - review
        }

        /// <summary>
        /// Needs eff.rs.Template and dbDAD to be set. Template attributes are refreshed first, then
        /// the external special attributes for the same activity.
        /// </summary>
        public async Task PerformUpdate_DataSync(effort eff) {
            //v120 using new params wrappers (EObj etc), time lag is fine for this step
            spUpdateTemplateAtts.Go(dbAE, eff.rs.Template.id, user.id, eff.ai.id, true, dbDAD.Params);
            await ExternalSpecialAttributePopulator.PopulateForActivity(dbAE, dbDAD, projTelbevex.id, user.id, eff.ai.id); //v120
        }


        //-----------------------
        // special activity functions
        //-----------------------
        public async Task UpdateAssignments_AllocateExecuteTeam(List<int> ai_ids, Obj allocate_to_teamAE) {
            // A null or empty id list returns before any event is created.
            if (ai_ids == null || ai_ids.Count == 0) return;

            string comment = "";
            var cat = Category.ParentAllocateTeam;
            // A non-null target must have A equal to ELabels.tTeam_AE, otherwise the method throws
            // before anything is written. A null target unassigns the team with id 0 and keeps the
            // ParentAllocateTeam category.
            if (allocate_to_teamAE != null && allocate_to_teamAE.A != ELabels.tTeam_AE) throw new Exception("Invalid parameters, unable to allocate to parent.");
            if (allocate_to_teamAE != null) {
                var team = (Team)EObj.GetNewObj(dbAE, allocate_to_teamAE.id);
                cat = Category.ParentReallocateTeam;
                comment = "Execution team changed to " + team.D;
            } else {
                comment = "Execution team has been unassigned.";
            }
            // One event, with team 0 and states 0, covers the whole batch.
            var ude = await CreateUserDrivenEvent(cat, 0, 0, 0, comment, "");

            Rel_ActivityInstance_UserDrivenEvent fut_rel = new Rel_ActivityInstance_UserDrivenEvent();
            fut_rel.idC = ude.id;
            // The same relation object is reused, with idP changed for each activity. Each
            // Add_backendOnly call writes one row, and all rows point to the single event.
            Rel_ActivityInstance_UserDrivenEvent rel = fut_rel;

            var teamAE_id = 0;
            if (allocate_to_teamAE != null) teamAE_id = allocate_to_teamAE.id;
            foreach (var ai_id in ai_ids) {
                EActivityInstance.UpdateParentAssignments_AllocateExecuteTeam(dbAE, ai_id, teamAE_id);
                rel.idP = ai_id;
                ERel.Add_backendOnly(rel, dbAE, user.id);
            }
        }
        public async Task UpdateAssignments_AllocateTeamMembers(List<int> ai_ids, List<int> allocate_to_teamMemberB2is) {
            if (ai_ids == null || ai_ids.Count == 0) return;

            //allocate to each user
            foreach (var ai_id in ai_ids) {
                // Every activity is allocated under the uploader's teamAE_id, and no user driven
                // event is recorded for this change.
                EActivityInstance.UpdateParentAssignments_AllocateTeamMembers(dbAE, ai_id, teamAE_id, allocate_to_teamMemberB2is);
            }
        }

        // model update - doesn't require a trigger email - as long as they refresh in the gateway, it'll work in the app
        // changed so UI will call but will also be able to call internally (ie not via traffic router)     
        public async Task UpdateAssignments_AllocateUserCategory(List<int> ai_ids, string categoryTag) {
            // The category is the same in both branches; only the comment changes. A null or empty
            // tag records a removal.
            if (ai_ids == null || ai_ids.Count == 0) return;
            string comment;
            var cat = Category.AssignToUserCategory;
            if (String.IsNullOrEmpty(categoryTag)) {
                cat = Category.AssignToUserCategory;
                comment = $"User Category assignment has been removed.";
            } else {
                cat = Category.AssignToUserCategory;
                comment = $"Assigned to User Category '" + categoryTag + "'.";
            }
            // One event under teamAE_id covers every id. Each activity gets its own relation to it
            // below.
            var ude = await CreateUserDrivenEvent(cat, teamAE_id, 0, 0, comment, "");
            Rel_ActivityInstance_UserDrivenEvent rel = new Rel_ActivityInstance_UserDrivenEvent();
            rel.idC = ude.id;

            foreach (var ai_id in ai_ids) {
                EActivityInstance.UpdateAssignments_AllocateUserCategory(dbAE, ai_id, categoryTag, user.id);
                rel.idP = ai_id;
                ERel.Add_backendOnly(rel, dbAE, user.id);
            }
        }

        /// <summary>
        /// Every event is attributed to the captu user on dbAE. The call runs synchronously inside
        /// the async wrapper.
        /// </summary>
        public async Task<UserDrivenEvent> CreateUserDrivenEvent(Category category, int teamAE_id, int stateBefore, int stateAfter, string systemComment, string userComment) {
            return EUserDrivenEvent.CreateUserDrivenEventInstance(dbAE, user.id, category, teamAE_id, stateBefore, stateAfter, systemComment, userComment);
        }

        /// <summary>
        /// With rs_id 0, the id comes from the activity's loaded ruleset, and null is returned if
        /// it has none. A cached ruleset with the same id then takes the place of the one just
        /// fetched.
        /// </summary>
        public async Task<ActivityRuleset> GetRuleset(int rs_id, effort eff) {
            bool foundRSCachedLocally = false;
            ActivityRuleset rs = null;
            if (rulesets == null) rulesets = new List<ActivityRuleset>();
            if (rs_id == 0) {
                rs = EActivityInstance.GetMyLoadedRuleset(dbAE, eff.ai.id);
                if (rs == null) return null;
                rs_id = rs.id;
                foundRSCachedLocally = false; //should still get ruleset, in case sql updated
            }
            foreach (var ruleset in rulesets) {
                if (ruleset.id == rs_id) {
                    rs = ruleset;
                    foundRSCachedLocally = true;
                    break;
                }
            }
            // On a cache miss, the fully loaded ruleset is fetched and cached. If that throws, the
            // error is traced rather than rethrown and rs keeps its earlier value: null for a
            // given id, or the GetMyLoadedRuleset result when rs_id was 0.
            if (foundRSCachedLocally == false) {
                // The call info is labelled with the ruleset id so the traced message can be
                // matched to it.
                TrafficRouterCallInfo callInfo = new TrafficRouterCallInfo(System.Reflection.MethodBase.GetCurrentMethod().Name + " " + rs_id);
                try {
                    rs = GetFullyLoadedRuleset.Go(dbAE, callInfo, rs_id);
                    rulesets.Add(rs);
                } catch (Exception ex) {
                    callInfo.SetException(ex);
                    Trace.TraceError("Error: " + String.Join(",", callInfo.msgs));
                } finally {
                    // Stop runs in finally, so it happens on both the success path and the error
                    // path.
                    callInfo.Stop();
                }
            }
            return rs;
        }

        /// <summary>
        /// Returns 0 when Step2 recorded no event for the pair. Step3 then relates the activity to
        /// event id 0.
        /// </summary>
        public async Task<int> GetUserDrivenState_id(State sourceState, State destState) {
            var tuple = state_ude_list.FirstOrDefault(x => x.Item1 == sourceState && x.Item2 == destState);
            if (tuple != null)
                return tuple.Item3;
            return 0;
        }

        //if dataRecord of supported type (int, float, long, bool), else exception is thrown
        //done to simplify passing changes
        //can pass string as new value because change recs store values as string
        public async Task UpdateDataRec(DataRec dr, object newValue) {
            // The write depends on the record's dt. For dateno, a DateTime is written as a date,
            // text that parses as a long is written as ticks, and any other text, such as "",
            // writes null.
            switch (dr.dt) {
                case DataAtt.DataTypes.dateno:
                    if (newValue is DateTime) //if given datetime, quick
                        EDat.UpdateDate_backendOnly(dbAE, dr.idD, (DateTime)newValue, user.id);
                    else { //then given a date in the dt record
                        if (Int64.TryParse(newValue.ToString(), out long ticks)) {
                            EDat.UpdateDateTicks(dbAE, dr.idD, ticks, user.id);
                        } else {
                            EDat.UpdateDateTicks(dbAE, dr.idD, null, user.id);
                        }
                    }
                    break;

                case DataAtt.DataTypes.bool_sysStatus:
                    bool val = false;
                    // For bool_sysStatus, the string "1" gives true and every other string gives
                    // false. Any value that is not a string must be a bool, or the cast throws.
                    if (newValue is string a) {
                        if (a == "1") val = true;
                        else
                            val = false;
                    } else
                        val = (bool)newValue;
                    EDat.UpdateBool_backendOnly(dr, dbAE, val, user.id);
                    break;

                default:
                    //storing an AI data field
                    EDat.Update_backendOnly(dr, dbAE, (String)newValue, user.id);
                    break;
            }
        }
    }
}
