/*
 * Processes one uploaded change-set payload from start to finish. It first records a receipt in
 * the AE database and stops early if the same submission was already uploaded. It then runs a
 * ChangeSetUploader through its numbered steps: create efforts, create user-driven events, update
 * each effort, and update the date table. Special-circumstance reassignment, when the payload asks
 * for it, runs between Step1 and Step2. After that it sends push notifications if a hub is enabled
 * and a Telbevex connection was given, and sends email if addresses were supplied. Each stage logs
 * a timed message into callInfo.msgs, and the serialised callInfo is written back onto the
 * receipt.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using static Telbevex.Base.Extensions;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.ChangeSetManagement;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.Notifications;
using SendGrid;
using SendGrid.Helpers.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.ChangeSetManagement
{
    /// <summary>
    /// Stateless entry point: every call builds its own ChangeSetUploader, so nothing is shared
    /// between calls except the static NotificationHubConfig settings it reads.
    /// </summary>
    public static class ProcessPayload
    {
        private const bool DEBUG_EnableTestSend = true;

        /// <param name="dbTelbevex">
        /// DbConn for the Telbevex database.
        /// null in ADO mode — push notifications are skipped.
        /// </param>
        public static async Task<TrafficRouterCallInfo> Go(
                                            TrafficRouterCallInfo callInfo,
                                            ChangeSetPayload payload,
                                            PayloadReceipt.ReceivalMethods receivalMethod,
                                            ClientAssetProjectTeamUser captu,   
                                            Project projAE,
                                            Team teamAE,
                                            Team teamTelbevex,
                                            DbConn dbTelbevex,
                                            DbConn dbAE,
                                            DbConn dbDAD)
        {
            // The callInfo passed in is filled and returned. result_int gets the receipt id,
            // duplicatePayloadId gets the duplicate check result, result_ints gets the activity
            // instances raised by rulesets, and msgs gets the step log.
            callInfo.msgs.Add($"Payload received containing {payload.ChangeSets.Count} changesets.");
            // This one uploader instance carries state through the steps below. That state
            // includes the receipt set next, the ude_ fields set before Step2, and the efforts and
            // state_ude_list read after the steps, so its steps are called in sequence on the same
            // object.
            var csu = new ChangeSetUploader(captu, projAE, teamAE, teamTelbevex, dbAE, dbDAD);

            double function_start_time = 0.0;
            callInfo.msgs.Add("Creating payload receipt");
            // function_start_time is reused as the start mark of each stage; the difference from
            // GetElapsed is what gets appended to that stage's message.
            function_start_time= callInfo.GetElapsed();
            csu.payloadReceipt = new PayloadReceipt();
            // The receipt is stored before any change set is applied. The call returns a tuple:
            // Item1 is the new object id and Item2 is the list of system attributes whose data
            // records are filled in below.
            var receipt_sys = Extensions.EObj.AddAndReturnIdAndSystemData_backendOnly(csu.payloadReceipt, dbAE);
            csu.payloadReceipt.id= receipt_sys.Item1;
            csu.payloadReceipt.SystemAtts= receipt_sys.Item2;
            
             // Serialise the receipt's payload data, but first strip out bulk file content from ude_fileAdditions
            // so the DB copy stays small.
            var savedAdditions = payload.ude_fileAdditions;
            // The field is nulled only for the length of the serialisation and then restored,
            // because the same list is handed to the uploader before Step2 and must still be
            // present there.
            payload.ude_fileAdditions = null;
            string payload_json = payload.SerializeToJson();
            payload.ude_fileAdditions = savedAdditions;

            // Each EDat call writes into the data record behind one receipt attribute. It casts
            // the enSystemDataType value to an index into SystemAtts and updates the idD row of
            // that record, with captu.user.id as the updating user.
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.Payload].DataRec.idD, payload_json, captu.user.id);
            EDat.UpdateDateTicks(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.CalledAt].DataRec.idD, DateTime.UtcNow.Ticks, captu.user.id);
            // The receival method is stored as the text of its integer value, not its name.
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.ReceivalMethod].DataRec.idD, ((int)receivalMethod).ToString(), captu.user.id);
            // effort_count records the number of change sets in the payload.
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.effort_count].DataRec.idD, payload.ChangeSets.Count.ToString(), captu.user.id);
            EDat.UpdateDateTicks(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.device_submitted_at].DataRec.idD, payload.LocalClientSubmittedTicks, captu.user.id);
            // Stores the client's unique action id on the receipt; the duplicate check that
            // follows receives both the new receipt id and the payload.
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.device_guid].DataRec.idD, payload.LocalClientUniqueActionId, captu.user.id);
            
            // Set before the duplicate check, so the caller gets the new receipt id even when
            // processing stops early.
            callInfo.result_int = (int)csu.payloadReceipt.id;
            // [^1] is the last message in the list, here the "Creating payload receipt" line,
            // which gets the timing and receipt id appended.
            callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms. Receipt id: {csu.payloadReceipt.id}";

            // Check for a duplicate payload (same device GUID already processed)
            var pauth = EPayload.PayloadAlreadyUploaded(dbAE, (int)csu.payloadReceipt.id, payload);
            // A positive pauth is treated as the id of an earlier upload of this submission; zero
            // or less means processing continues.
            callInfo.duplicatePayloadId = pauth;
            // On this path no change set is applied, nothing is notified, and the receipt never
            // gets its Response or ElapsedTimeMilliseconds values, since those are written only at
            // the end of the method.
            if (pauth>0)
            {
                callInfo.msgs.Add($"Payload uniqueness already exists with id: {pauth}, assumed duplicate call to the API, process exiting.");
                function_start_time= callInfo.GetElapsed();
                return callInfo;
            }

            #region Bulk load the activities (in the "To Do" stage)
            callInfo.msgs.Add("Bulk loading activities");
            function_start_time= callInfo.GetElapsed();
            // Awaited in full, so the reassignment block and Step2 start only after every change
            // set has been turned into an effort.
            await csu.Step1_AddChangeSets_and_CreateEffortAsync(payload);
            callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";

            // Apply SpecialCircumstances to the freshly created activity instances.
            // Runs BEFORE Step2.
            if (payload.SpecialCircumstances != ChangeSetPayload.enSpecialCircumstances.NotSpecified)
            {
                // Only change sets with a positive Activity_id are collected. If none qualify,
                // each update call below receives an empty list.
                var special_circumstance_ai_ids = new List<int>();
                foreach (var cs in payload.ChangeSets)
                {
                    if (cs.Activity_id > 0)
                    {
                        special_circumstance_ai_ids.Add(cs.Activity_id);
                    }
                }

                // The count logged here can include repeats, because an Activity_id that appears
                // in two change sets is added twice.
                callInfo.msgs.Add($"Processing SpecialCircumstances {payload.SpecialCircumstances} for {special_circumstance_ai_ids.Count} activities.");
                function_start_time = callInfo.GetElapsed();

                // Two independent concerns per circumstance:
                //   TEAM assignment    — which exec team and/or team members execute this
                //   USER category      — which individuals inside that team get the work
                switch (payload.SpecialCircumstances)
                {
                    // Only the first id of SpecialCircumstances_ids is used, wrapped in a Team
                    // that carries nothing but that id; with ids [42, 7] the execution team
                    // becomes 42 and 7 is ignored.
                    case ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam:
                        // Team only; category left null.
                        await csu.UpdateAssignments_AllocateExecuteTeam(special_circumstance_ai_ids, new Team { id = payload.SpecialCircumstances_ids[0]});
                        break;

                    // Here SpecialCircumstances_ids is read as user ids. Members are assigned
                    // first and the user category is then cleared with null.
                    case ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers:
                        // Keep existing team; assign the given members, category left null.
                        await csu.UpdateAssignments_AllocateTeamMembers(special_circumstance_ai_ids, payload.SpecialCircumstances_ids);
                        await csu.UpdateAssignments_AllocateUserCategory(special_circumstance_ai_ids, null);
                        break;

                    // Null is passed as the team, so the executor team update runs with no team
                    // value.
                    case ChangeSetPayload.enSpecialCircumstances.ReassignAndRedirectRedo:
                        // Reassign executor team; no team given.
                        await csu.UpdateAssignments_AllocateExecuteTeam(special_circumstance_ai_ids, null);
                        break;

                    // Both members and user category are set to null; no ids from the payload are
                    // used.
                    case ChangeSetPayload.enSpecialCircumstances.RedirectToMembers:
                        // Reset members and user category.
                        await csu.UpdateAssignments_AllocateTeamMembers(special_circumstance_ai_ids, null);
                        await csu.UpdateAssignments_AllocateUserCategory(special_circumstance_ai_ids, null);
                        break;

                    // The order matters: the category from the payload is applied first, and
                    // members are cleared afterwards.
                    case ChangeSetPayload.enSpecialCircumstances.AssignToUserCategory:
                        // Apply the user category, then reset members.
                        await csu.UpdateAssignments_AllocateUserCategory(special_circumstance_ai_ids, payload.SpecialCircumstances_UserCategory);
                        await csu.UpdateAssignments_AllocateTeamMembers(special_circumstance_ai_ids, null);
                        break;

                    // Only the category is cleared; team and member assignments are left as they
                    // are.
                    case ChangeSetPayload.enSpecialCircumstances.ResetToCategoryDefaultAndCheckAssignment:
                        // Reset user category.
                        await csu.UpdateAssignments_AllocateUserCategory(special_circumstance_ai_ids, null);
                        break;
                }

                // The switch has no default, so any other SpecialCircumstances value makes no
                // assignment change but still gets this timing appended.
                callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
            }



            #endregion

            


            #region Web process each line (activities in the "To Do" stage)
                callInfo.msgs.Add($"Creating event(s).");
            function_start_time= callInfo.GetElapsed();
            // ude_fileAdditions goes to Step2_CreateUserDrivenEventsAsync via the uploader
            csu.ude_systemComments = payload.ude_systemComments;
            csu.ude_userComments = payload.ude_userComments;
            csu.ude_fileAdditions = payload.ude_fileAdditions;

            // All events created by this path are tagged with the DeviceApp category.
            await csu.Step2_CreateUserDrivenEventsAsync(global::Telbevex.Base.Objects.UserDrivenEvent.Category.DeviceApp);
            // Item3 of each state_ude_list tuple is taken as the event id. These ids are logged
            // and passed into every push notification payload below.
            var ude_ids = csu.state_ude_list.Select(u => u.Item3).ToList();
            callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms and resulted in event ids {string.Join(", ", ude_ids)}";
            #endregion

            #region Loop through the effort objects
            // A fresh list, so result_ints holds only ids produced by this call.
            callInfo.result_ints= new List<int>();
            // Each effort runs in its own try block. A failure is recorded through SetException
            // and the loop moves on to the next effort, and the failed effort gets no timing
            // appended.
            foreach (var eff in csu.efforts)
            {
                try
                {
                    callInfo.msgs.Add($"Processing activity {eff.cs.Activity_id} {eff.cs.Raising_Ruleset_id} {eff.cs.Raising_Template_id} {eff.cs.Raising_Desc} at local server time {DateTime.Now.ToLongTimeString()}...");
                    function_start_time = callInfo.GetElapsed();
                    // callInfo is passed into Step3 so the step can log to the same message list
                    // and result object.
                    await csu.Step3_PerformUpdateForEffort(callInfo, eff);
                    // Only efforts raised by a ruleset that produced a saved activity instance
                    // report an id. For example, efforts with (ruleset 5, ai.id 310) and (ruleset
                    // 0, ai.id 311) give result_ints [310].
                    if ((eff.cs.Raising_Ruleset_id>0) && (eff.ai != null) && (eff.ai.id>0))
                    { 
                        callInfo.result_ints.Add(eff.ai.id);
                    }
                    callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
                }
                catch (Exception e)
                {
                    callInfo.SetException(e);
                }
            }
            #endregion



            #region Update date table for all efforts
            callInfo.msgs.Add($"Update date table for all efforts.");
            function_start_time= callInfo.GetElapsed();
            // Runs once after the loop over every effort, including any whose Step3 threw.
            await csu.Step4_UpdateDateTableForAllEfforts();
            callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
            #endregion
            



#region Push notifications — assignment + submitted-for-approval
    // Build list of activity ids this payload touched — used by the assignment notifier.
    var push_ai_ids = payload.ChangeSets
        .Where(c => c.Activity_id > 0)
        .Select(c => c.Activity_id)
        .ToList();

    // Push notifications need both an enabled hub configuration and a Telbevex connection.
    // push_ai_ids keeps repeated Activity_id values, so its Count, used as the activity count in
    // the assignment notice, counts change sets rather than distinct activities.
    if (NotificationHubConfig.IsEnabled && dbTelbevex != null)
    {
        // The null-conditional prints an empty team id when teamTelbevex is null.
        callInfo.msgs.Add($"Push notifications: evaluating {push_ai_ids.Count} activit{(push_ai_ids.Count==1?"y":"ies")} with SpecialCircumstances={payload.SpecialCircumstances}, teamTelbevex={teamTelbevex?.id}.");
        // ── 1. Activity assignment notification ────────────────────────────────
        // Covers AssignToExecutionTeam, AssignToTeamMembers and AssignToUserCategory.
        await ProcessPayload.SendAssignmentNotificationsAsync(
            callInfo, payload, push_ai_ids, ude_ids, captu, teamTelbevex, dbTelbevex, dbAE);

        // ── 2. Submitted for approval notification ─────────────────────────────
        // Fires for activities whose new state is TM_DoneAndAwaitingCheckBy_TL.
        await ProcessPayload.SendSubmittedForApprovalNotificationsAsync(
            callInfo, payload, ude_ids, captu, teamTelbevex, dbTelbevex);

        // ── 3. Ready for review notification ───────────────────────────────────
        // Fires for activities whose new state is TL_ExecutionTeamApprovedNeedsCheckingTeams.
        // Notifies all leaders of the assigned checking team.
        await ProcessPayload.SendReviewTeamNotificationsAsync(
            callInfo, payload, ude_ids, captu, dbTelbevex, dbAE);
        }
        else
        {
            // Logs which of the two conditions blocked the notifications so the receipt response
            // shows why nothing was sent.
            callInfo.msgs.Add($"Push notifications skipped: NotificationHubConfig.IsEnabled={NotificationHubConfig.IsEnabled}, dbTelbevex={(dbTelbevex!=null? "available" : "null (ADO mode)")}.");
        }
            #endregion




           
            #region Email send
            // Email runs only for a non-null, non-empty address list; the subject is passed as
            // given.
            if (payload.Emails != null && payload.Emails.Count > 0)
            {
                callInfo.msgs.Add($"Email option requested for {payload.Emails.Count} addresses, subject '{payload.EmailSubject}'.");
                function_start_time = callInfo.GetElapsed();
                await csu.Step5_EmailNotifsForAllEfforts(callInfo, payload.Emails, payload.EmailSubject);
            }
            #endregion

            // Stop is called before callInfo is serialised, and elapsed is read only after it, for
            // the two final receipt updates.
            callInfo.Stop();


            //Update the log entry with the results
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.Response].DataRec.idD, callInfo.SerializeToJson(), captu.user.id);

            // Stores the total elapsed value as text on the receipt alongside the serialised
            // response.
            EDat.UpdateString(dbAE, (int)csu.payloadReceipt.SystemAtts[(int)PayloadReceipt.enSystemDataType.ElapsedTimeMilliseconds].DataRec.idD, callInfo.elapsed.ToString(), captu.user.id);

            // Returned whether or not individual efforts or notifications failed; failures are
            // visible only through SetException and msgs.
            return callInfo;
        }


        // ═════════════════════════════════════════════════════════════════════
        // SendAssignmentNotificationsAsync
        //
        // Notifies the users affected by an assignment SpecialCircumstance:
        //   AssignToTeamMembers   — the user ids given in the payload
        //   AssignToUserCategory  — the users of the Telbevex team in that category
        //   AssignToExecutionTeam — the leaders of the Telbevex team mapped to the AE team
        // ═════════════════════════════════════════════════════════════════════
        private static async Task SendAssignmentNotificationsAsync(
            TrafficRouterCallInfo callInfo,
            ChangeSetPayload      payload,
            List<int>             ai_ids,
            List<int>             ude_ids,
            ClientAssetProjectTeamUser captu,
            Team                  teamTelbevex,
            DbConn                dbTelbevex,
            DbConn                dbAE)
        {
            // The whole body is inside one try block. Any exception is logged as non-fatal and the
            // method returns normally, so Go continues with the next notifier.
            try
            {
                // notify_user_ids stays null for any circumstance other than the three handled
                // below, which sends control to the skip branch at the end.
                List<int> notify_user_ids = null;
                // ac is the number of collected activity ids, repeats included, and drives both
                // the wording and the single-activity id below.
                int ac = ai_ids.Count;
                string assign_title = null;
                string assign_body = null;
                string exec_team_name = null;
                var notif_type = default(Base.Notifications.NotificationType);
                var notif_subtype = default(Base.Notifications.NotificationSubType);

                switch (payload.SpecialCircumstances)
                {
                    case ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers:
                        // The payload ids are used directly as recipients; a null list is
                        // tolerated here and rejected by the send check later.
                        notify_user_ids = payload.SpecialCircumstances_ids;
                        callInfo.msgs.Add($"Assignment notification: AssignToTeamMembers, {notify_user_ids?.Count ?? 0} user id(s) specified directly: [{string.Join(", ", notify_user_ids ?? new List<int>())}].");
                        break;

                    case ChangeSetPayload.enSpecialCircumstances.AssignToUserCategory:
                        // Needs a non-empty category and a Telbevex team with id above zero; when
                        // teamTelbevex is null the comparison with the null-conditional id is
                        // false.
                        if (!string.IsNullOrEmpty(payload.SpecialCircumstances_UserCategory) && teamTelbevex?.id > 0)
                        {
                            // Category members are resolved against the AE connection using the
                            // Telbevex team id.
                            notify_user_ids = Extensions.ERelTelbevexToObj.GetUserIdsForCategory(dbAE, teamTelbevex.id, payload.SpecialCircumstances_UserCategory);
                            callInfo.msgs.Add($"Assignment notification: AssignToUserCategory '{payload.SpecialCircumstances_UserCategory}' for Telbevex team {teamTelbevex.id}, resolved {notify_user_ids?.Count ?? 0} user(s).");
                        }
                        else
                            callInfo.msgs.Add($"Assignment notification: AssignToUserCategory skipped (category='{payload.SpecialCircumstances_UserCategory}', teamTelbevex={teamTelbevex?.id}).");
                        break;

                    case ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam:
                        // Without any ids nothing is resolved or logged in this case, and the send
                        // is skipped later.
                        if (payload.SpecialCircumstances_ids != null && payload.SpecialCircumstances_ids.Count > 0)
                        {
                            // Loads the AE team named by the first id. Its C value is read as the
                            // mapped Telbevex team id and D as its display name.
                            Team ae_team = (Team)Extensions.EObj.GetNewObj(dbAE, payload.SpecialCircumstances_ids[0]);
                            if (ae_team != null && ae_team.C > 0)
                            {
                                // Leaders here means approved users holding either the leadership
                                // or the execution role on the Telbevex team.
                                var leader_roles = new List<Rel_Parent_User.enRole>
                                {
                                    Rel_Parent_User.enRole.LeadershipTeamTelbevex,
                                    Rel_Parent_User.enRole.ExecutionTeamTelbevex,
                                };
                                // This lookup goes to the Telbevex connection, keyed by the mapped
                                // id C rather than the AE team id.
                                notify_user_ids = Extensions.ETeamMember.GetApprovedUserIdsForTeam(dbTelbevex, ae_team.C, leader_roles);
                                // "Your team" is used in the body when the AE team has no name.
                                exec_team_name = ae_team.D ?? "Your team";
                                callInfo.msgs.Add($"Assignment notification: AssignToExecutionTeam, AE team {payload.SpecialCircumstances_ids[0]} -> Telbevex team {ae_team.C} ('{exec_team_name}'), found {notify_user_ids?.Count ?? 0} leader(s).");
                            }
                            else
                                callInfo.msgs.Add($"Assignment notification: AssignToExecutionTeam, AE team {payload.SpecialCircumstances_ids[0]} has no Telbevex team mapping (C={ae_team?.C}).");
                        }
                        break;
                }

                // The second switch only builds the wording and types; recipients were settled by
                // the first switch.
                switch (payload.SpecialCircumstances)
                {
                    case ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers:
                    case ChangeSetPayload.enSpecialCircumstances.AssignToUserCategory:
                        notif_type    = Base.Notifications.NotificationType.TeamToTeam;
                        notif_subtype = Base.Notifications.NotificationSubType.ActivityAssigned;
                        // The fallback covers a null user or a null name, so the IsNullOrEmpty
                        // check below only catches an empty name.
                        string assigner_name = captu.user?.D ?? "Someone";
                        // Example: ac = 3 gives the title "3 Activities Assigned" and the body
                        // "<name> assigned you 3 new activities."
                        assign_title = ac == 1
                            ? "Activity Assigned"
                            : $"{ac} Activities Assigned";
                        if (string.IsNullOrEmpty(assigner_name))
                            assign_body = ac == 1
                                ? "You have been assigned a new activity."
                                : $"You have been assigned {ac} new activities.";
                        else
                            assign_body = ac == 1
                                ? $"{assigner_name} assigned you a new activity."
                                : $"{assigner_name} assigned you {ac} new activities.";
                        break;

                    case ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam:
                        notif_type    = Base.Notifications.NotificationType.TeamAssignment;
                        // Team assignment notices carry the default subtype.
                        notif_subtype = default(Base.Notifications.NotificationSubType);
                        assign_title = ac == 1
                            ? "Activity Assigned to Team"
                            : $"{ac} Activities Assigned to Team";
                        // exec_team_name is set only when a mapped team was found; otherwise
                        // notify_user_ids stays null and this text is never sent.
                        assign_body = ac == 1
                            ? $"{exec_team_name} has been assigned a new activity."
                            : $"{exec_team_name} has been assigned {ac} activities.";
                        break;
                }

                // Sends only with at least one recipient and at least one activity id.
                if (notify_user_ids != null && notify_user_ids.Count > 0 && ac > 0)
                {
                    var function_start_time = callInfo.GetElapsed();
                    callInfo.msgs.Add($"Assignment notification: sending to {notify_user_ids.Count} user(s) for {ac} activit{(ac == 1 ? "y" : "ies")} (type={notif_type}, subType={notif_subtype}, title='{assign_title}').");

                    // A new service instance is created for each send from the hub settings and
                    // the Telbevex connection.
                    var assign_push = new PushNotificationService(
                        NotificationHubConfig.ConnectionString,
                        NotificationHubConfig.HubName,
                        dbTelbevex,
                        true);

                    // Activity_id is filled only for a single activity; with several it is 0 and
                    // ActivityCount carries the number. TeamId is null when teamTelbevex is null.
                    var assign_payload = new Telbevex.Base.Notifications.PushNotificationPayload
                    {
                        NotificationType    = notif_type,
                        NotificationSubType = notif_subtype,
                        Title               = assign_title,
                        Body                = assign_body,
                        ProjectId           = captu.project.id,
                        TeamId              = teamTelbevex?.id,
                        Activity_id         = ac == 1 ? ai_ids[0] : 0,
                        ActivityCount       = ac,
                        UserDrivenEvent_ids = ude_ids,
                    };

                    await assign_push.SendNotificationAsync(callInfo, notify_user_ids, assign_payload, "activity assignment");
                    callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
                }
                else
                {
                    // Logs the circumstance and both counts so an unsent notice can be explained
                    // from the receipt.
                    callInfo.msgs.Add($"Assignment notification: skipped (SpecialCircumstances={payload.SpecialCircumstances}, affected_users={notify_user_ids?.Count ?? 0}, activityCount={ac}).");
                }
            }
            catch (Exception assign_ex)
            {
                // Only the exception message is kept; the stack trace is not logged.
                callInfo.msgs.Add($"Push notification error (non-fatal): {assign_ex.Message}");
            }
        }


        // ═════════════════════════════════════════════════════════════════════
        // SendSubmittedForApprovalNotificationsAsync
        //
        // Fires when activities in the payload move to TM_DoneAndAwaitingCheckBy_TL.
        //
        // RECIPIENTS: Leaders of the submitting Telbevex team.
        // ═════════════════════════════════════════════════════════════════════
        private static async Task SendSubmittedForApprovalNotificationsAsync(
            TrafficRouterCallInfo callInfo,
            ChangeSetPayload      payload,
            List<int>             ude_ids,
            ClientAssetProjectTeamUser captu,
            Team                  teamTelbevex,
            DbConn                dbTelbevex)
        {
            // As with the assignment notifier, any exception is logged as non-fatal and does not
            // reach Go.
            try
            {
                // All activities in this payload with new_state = TM_DoneAndAwaitingCheckBy_TL
                List<int> submitted_ai_ids = payload.ChangeSets
                    .Where(c => c.Activity_id > 0 && c.NewState == ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL)
                    .Select(c => c.Activity_id)
                    .ToList();

                // Requires at least one change set whose NewState is TM_DoneAndAwaitingCheckBy_TL
                // with a positive Activity_id, plus a Telbevex team id above zero.
                if (submitted_ai_ids.Count > 0 && teamTelbevex?.id > 0)
                {
                            // Recipients are approved leaders and execution members of the
                            // submitting team. Unlike the review notifier, the submitting user is
                            // not removed from this list.
                            var submit_leader_roles = new List<Rel_Parent_User.enRole>
                            {
                                Rel_Parent_User.enRole.LeadershipTeamTelbevex,
                                Rel_Parent_User.enRole.ExecutionTeamTelbevex,
                            };
                            var submit_user_ids = Extensions.ETeamMember.GetApprovedUserIdsForTeam(
                                dbTelbevex, teamTelbevex.id, submit_leader_roles);

                            // An empty leader list gets a logged message instead of a send.
                            if (submit_user_ids.Count > 0)
                            {
                                // sc counts qualifying change sets, so the same activity listed
                                // twice counts twice.
                                int sc = submitted_ai_ids.Count;
                                callInfo.msgs.Add($"Submitted-for-approval notification: {submit_user_ids.Count} leader(s) of Telbevex team {teamTelbevex.id} to notify about {sc} activit{(sc==1?"y":"ies")} (not excluding submitter user for dev purposes {captu.user.id}).");
                                var  function_start_time= callInfo.GetElapsed();
                                // "A team member" stands in for a missing submitter name.
                                string submitter_name = captu.user?.D ?? "A team member";
                                // Example: sc = 2 gives the title "2 Activities Submitted for
                                // Approval".
                                string submit_title    = sc == 1
                                    ? "Activity Submitted for Approval"
                                    : $"{sc} Activities Submitted for Approval";
                                string submit_body     = sc == 1
                                    ? $"{submitter_name} submitted an activity for your approval."
                                    : $"{submitter_name} submitted {sc} activities for your approval.";

                                var submit_push = new PushNotificationService(
                                    NotificationHubConfig.ConnectionString,
                                    NotificationHubConfig.HubName,
                                    dbTelbevex,
                                    true);

                                // This notice uses the TeamToTeam type with the
                                // TeamToTeamActionApproved subtype, and TeamId is the submitting
                                // team.
                                var submit_payload = new Telbevex.Base.Notifications.PushNotificationPayload
                                {
                                    NotificationType    = Base.Notifications.NotificationType.TeamToTeam,
                                    NotificationSubType = Base.Notifications.NotificationSubType.TeamToTeamActionApproved,
                                    Title               = submit_title,
                                    Body                = submit_body,
                                    ProjectId           = captu.project.id,
                                    TeamId              = teamTelbevex?.id,
                                    Activity_id         = sc == 1 ? submitted_ai_ids[0] : 0,
                                    ActivityCount       = sc,
                                    UserDrivenEvent_ids = ude_ids,
                                };

                                // The last argument is a fixed label passed with the send.
                                await submit_push.SendNotificationAsync(callInfo, submit_user_ids, submit_payload, "submitted for approval");
                                callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
                            }
                            else
                                callInfo.msgs.Add($"Submitted-for-approval notification: no leaders found for Telbevex team {teamTelbevex.id} after excluding submitter user {captu.user.id}.");
                }
                else
                {
                    // Reports the qualifying count and team id when the send was skipped.
                    callInfo.msgs.Add($"Submitted-for-approval notification: skipped ({submitted_ai_ids.Count} activit{(submitted_ai_ids.Count==1?"y":"ies")} with state TM_DoneAndAwaitingCheckBy_TL, teamTelbevex={teamTelbevex?.id}).");
                }
            }
            catch (Exception submit_ex)
            {
                // Errors stop this notifier only; the review notifier still runs.
                callInfo.msgs.Add($"Submitted-for-approval notification error (non-fatal): {submit_ex.Message}");
            }
        }

        // ═════════════════════════════════════════════════════════════════════
        // SendReviewTeamNotificationsAsync
        //
        // Fires when activities transition to
        // TL_ExecutionTeamApprovedNeedsCheckingTeams and notifies the leaders
        // of the assigned checking team.
        // ═════════════════════════════════════════════════════════════════════
        private static async Task SendReviewTeamNotificationsAsync(
            TrafficRouterCallInfo callInfo,
            ChangeSetPayload      payload,
            List<int>             ude_ids,
            ClientAssetProjectTeamUser captu,
            DbConn                dbTelbevex,
            DbConn                dbAE)
        {
            // Exceptions from the lookups or the send are caught here and logged as non-fatal.
            try
            {
                // Only change sets with a positive Activity_id whose NewState is
                // TL_ExecutionTeamApprovedNeedsCheckingTeams are considered.
                var review_ai_ids = payload.ChangeSets
                    .Where(c => c.Activity_id > 0 &&
                                c.NewState == ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams)
                    .Select(c => c.Activity_id)
                    .ToList();

                if (review_ai_ids.Count > 0)
                {
                    // For each activity, find the checking team assignment and
                    // group the activities by its Telbevex team (Team.C).
                    var teamToAiIds = new Dictionary<int, List<int>>();
                    // Keyed the same way as teamToAiIds; the name is taken from the first activity
                    // that brings a given team into the map.
                    var teamNames = new Dictionary<int, string>();

                    // Runs one assignment query per activity against the AE connection.
                    foreach (int ai_id in review_ai_ids)
                    {
                        // Load the assignments for this AI, filter for checking team assignment
                        var assignments = Extensions.EActivityAssignments.GetAssignmentsForActivity(dbAE, ai_id);
                        // The checking assignment is the first one whose required action is
                        // StatusTheirAnswers and whose status is StatusReviewTheirAnswers. Its
                        // parent must be an object whose A value equals ObjTypes.Team.
                        var checking_assignment = assignments.FirstOrDefault(a =>
                            a.Assignment.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.StatusTheirAnswers &&
                            a.Assignment.rtC == Rel_Team_ActivityInstance.enStatus.StatusReviewTheirAnswers &&
                            a.Parent != null &&
                            (int)a.Parent.A == (int)ObjTypes.Team);

                        // Activities with no such assignment, or whose team has no mapped Telbevex
                        // id, are dropped from grouping but still counted in the log line below.
                        if (checking_assignment != null)
                        {
                            // The cast relies on the Parent.A type test in the filter above.
                            Team ae_team = (Team)checking_assignment.Parent;
                            if (ae_team.C > 0)
                            {
                                // Grouping example: activities 11 and 12 checked by teams mapped
                                // to 8, and 13 by a team mapped to 9, give {8: [11, 12], 9: [13]}
                                // and two sends.
                                int telbevex_team_id = ae_team.C;
                                if (!teamToAiIds.ContainsKey(telbevex_team_id))
                                {
                                    teamToAiIds[telbevex_team_id] = new List<int>();
                                    teamNames[telbevex_team_id] = ae_team.D ?? "Review team";
                                }
                                teamToAiIds[telbevex_team_id].Add(ai_id);
                            }
                        }
                    }

                    // Send a notification per group
                    callInfo.msgs.Add($"Review team notification: {review_ai_ids.Count} activit{(review_ai_ids.Count==1?"y":"ies")} approved for checking, grouped into {teamToAiIds.Count} checking team(s).");
                    // One notification is sent per checking team, each with its own recipients and
                    // count.
                    foreach (var kvp in teamToAiIds)
                    {
                        int telbevex_team_id = kvp.Key;
                        List<int> team_ai_ids = kvp.Value;
                        string team_name = teamNames[telbevex_team_id];

                        var leader_roles = new List<Rel_Parent_User.enRole>
                        {
                            Rel_Parent_User.enRole.LeadershipTeamTelbevex,
                            Rel_Parent_User.enRole.ExecutionTeamTelbevex,
                        };
                        var user_ids = Extensions.ETeamMember.GetApprovedUserIdsForTeam(dbTelbevex, telbevex_team_id, leader_roles);
                        // The approving user is removed so they are not notified of their own
                        // approval.
                        user_ids.RemoveAll(u => u == captu.user.id);//remove approver user id

                        // A team whose only leader was the approver ends up here with no
                        // recipients and is logged instead.
                        if (user_ids.Count > 0)
                        {
                            // c counts this team's activities only, not the whole payload.
                            int c = team_ai_ids.Count;
                            callInfo.msgs.Add($"Review team notification: {user_ids.Count} leader(s) of Telbevex team {telbevex_team_id} ('{team_name}') to notify about {c} activit{(c == 1 ? "y" : "ies")} (excluded approver user {captu.user.id}).");
                            var  function_start_time= callInfo.GetElapsed();
                            string rev_title = c == 1
                                ? "Activity Ready for Review"
                                : $"{c} Activities Ready for Review";
                            string rev_body  = c == 1
                                ? $"An activity is ready for review by {team_name}."
                                : $"{c} activities are ready for review by {team_name}.";

                            var rev_push = new PushNotificationService(
                                NotificationHubConfig.ConnectionString,
                                NotificationHubConfig.HubName,
                                dbTelbevex,
                                true);

                            // TeamId is the checking team's Telbevex id, not the submitting team.
                            var rev_payload = new Telbevex.Base.Notifications.PushNotificationPayload
                            {
                                NotificationType    = Base.Notifications.NotificationType.TeamToTeam,
                                NotificationSubType = Base.Notifications.NotificationSubType.TeamToTeamActionApproved,
                                Title               = rev_title,
                                Body                = rev_body,
                                ProjectId           = captu.project.id,
                                TeamId              = telbevex_team_id,
                                Activity_id         = c == 1 ? team_ai_ids[0] : 0,
                                ActivityCount       = c,
                                UserDrivenEvent_ids = ude_ids,
                            };

                            // Each group awaits its own send, so teams are notified one after
                            // another.
                            await rev_push.SendNotificationAsync(callInfo, user_ids, rev_payload, "review team notification");
                            callInfo.msgs[^1] += $" took {callInfo.GetElapsed() - function_start_time}ms";
                        }
                        else
                            callInfo.msgs.Add($"Review team notification: no leaders found for Telbevex team {telbevex_team_id} ('{team_name}') after excluding approver user {captu.user.id}.");
                    }
                }
                else
                {
                    // Logged when no change set reached the review state.
                    callInfo.msgs.Add($"Review team notification: skipped, no activities with state TL_ExecutionTeamApprovedNeedsCheckingTeams.");
                }
            }
            catch (Exception rev_ex)
            {
                // Only the exception message is recorded.
                callInfo.msgs.Add($"Review team notification error (non-fatal): {rev_ex.Message}");
            }
        }
    }
}
