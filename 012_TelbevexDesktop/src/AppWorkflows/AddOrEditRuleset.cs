/*
 * Opens the ruleset editor as a modal dialog. After OK it notifies the user, reruns the ruleset if
 * the view model asks for it, and resyncs the rulesets pivot table. It can then offer to push
 * changed sign-off teams to existing activities. The return value is the dialog result; errors are
 * shown as notifications rather than thrown.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Telbevex.Desktop.AppWorkflows
{
    public class AddOrEditRuleset
    {
        public static async Task<bool> GoAsync(ActivityRuleset ruleset, bool justCreated)
        {
            bool? wasOk = false;
            EditRuleset w = new EditRuleset();
            try
            {
                EditRuleset_VM vm = new EditRuleset_VM();
                vm.Ruleset = ruleset;
                // System data records are attached to the ruleset before the window and view model
                // are initialised with it.
                ruleset.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(ruleset);
                w.DataContext = vm;
                // The window is initialised before the view model, and both get the same ruleset
                // and flag.
                await w.Init(ruleset, justCreated);
                await vm.InitAsync(ruleset, justCreated);
                // Clears any override cursor so the dialog shows the normal pointer.
                Mouse.OverrideCursor = null;
                wasOk = CustomChromeLibrary.ModalDialog.Show(w);
                // A null dialog result, meaning it closed without one, counts the same as cancel.
                if (wasOk.GetValueOrDefault())
                {
                    Display.Notify("Saved", "Activity ruleset updated successfully.", Display2.Category.Info);
                    if (vm.NeedsRulesetRun)
                        await RunRuleset.Go(ruleset.id, ruleset.D);

                    await Tools.AE.ResyncRulesetsPivotTableAsync();

                    // Offer to apply the new sign-off teams to activities made before the change.
                    if (vm.OfferSignoffSync
                        && SignoffSyncQuestionWindow.Confirm("Sign-off teams changed",
                            "Apply to existing activities now?\n\n"
                            + "Activities made before this change keep their old sign-off teams until you do. "
                            + "You can also do it later with \"Apply to existing activities…\" on the Teams tab.")
                        && SyncSignoffTeamsWindow.ShowForRuleset(ruleset.id))
                        Display.Notify("Sign-off teams", "Existing activities updated.", Display2.Category.Info);
                }
            }
            catch (Exception ex)
            {
                // wasOk is already set once the dialog closes. A failure in the rerun, resync or
                // sign-off steps is reported here, but the method still returns true.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            } 
            finally
            {
                w = null;
            }
            return wasOk.GetValueOrDefault();
        }
    }
}
