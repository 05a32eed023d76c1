/*
 * Builds the right-click menu for a pivot tree and the functions it offers. Menu keeps the pivot
 * core view model and adds a fixed sequence of function items, then the status-change and folder
 * action items. Each function reaches the Menu by casting its base menu. It reports in
 * IsValidAsync whether it applies to the current selection (Selected_Objs, Selected_Activity_ids
 * or ptsd.SelectedNodes, plus the current role for some), and acts in GoAsync. Several actions go
 * through the application-wide App.CurrentScopeContainer. OpenIn builds fresh
 * OpenSelectedInNewSpreadsheet and OpenSpreadsheet instances only to reuse their validity checks.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Clipboard;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.MainInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static Telbevex.Base.TelbevexConstants;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.ContextFunctions
{
    public class Menu : BaseMenu
    {
        /// <summary>
        /// The pivot core view model this menu acts on. Every function reads it through its menu
        /// property, and only the constructor sets it.
        /// </summary>
        public PivotCoreWPF_VM ptsd { get; private set; }
        public Menu(PivotCoreWPF_VM ptsd)
        {
            this.ptsd = ptsd;
            // Each function gets this menu, so it reads the live selection at the moment it is
            // checked or run, not a copy taken when the menu is built.
            this.Items.Add(new BaseMenuItem(new OpenActivities(this), ci));
            this.Items.Add(new BaseMenuItem(new OpenIn(this), ci));
            this.Items.Add(new BaseMenuItem(new OpenSpreadsheet(this), ci));
            this.Items.Add(new BaseMenuItem(new OpenSelectedInNewSpreadsheet(this), ci));
            this.Items.Add(new BaseMenuItem(new OpenReportFormat(this), ci));
            this.Items.Add(new BaseMenuItem(new FocusSet(this), ci));
            this.Items.Add(new BaseMenuItem(new FocusSetAllButThis(this), ci));
            this.Items.Add(new BaseMenuItem(new FocusWholeTree(this), ci));
            this.Items.Add(new BaseMenuItem(new ClearSelection(this), ci));
            this.Items.Add(new BaseMenuItem(new Refresh(this), ci));
            this.Items.Add(new BaseMenuItem(new RaiseAdhoc(this), ci));
            this.Items.Add(new BaseMenuItem(new EditActivityRuleset(this), ci));
            this.Items.Add(new BaseMenuItem(new ExecuteRuleset(this), ci));
            this.Items.Add(new BaseMenuItem(new CopyActivityLinkToClipboard(this), ci));
            this.AddChangeStatusItems(ci);
            FolderActionItems.AddTo(this, ci);
        }
    }

    public class OpenActivities : BaseFunction
    {
        /// <summary>
        /// A direct cast on each access, so it throws InvalidCastException if the function was
        /// built with a BaseMenu that is not a Menu.
        /// </summary>
        private Menu menu => (Menu)base.cm;

        public OpenActivities(BaseMenu cm) : base(cm)
        {
            this.caption = "Open Activity Details";
            this.Icon = AppIcon.View;
        }

        public override async Task<bool> IsValidAsync()
        {
            // True only for a non-null, non-empty list. A null list and an empty list both disable
            // the item.
            if (menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0)
            {
                return true;
            }
            else { return false; }
        }

        public override async Task GoAsync()
        {
            // Repeats the validity test so GoAsync does nothing, rather than indexing into
            // nothing, when it is called without a usable selection.
            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count == 0)
            {
                return;
            }
          
            // Only the first id returned by Selected_Activity_ids is opened. Any further selected
            // activities are ignored.
            Telbevex.Desktop.AppWorkflows.OpenActivityDetails.Go(menu.Selected_Activity_ids()[0]);
        }
    }

    public class OpenIn : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public OpenIn(BaseMenu cm) : base(cm)
        {
            this.caption = "Open in...";
            this.Icon = AppIcon.OpenReport;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Always offered. Whether anything happens is decided in GoAsync, which may end
            // without action.
            return true;
        }

        public override async Task GoAsync()
        {
            // Stays null when neither check below passes, and then the method ends without
            // switching context.
            SavedScope s = null;
            try
            {
                // Both checks run in turn. If both pass, the scope built from the pivot tree
                // selection replaces the activity-id scope, because s is overwritten.
                if (await (new OpenSelectedInNewSpreadsheet(menu)).IsValidAsync())
                {
                    s = new SavedScope();
                    SavedScopeChanges.Populate_ActivityIds(s, menu.Selected_Activity_ids());             
                }

                if (await (new OpenSpreadsheet(menu)).IsValidAsync())
                {
                    var x = await menu.ptsd.GetSavedScopeFromPivotTreeSelection();
                    s = x.Item1;
                }

                if (s != null)
                {
                    // The view switches to the reports context before the scope is handed to the
                    // scopes-and-reports view model.
                    App.CurrentScopeContainer.gcw.SwitchContext_Reports();

                  
                    await ((MainWindow_VM)((MainDesktopWindow)Application.Current.MainWindow).DataContext).ScopesAndReports_VM.SwitchedHereFromTree(s);
                }
            }
            catch (Exception ex)
            {
                // Any failure in building the scope or switching views ends here as an error
                // notification, not an unhandled exception.
                Display.Notify("Could not open the selection", $"{ex.Message}", Display2.Category.Error);
            }
        }
    }


    public class OpenSelectedInNewSpreadsheet : BaseFunction
    {
        /// <summary>
        /// Upper bound on selected activity ids for a new spreadsheet. For example, 2000 ids pass,
        /// 2001 ids fail, and 0 ids also fail.
        /// </summary>
        public const int MAX_Activities_for_SS = 2000;
        private Menu menu => (Menu)base.cm;

        public OpenSelectedInNewSpreadsheet(BaseMenu cm) : base(cm)
        {
            this.caption = "Open in new Spreadsheet";
            this.Icon = AppIcon.Grid;
            this.tooltip = SpreadsheetSheetRules.MaxPickedCaption;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Counts the ids that Selected_Activity_ids returns, so the limit applies to activity
            // ids and not to all selected objects.
            int count = menu.Selected_Activity_ids().Count;
            return count > 0 && count <= MAX_Activities_for_SS;
        }

        public override async Task GoAsync()
        {
            await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go_FromSelectedActivities(menu.Selected_Activity_ids());
        }
    }

    public class OpenSpreadsheet : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public OpenSpreadsheet(BaseMenu cm) : base(cm)
        {
            this.caption = "Open in Spreadsheet";
            this.Icon = AppIcon.Grid;
        }

        public override async Task<bool> IsValidAsync()
        {
            var selected = menu.ptsd;
            // Offered when nothing is selected, or when AllOfA does not report ActivityInstance.
            // An activity-only selection falls to OpenSelectedInNewSpreadsheet instead.
            if (selected.SelectedNodes == null || selected.SelectedNodes.Count <= 0 || menu.Selected_Objs.AllOfA() != (int)ObjTypes.ActivityInstance)
            {
                return true;
            }
            return false;
        }

        public override async Task GoAsync()
        {
            // Item1 is the saved scope and Item2 the selected nodes. The subset definition starts
            // from the current app state, then gets the nodes and the scope applied before the
            // spreadsheet opens.
            var result = await menu.ptsd.GetSavedScopeFromPivotTreeSelection();
            var s1 = result.Item1;
            var selecteds = result.Item2;
            ActivitySubsetDefinition_VM subsetVm = await ActivitySubsetDefinition_VM.GetNewSubsetDefFromCurrentAppAsync(Application.Current.MainWindow.Dispatcher, true);
            subsetVm.ApplySelectedNodes(selecteds, s1);
            await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go(subsetVm, true);
        }
    }

    public class RaiseAdhoc : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public RaiseAdhoc(BaseMenu cm) : base(cm)
        {
            this.caption = "Raise...";
            this.Icon = AppIcon.Raise;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Needs exactly one selected object. Zero, several or a null list are rejected before
            // the type checks.
            if (menu.Selected_Objs == null || menu.Selected_Objs.Count != 1)
            {
                return false;
            }
            int c1 = menu.Selected_Objs.AllOfA();
            int c2 = menu.Selected_Objs.AllOfB();
            if (c1 == (int)ObjTypes.ActivityRuleset && c2 == 4)
            {
                return true;
            }
            else { return false; }
        }

        public override async Task GoAsync()
        {
            // A direct cast throws for any other type. The null check only catches a null list
            // entry.
            ActivityRuleset ruleset = (ActivityRuleset)menu.Selected_Objs[0];
            if (ruleset == null)
            {
                return;
            }
            // The overlay is shown before the template fetch, and the finally block hides it
            // whether the fetch and raise succeed or fail.
            try
            {
                ((MainDesktopWindow)Application.Current.MainWindow).grdOverlay.Visibility = Visibility.Visible;
                // The template is fetched by the ruleset id and passed straight to the raise
                // workflow.
                ActivityTemplate input = await Tools.AE.GetActivityTemplateAsync(ruleset.id);
                AppWorkflows.RaiseNewActivity.Go(input);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                ((MainDesktopWindow)Application.Current.MainWindow).grdOverlay.Visibility = Visibility.Collapsed;
            }
        }
    }

    public class EditActivityRuleset : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public EditActivityRuleset(BaseMenu cm) : base(cm)
        {
            this.caption = "Edit...";
            this.Icon = AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Restricted to the PCA role. Every other role gets false before the selection is
            // looked at.
            if (App.CurrentRole != TelbevexRoles.PCA)
            {
                return false;
            }

            if (menu.Selected_Objs == null || menu.Selected_Objs.Count != 1)
            {
                return false;
            }
            int c1 = menu.Selected_Objs.AllOfA();
            if (c1 == (int)ObjTypes.ActivityRuleset)
            {
                return true;
            }
            return false;
        }

        public override async Task GoAsync()
        {
            ActivityRuleset ruleset = (ActivityRuleset)menu.Selected_Objs[0];
            if (ruleset == null)
            {
                return;
            }
            // Reloads the ruleset by id, so the editor gets the object returned by Tools.AE rather
            // than the instance held in the tree selection.
            ruleset = (ActivityRuleset)await Tools.AE.GetObjAsync(ruleset.id);
            bool success = await AddOrEditRuleset.GoAsync(ruleset, false);
            // The tree is reloaded only when the edit reports success, so a cancelled edit leaves
            // the tree as it was.
            if (success)
            {
                await menu.ptsd.Refresh(Application.Current.Dispatcher);
            }
        }
    }

    public class ExecuteRuleset : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public ExecuteRuleset(BaseMenu cm) : base(cm)
        {
            this.caption = "Run...";
            this.Icon = AppIcon.Execute;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Same rules as editing: PCA role only, exactly one selected object, and that object
            // of the ActivityRuleset type.
            if (App.CurrentRole != TelbevexRoles.PCA)
            {
                return false;
            }

            if (menu.Selected_Objs == null || menu.Selected_Objs.Count != 1)
            {
                return false;
            }
            int c1 = menu.Selected_Objs.AllOfA();
            if (c1 != (int)ObjTypes.ActivityRuleset)
            {
                return false;
            }
            return true;
        }

        public override async Task GoAsync()
        {
            try
            {
                ActivityRuleset ruleset = (ActivityRuleset)menu.Selected_Objs[0];
                // A ruleset with an id of zero or less is skipped without any message.
                if (ruleset.id <= 0)
                {
                    return;
                }
                var (callInfo, summary) = await RunRuleset.GoWithSummary(ruleset.id, ruleset.D);
                // A failure flag in the call info ends the run with an error notice that lists
                // every returned message on its own line.
                if (callInfo != null && callInfo.exceptionEncountered)
                {
                    Display.Notify("Run Failed", $"Activity Type '{ruleset.D}' failed.{Environment.NewLine}" + string.Join(Environment.NewLine, callInfo.msgs), Display2.Category.Error);
                    return;
                }

                // The summary goes on its own line only when it has visible text. For example,
                // with the summary "3 created" the message ends "(120 ms).", a line break, then "3
                // created".
                string summaryBlock = string.IsNullOrWhiteSpace(summary) ? "" : Environment.NewLine + summary;
                string title = "Success";
                // If callInfo is null, the interpolated elapsed value is empty, so the text shows
                // "( ms)".
                string message = $"Activity Type '{ruleset.D}' has been run successfully ({callInfo?.elapsed} ms).{summaryBlock}";
                Display2.MessageDialog(title, message);
            }
            catch (Exception ex)
            {
                // The exception's own message is not shown. The user sees only this generic text.
                Display.Notify("Error", "Error performing this function, probably a server configuration issue. " + Environment.NewLine + "Please refer to your administrator.", Display2.Category.Error);
            }
        }
    }

    public class Refresh : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public Refresh(BaseMenu cm) : base(cm)
        {
            this.caption = "Refresh";
            this.Icon = AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Always offered, whatever the selection.
            return true;
        }

        public override async Task GoAsync()
        {
            await menu.ptsd.Refresh(Application.Current.Dispatcher);
        }
    }
    public class FocusSet : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public FocusSet(BaseMenu cm) : base(cm)
        {
            this.caption = "Scope to this selection";
            this.Icon = AppIcon.Filter;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Needs at least one selected object, and not a selection that AllOfA reports as
            // ActivityInstance.
            if (menu.Selected_Objs == null || menu.Selected_Objs.Count == 0)
            {
                return false;
            }
            int c1 = menu.Selected_Objs.AllOfA();
            if (c1 == (int)ObjTypes.ActivityInstance)
            {
                return false;
            }
            return true;
        }

        public override async Task GoAsync()
        {
            // The selection is wrapped in a Payload with the Drag_PivotTree context so the same
            // scoping path as a tree drag can be used.
            var payload = new Payload(Payload.Contexts.Drag_PivotTree, menu.Selected_Objs, menu.ptsd);
            await SavedScopeChanges.ScopeToPivotTreeNodes(payload);
        }
    }

    public class FocusWholeTree : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public FocusWholeTree(BaseMenu cm) : base(cm)
        {
            // Chosen once, when the function is built, from whether the current saved scope is a
            // team tree. The caption does not follow later changes.
            this.caption = MainInterface.CurrentContext.SavedScope_VM.IsTeamTree() ? "Scope to the whole team" : "Scope to the whole project";
            this.Icon = AppIcon.Filter;
        }

        /// <summary>
        /// Returns null if the scope container, gcw, the pivot dashboard or its data context is
        /// missing, or if the data context is not an AllDashboards_VM.
        /// </summary>
        private static AllDashboards_VM Dash() =>
            App.CurrentScopeContainer?.gcw?.pivotDash?.DataContext as AllDashboards_VM;

        public override Task<bool> IsValidAsync()
        {
            // Offered only when nothing is selected in the tree.
            if (menu.Selected_Objs != null && menu.Selected_Objs.Count > 0) return Task.FromResult(false);
            // Also offered only when this menu's core is the one the scope container currently
            // uses.
            if (!ReferenceEquals(menu.ptsd, App.CurrentScopeContainer?.CurrentPivotCore)) return Task.FromResult(false);
            var dash = Dash();
            var nodes = App.CurrentScopeContainer.gcw.ScopedToPivotTreeNodes;
            // Also needs a dashboard context, a dashboard that is not at its root, and at least
            // one node the scope is currently limited to.
            return Task.FromResult(dash?.vm_Context != null && !(dash.isRoot) && nodes != null && nodes.Count > 0);
        }

        public override async Task GoAsync()
        {
            AllDashboards_VM dash = Dash();
            if (dash?.vm_Context == null) return;
            // Awaits the switch to the insights context before resetting the scope on the
            // dashboard context.
            await App.CurrentScopeContainer.gcw.SwitchContext_Insights();
            dash.vm_Context.ResetScopeClicked();
        }
    }

    public class ClearSelection : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public ClearSelection(BaseMenu cm) : base(cm)
        {
            this.caption = "Deselect All";
            this.Icon = AppIcon.SelectNone;
        }

        public override Task<bool> IsValidAsync()
        {
            var selected = menu.ptsd;
            // Offered only when the core has at least one selected node.
            return Task.FromResult(selected.SelectedNodes != null && selected.SelectedNodes.Count > 0);
        }

        public override Task GoAsync()
        {
            // Runs synchronously, so a completed task is returned instead of marking the method
            // async.
            menu.ptsd.ClearSelectedNodes(Application.Current.Dispatcher);
            return Task.CompletedTask;
        }
    }

    public class FocusSetAllButThis : BaseFunction
    {
        private Menu menu => (Menu)base.cm;

        public FocusSetAllButThis(BaseMenu cm) : base(cm)
        {
            this.caption = "Scope to all but this selection";
            this.Icon = AppIcon.Filter;
            this.tooltip = "Scope to the other folders at this level, leaving the selected ones out";
        }

        /// <summary>
        /// Returns the sibling folders of the selection. All selected nodes must be PivotNode_VM,
        /// have an Obj that is not an activity instance, and share one parent; otherwise the list
        /// is empty. For example, under a parent holding folders A, B, C and an activity D,
        /// selecting A yields B and C.
        /// </summary>
        private List<PivotNode_VM> OtherFolders()
        {
            List<PivotNode_VM> selected = menu.ptsd.SelectedNodes.OfType<PivotNode_VM>().ToList();
            // A count mismatch means some selected node is not a PivotNode_VM, and that rejects
            // the whole selection.
            if (selected.Count == 0 || selected.Count != menu.ptsd.SelectedNodes.Count)
                return new List<PivotNode_VM>();
            if (selected.Any(n => n.Obj == null || n.Obj.A == ObjTypes.ActivityInstance))
                return new List<PivotNode_VM>();
            PivotNode_VM parent = selected[0].ParentNode as PivotNode_VM;
            if (parent?.Children == null || selected.Any(n => !ReferenceEquals(n.ParentNode, parent)))
                return new List<PivotNode_VM>();
            return parent.Children.OfType<PivotNode_VM>()
                .Where(c => c.Obj != null && c.Obj.A != ObjTypes.ActivityInstance && !selected.Contains(c))
                .ToList();
        }

        /// <summary>
        /// Offered only when there is at least one other folder at the same level.
        /// </summary>
        public override Task<bool> IsValidAsync() => Task.FromResult(OtherFolders().Count > 0);

        public override async Task GoAsync()
        {
            // Recomputed here instead of reusing the validity result, so the current selection is
            // used, and nothing is done if it has become empty.
            List<PivotNode_VM> others = OtherFolders();
            if (others.Count == 0) return;
            await SavedScopeChanges.ScopeToPivotTreeNodes(menu.ptsd, others);
        }
    }
}
