/*
 * Clears the alert flags on a batch of activity instances while driving a progress host's busy
 * shell. One user-driven event is created first, and each activity is then handled in turn: its
 * flags are rewritten, it is linked to that event, and its reviewed-at date record is set from its
 * linked thing's last-modified time. Progress advances after each activity. A failure is reported
 * through the notification service and returns false, and the finally block restores the host's
 * busy state and enabled flag.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails;

/// <summary>
/// Entry point for the activity-alert actions. Owns the busy/error UI shell
/// and clears the alert flags over AeToolset DB primitives.
/// </summary>
public static class AlertActions
{
    public static async Task<bool> ClearForActivitiesAsync(IProgressHost vm, List<ActivityInstance> ais, string userMessage,
        AeToolset ae, ToolDispatcher tools, ISessionContext session, INotificationService notifications)
    {
        var caption = "Clearing activity alerts";
        vm.ProgressHeader = "Clearing Alerts";
        vm.ProgressIsIndeterminate = false;
        vm.Update_Busy_Status(true, caption + ", please wait...");
        vm.IsEnabled = false;

        try
        {
            var @event = await CreateEvent(userMessage, ae, session);
            int count = 0;

            // One relation object serves the whole batch; only idP changes per iteration, so every
            // CreateRelAsync links the current activity to the same event.
            var rel_ude = new Telbevex.Base.Rel.Rel_ActivityInstance_UserDrivenEvent { idC = @event.id };

            foreach (var ai in ais)
            {
                var newE = ActivityAlertRules.ClearAlertFlags(ai.E);
                // The update is given both the old and new E values; ai.E is then set locally so
                // the in-memory activity matches the store.
                await ae.UpdateObjXFromValueToValueAsync("E", ai.id, ai.E, newE);
                ai.E = newE;

                rel_ude.idP = ai.id;
                await ae.CreateRelAsync(rel_ude);

                var ai_thingId = await ae.GetActivityLinkedThingIdAsync(ai.id);
                var lastMod_AE = await tools.Execute(new GetLastModifiedTool(), new GetLastModifiedInput(ai_thingId), null);
                // A failed last-modified lookup passes null, leaving ActivityAlertRules to choose
                // the ticks.
                var newTicks = ActivityAlertRules.ReviewedAtTicksFrom(lastMod_AE.Success ? lastMod_AE.Value : null);

                // Slot 5 holds the modified-at record; if it isn't loaded yet, all system data
                // records are fetched first.
                if (ai.SystemAtts[5].DataRec == null)
                    ai.SystemAtts = await ae.GetSystemDataRecsAsync(ai);

                var dataRec_ai_modat = ai.SystemAtts[5].DataRec;
                // The in-memory value takes whatever the ticks update returns.
                dataRec_ai_modat.v = await ae.UpdateDateTicksByRowIdAsync(dataRec_ai_modat.idD, newTicks);
                count++;
                vm.Update_Busy_Status(true, $"{caption} {count}/{ais.Count}, please wait...", count, ais.Count);
            }

            notifications.Notify("Success", $"{count} activities updated successfully.", Abstractions.NotificationCategory.Success);
            return true;
        }
        catch (Exception ex)
        {
            // An exception stops the loop partway; activities handled before it keep their
            // changes.
            notifications.NotifyError("Error clearing activity alerts from selected activities. " + ex.Message, ex);
            return false;
        }
        finally
        {
            vm.Update_Busy_Status(false, "");
            vm.IsEnabled = true;
        }
    }

    private static async Task<UserDrivenEvent> CreateEvent(string userMessage, AeToolset ae, ISessionContext session)
    {
        return await ae.CreateUserDrivenEventInstanceAsync(
            category: (int)UserDrivenEvent.Category.ActivityAlertCleared,
            teamAE_id: session.ProjOrTeamAE.id,
            stateBefore: 0,
            stateAfter: 0,
            systemComment: "Design changes have been acknowledged and the activity alert has been cleared.",
            userComment: userMessage);
    }
}
