/*
 * Holds one change set together with the activity instance, ruleset and optional DAD object it
 * acts on, and prepares them before the change is applied. InitAsync first tries to load the DAD
 * object named by the change set. It then either creates a new activity, when a raising template
 * is given, or loads the existing one. After that it loads the ruleset and, if needed, the
 * activity's data attributes from the ruleset template. Failures are not thrown out of
 * initialisation: they set errorEncountered and errorMessage and cut the sequence short, so
 * callers must check those fields after awaiting InitAsync. Finally the requested new state is
 * adjusted for a set of special circumstances.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.ChangeSetManagement;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.DADInterop;
using Microsoft.Azure.NotificationHubs;
using Newtonsoft.Json;
using static Telbevex.Base.Objects.ActivityInstance;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.ChangeSetManagement {
    public class effort {

        public ActivityInstance ai       { get; set; }
        public ChangeSet        cs       { get; set; }
        public ActivityRuleset  rs       { get; set; }
        /// <summary>
        /// Set by InitAsync and Init_NeedsActivityCreatedAsync instead of throwing; once true,
        /// errorMessage holds the reason.
        /// </summary>
        public bool             errorEncountered = false;
        public string           errorMessage;

        /// <summary>
        /// DAD object linked to the effort; stays null when the change set names none or the lookup
        /// throws, and then a new activity gets DAD id 0 and no pivot table append.
        /// </summary>
        public XObj xo;

        /// <summary>
        /// Order matters: xo must be resolved before activity creation, because creation reads its
        /// name and id; rs may already be set by the caller, in which case it is not reloaded.
        /// </summary>
        public async Task InitAsync(ChangeSetUploader csu, ChangeSetPayload.enSpecialCircumstances specialCircumstances) {

            // If DAD object id specified for which DAD object should be used then use that
            if (cs.Raising_SimObj_Manual_Id > 0) {
                // A failed lookup is swallowed so the effort can still proceed without a DAD
                // object.
                try {
                    xo = DADInterop.Obj.GetNewObj(csu.dbDAD, cs.Raising_SimObj_Manual_Id, cs.Project_id);
                } catch (Exception) {
                    xo = null;
                }
            }

            #region "Create activity if needed"
            // A positive raising template id means a new activity is needed; otherwise an existing
            // activity id is used, but only when no activity instance was supplied already.
            if (cs.Raising_Template_id > 0) {

                // create a new activity for the effort with values
                await Init_NeedsActivityCreatedAsync(csu);
                // else activity was previously created
            } else if (cs.Activity_id > 0 && this.ai == null) {
                ai = Telbevex.Ext.ADO.Extensions.EActivityInstance.GetNewObj(csu.dbAE, cs.Activity_id);
            }

            // Catches the cases where no activity could be created or loaded; the message here
            // replaces any message set during creation.
            if (this.ai == null) {
                errorEncountered = true;
                errorMessage     = "Activity instance can not be null for this effort.";
                return;
            }

            if(this.rs == null) {
                // GetRuleset receives this effort as well as the ruleset id.
                this.rs = await csu.GetRuleset(cs.Raising_Ruleset_id, this);
            }
            if(this.rs == null) {
                errorEncountered = true;
                errorMessage     = "Error loading ruleset for this effort.";
                return;
            }

            #endregion
            #region "Load template and data atts if requied"

            // If Effort data is DELETED then Activity data is already populated
            if (this.ai.InstanceAtts == null || this.ai.InstanceAtts.Count == 0) {
                // If BEND then we don't need to worry about template and DataRecs
                if (cs.NewState != ActivityInstance.State.BEND) {
                    //Load DataRecs associated with Activity and Load Template for Activity
                    List<DataRec> drs = ADO.Extensions.EActivityInstance.LoadExistingTemplateDataRecs_Step1(csu.dbAE, ai.id);
                    // Step 1 reads the activity's stored DataRecs and Step 2 matches them to the
                    // ruleset template's attributes, so rs must already be loaded at this point.
                    ai.InstanceAtts = ADO.Extensions.EActivityInstance.LoadExistingTemplateDataRecs_Step2(drs,this.rs.Template);
                }
            }
            #endregion

            //If CREATING then set activity state to created
            if (ai.C == ActivityInstance.State.CREATING) {
                // An activity still marked CREATING is moved to CREATED before any target state is
                // chosen.
                ai.C = ActivityInstance.State.CREATED;
            }

            // Take state to SPECIFIC state
            //  - need to consider that we might be attempting to transition to a state that is outside allowable ones.  
            //     In this case just transition by the primary half-state.
            if (cs.NewState == ActivityInstance.State.INSTANTIATING) {
                // An INSTANTIATING request is replaced by a concrete target only when the
                // activity's current state matches the circumstance; otherwise NewState stays
                // INSTANTIATING. Example: ActuallyBeginWork on a TASKED activity sets IN_PROGRESS,
                // but on a READY activity leaves the request unchanged.
                switch (specialCircumstances) {
                    case ChangeSetPayload.enSpecialCircumstances.ActuallyBeginWork:
                        if (ai.C == ActivityInstance.State.TASKED) {
                            cs.NewState = ActivityInstance.State.IN_PROGRESS;
                        }
                        break;
                    case ChangeSetPayload.enSpecialCircumstances.ActuallySetAsReady:
                        if (ai.C == ActivityInstance.State.IN_PROGRESS) {
                            cs.NewState = ActivityInstance.State.READY;
                        }
                        break;
                    // Finishing work on an IN_PROGRESS activity sends it back to TASKED.
                    case ChangeSetPayload.enSpecialCircumstances.ActuallyFinishWork:
                        if (ai.C == ActivityInstance.State.IN_PROGRESS) {
                            cs.NewState = ActivityInstance.State.TASKED;
                        }
                        break;
                    // Rejection of a READY activity sends it back to IN_PROGRESS.
                    case ChangeSetPayload.enSpecialCircumstances.AttemptRejectionAndOnToNextState:
                        if (ai.C == ActivityInstance.State.READY) {
                            cs.NewState = ActivityInstance.State.IN_PROGRESS;  //  task was ready, but is now in progress, which is state 10 and so we can finish it
                        }
                        break;
                }
            }


        }

        /// <summary>
        /// Builds the activity through the uploader in five steps: instance from ruleset, team
        /// assignment, link to the raising user, due date and pivot table append. Any exception
        /// stops the remaining steps and is recorded in errorMessage instead of being thrown.
        /// </summary>
        private async Task Init_NeedsActivityCreatedAsync(ChangeSetUploader csu) {

            int teamAE_id = csu.teamAE_id;

            //create the activity
            try {

                // Loads the ruleset here only when a positive id is given, since rs.Verb is needed
                // for the name below.
                if (this.rs == null) {
                    if (cs.Raising_Ruleset_id > 0) {
                        this.rs = await csu.GetRuleset(cs.Raising_Ruleset_id,this);
                    }
                }

                string eD = cs.Raising_Desc;
                string activityName = null;
                int dadid = 0;
                // Without a DAD object the name is built from the verb and description alone, and
                // the DAD id passed on is 0.
                if (this.xo != null) {
                    activityName = this.xo.D;
                    dadid = this.xo.id;
                }

                string newActivityName = ActivityInstance.GetAdhocName(rs.Verb,
                                                                        activityName,
                                                                        cs.Raising_Desc);
                // Name and description are passed through ReturnSQLString(true) before being
                // stored.
                this.ai = await csu.CreateActivity_Step1_InstanceFromRuleset(
                                                            ActivityInstance.State.INSTANTIATING,
                                                            rs,
                                                            newActivityName.ReturnSQLString(true),
                                                            dadid,
                                                            eD.ReturnSQLString(true));

                // A COMMITTED target gets team status Ready and any other target gets Tasked; both
                // assign the team as Accountable.
                if (cs.NewState == ActivityInstance.State.COMMITTED) {
                    //assign the activity to the team using requiredactions and status
                    await csu.CreateActivity_Step2_AssignToTeam(this.ai,
                                                                teamAE_id,
                                                                Rel_ActivityRuleset_Teams.enRequiredActions.Accountable,
                                                                Rel_Team_ActivityInstance.enStatus.Ready,
                                                                1
                                                                );
                } else {
                    await csu.CreateActivity_Step2_AssignToTeam(this.ai,
                                                                teamAE_id,
                                                                Rel_ActivityRuleset_Teams.enRequiredActions.Accountable,
                                                                Rel_Team_ActivityInstance.enStatus.Tasked,
                                                                1
                                                                );
                }

                //Link to user that raised it (if not via API)
                await csu.CreateActivity_Step3_LinkToUserWhoRaised(this.ai.id);

                // The change set now refers to the created activity rather than only the template.
                cs.Activity_id = this.ai.id;

                // The due date step receives the team id when it is positive, otherwise the
                // project id.
                int fromProjectID = csu.projTelbevex.id;
                if (csu.teamAE_id > 0 ) {
                    fromProjectID = csu.teamAE_id;
                }

                // assign a due date to the activity
                if (csu.skipDueDateAssignment == false) {
                    // Today's local date is the base for the due date.
                    await csu.CreateActivity_Step4_AssignDueDate(this.ai.id,
                                                                    fromProjectID,
                                                                    DateTime.Now.Year,
                                                                    DateTime.Now.Month,
                                                                    DateTime.Now.Day);
                }

                // The pivot table append needs a DAD object with a positive id.
                if (csu.skipPivotTableAppend == false) {
                    if (xo != null && xo.id > 0) {
                        await csu.CreateActivity_Step5_CheckForAndAppendToPivotTable(xo.id);
                    }
                }


            } catch (Exception ex) {
                errorEncountered = true;
                errorMessage     = "Error creating instance for this effort. " + ex.Message;
                return;
            }

        }


    }

}
