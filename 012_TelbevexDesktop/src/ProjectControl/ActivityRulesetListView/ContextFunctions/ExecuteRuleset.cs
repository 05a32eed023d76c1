/*
 * Context-menu command that runs either a single activity type or every runnable activity type
 * found under a folder and its subfolders. For one activity type it calls RunRuleset.GoWithSummary
 * and reports either the failure messages or the elapsed time with the summary. For a folder,
 * CollectRulesetsAsync walks the tree depth first into one shared list. Each entry is then run in
 * turn with RunRuleset.Go, counting successes and gathering failures, so a failing item does not
 * stop the rest. The view model's busy status is set during each phase and cleared before any
 * dialog or notification appears.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using Telbevex.UI.Core.Toolsets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class ExecuteRuleset : BaseFunction
    {
        Menu menu => (Menu)cm;

        public ExecuteRuleset(BaseMenu cm) : base(cm)
        {
            caption = "Run...";
            Icon = AppIcon.Execute;
        }

        public override async Task<bool> IsValidAsync()
        {
            // A folder is always runnable. An activity type is runnable only in the planned and recurring
            // categories.
            if (menu.vm._selected is not null)
            {
                switch (menu.vm._selected.A)
                {
                    case ObjTypes.Folder:
                        return true;
                    case ObjTypes.ActivityRuleset:
                        ActivityRuleset.Category cat = ((ActivityRuleset)menu.vm._selected).B;
                        if (cat == ActivityRuleset.Category.Planned || cat == ActivityRuleset.Category.Recurring) return true;
                        return false;
                    default: 
                        return false;
                }
            }
            return false;
        }

        public override async Task GoAsync()
        {
            if (menu.vm._selected is null) return;

            try
            {
                // The outer catch also clears the busy status, so a failed run does not leave the
                // view showing "Running".
                menu.vm.Update_Busy_Status(true, "Running");
                if (menu.vm._selected.A == ObjTypes.ActivityRuleset)
                {
                    (TrafficRouterCallInfo? info, string summary) = await RunRuleset.GoWithSummary(menu.vm._selected.id, menu.vm._selected.D);
                    menu.vm.Update_Busy_Status(false, "");

                    // A run counts as failed only when info reports exceptionEncountered. A null
                    // info falls through to the success dialog, where info?.elapsed interpolates
                    // as empty and the text reads "( ms)".
                    if (info is not null && info.exceptionEncountered)
                    {
                        Display.Notify("Run Failed", $"Activity Type '{menu.vm._selected.D}' failed.{Environment.NewLine}{string.Join(Environment.NewLine, info.msgs!)}", Display2.Category.Error);
                    }
                    else
                    {
                        // A blank summary adds nothing; otherwise the summary goes on a new line
                        // after the success sentence.
                        string detail = string.IsNullOrWhiteSpace(summary) ? "" : Environment.NewLine + summary;
                        string cap = "Success";
                        Telbevex.WpfInterop.Display2.MessageDialog(cap, $"Activity Type '{menu.vm._selected.D}' has been run successfully ({info?.elapsed} ms).{detail}");
                    }
                    return;
                }

                if (menu.vm._selected.A == ObjTypes.Folder)
                {
                    // Filled in the order found, with a nested folder's contents placed where that
                    // folder appeared.
                    List<Obj> rulesets = new();
                    menu.vm.Update_Busy_Status(true, $"Searching folder '{menu.vm._selected.D}'...");
                    await CollectRulesetsAsync(menu.vm._selected.id, rulesets);

                    // A tree with no Planned or Recurring activity types ends here with an
                    // informational dialog instead of a success count.
                    if (rulesets.Count == 0)
                    {
                        menu.vm.Update_Busy_Status(false, "");
                        Telbevex.WpfInterop.Display2.MessageDialog("No Activity Types Found", $"No Activity Types were found within folder '{menu.vm._selected.D}'.");
                        return;
                    }

                    int total = rulesets.Count;
                    int succeeded = 0;
                    List<string> failures = new();

                    // Runs are awaited one after another. Example: with 3 items where the second
                    // throws, succeeded ends at 2, one failure line is recorded, and the
                    // notification reads "2 of 3 succeeded".
                    for (int i = 0; i < total; i++)
                    {
                        Obj rs = rulesets[i];
                        menu.vm.Update_Busy_Status(true, $"Running {i + 1} of {total}: '{rs.D}'...");
                        TrafficRouterCallInfo? info = null;
                        try
                        {
                            info = await Telbevex.Desktop.AppWorkflows.RunRuleset.Go(rs.id, rs.D);
                        }
                        catch (Exception ex)
                        {
                            // A thrown exception is recorded and the loop moves to the next item,
                            // so it never reaches the outer catch.
                            failures.Add($"'{rs.D}': {ex.Message}");
                            continue;
                        }

                        if (info is not null && info.exceptionEncountered)
                        {
                            // The messages are joined with " | " so that each failed item takes
                            // one line in the final notification.
                            failures.Add($"'{rs.D}': {string.Join(" | ", info.msgs!)}");
                        }
                        else succeeded++;
                    }

                    menu.vm.Update_Busy_Status(false, "");

                    if (failures.Count == 0)
                    {
                        Telbevex.WpfInterop.Display2.MessageDialog("Success", $"{succeeded} of {total} Activity Type(s) within folder '{menu.vm._selected.D}' have been run successfully.");
                    }
                    else
                    {
                        Display.Notify("Completed With Errors", $"{succeeded} of {total} succeeded. Failures:{Environment.NewLine}{string.Join(Environment.NewLine, failures)}", Display2.Category.Error);
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any other error, including one from the folder search or from GoWithSummary,
                // ends the command with a generic notification.
                menu.vm.Update_Busy_Status(false, "");
                Display.Notify("Error", $"Error performing this function, probably a server configuration issue. {Environment.NewLine}Please refer to your administrator.", Display2.Category.Error);
            }
        }

        /// <summary>
        /// Appends to the caller's list instead of returning one, so recursion into subfolders
        /// fills the same list. Activity types are kept only when Planned or Recurring, matching
        /// IsValidAsync. An object whose A value is ActivityRuleset but which is not an
        /// ActivityRuleset instance is added without the category check. A null result ends that
        /// level quietly.
        /// </summary>
        async Task CollectRulesetsAsync(int folder_id, List<Obj> rulesets)
        {
            int idProj = 61;
            List<int> allowedTypes = new() { 606, 612 };
            var results = await Tools.AE.GetTier1ForApiAsync(idProj, 0, folder_id, 0,
                allowedTypes, null, null, null, null);
            if (results is null) return;

            foreach (Tier1 r in results)
            {
                if (r.o1 is null) continue;

                if (r.o1.A == ObjTypes.ActivityRuleset)
                {
                    if (r.o1 is ActivityRuleset ar)
                    {
                        ActivityRuleset.Category cat = ar.B;
                        if (cat == ActivityRuleset.Category.Planned || cat == ActivityRuleset.Category.Recurring)
                            rulesets.Add(r.o1);
                    }
                    else rulesets.Add(r.o1);
                }
                else if (r.o1.A == ObjTypes.Folder)
                {
                    // The status names each subfolder as it is entered, so a deep tree shows
                    // progress during the search.
                    menu.vm.Update_Busy_Status(true, $"Searching folder '{r.o1.D}'...");
                    await CollectRulesetsAsync(r.o1.id, rulesets);
                }
            }
        }
    }
}
