/*
 * Hosts the project configuration window, whose tabs each initialise their content the first time
 * they are selected, and routes a configuration-problem row to the object it concerns. Activity
 * rulesets, pivot trees and saved scopes each have their own show routine, chosen by the row's
 * object type. For the first two, the relevant tab is selected first, and that runs the tab's
 * one-time init through the selection handler before the tree or list is searched. A saved scope
 * is found in the current scope container's Scopes tree instead, and this window closes so the
 * reports context can reveal it.
 */
using System.Linq;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.ConfigProblems;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using Telbevex.Desktop.Tree;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using CustomChromeLibrary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectControl.Configure
{
    public partial class ConfigureProject : CustomChromeWindow
    {
        /// <summary>
        /// One flag per tab, set once that tab's content has been initialised so later selections
        /// skip it.
        /// </summary>
        bool tiActivityStates_Loaded;
        bool tiEmailOptions_Loaded;
        bool tiPivotTrees_Loaded;
        bool tiRulesets_Loaded;
        bool tiWorkPackageTypes_Loaded;
        bool tiResourceRoles_Loaded;
        bool tiConfigProblems_Loaded;
        bool tiReportingOptions_Loaded;
        bool tiProjectAccess_Loaded;
        bool tiApprovedTeams_Loaded;

        public ConfigureProject()
        {
            InitializeComponent();
            tabs.SelectionChanged += Tabs_SelectionChanged;
            txtTitle.Text = "Configure Project";
            configProblems.ShowRequested += ShowConfigProblemAsync;
        }

        /// <summary>
        /// Picks a show routine by the row's integer object type; any other type completes at once
        /// and nothing is shown.
        /// </summary>
        private Task ShowConfigProblemAsync(ConfigProblemRow_VM row)
        {
            switch (row.ObjType)
            {
                case (int)ObjTypes.ActivityRuleset:
                    return ShowActivityTypeAsync(row);
                case (int)ObjTypes.PivotTree:
                    return ShowPivotTreeAsync(row);
                case (int)ObjTypes.PivotTreeSavedScope:
                    return ShowSavedScopeAsync(row);
            }
            return Task.CompletedTask;
        }

        private async Task ShowActivityTypeAsync(ConfigProblemRow_VM row)
        {
            // The row may already carry its place in the Activity Types tree; if not, the tree is
            // read and the object is placed by its id and name.
            ActivityTypePlace? path = row.Place;
            if (path == null)
            {
                PivotTreeTypeFilterPicker? tree = await ConfigProblemsControl.ReadActivityTypeTreeAsync();
                if (tree == null)
                {
                    Display.Notify("Activity Type", "The Activity Types tree could not be read. Try again.", Display2.Category.Error);
                    return;
                }
                path = ConfigProblemPaths.Place(row.ObjId, row.Row.Name, tree);
            }
            // An object filed in no folder has no path to expand, so the user is told and nothing
            // is selected.
            if (!path.IsFiled)
            {
                Display.Notify("Activity Type", "It is not in the Activity Types tree, so there is nowhere to show it.", Display2.Category.Error);
                return;
            }

            // Switch first so the rulesets tree has loaded before anything is asked of it.
            tabs.SelectedItem = tiRulesets;
            if (rulesets.DataContext is not Rulesets_VM vm)
                return;

            // Waits for the rulesets view model's root to load, because the search walks nodes
            // from the root.
            await vm.RootLoaded;
            // The path is the folder ids followed by the object's own id, e.g. folders 4 and 9
            // with object 31 gives [4, 9, 31]; null means some step was not matched.
            List<ObjNode_VM>? types = await TreeReveal.FindByPathAsync(vm.Core, path.FolderIds.Append(row.ObjId).ToList(), Dispatcher);
            if (types == null)
            {
                Display.Notify("Activity Type", "It could not be found in the Types of Activities tree. Refresh the tree and try again.", Display2.Category.Error);
                return;
            }
            await TreeReveal.RevealAsync(vm.Core, types, rulesets, Dispatcher);
        }

        private async Task ShowPivotTreeAsync(ConfigProblemRow_VM row)
        {
            tabs.SelectedItem = tiPivotTrees;
            // The tab switch has already run the pivot tree list's init; ShowPivotTreeAsync
            // returns false when no entry has the row's id.
            if (!await pivotTreeConfig.ShowPivotTreeAsync(row.ObjId))
                Display.Notify("Pivot tree", "It could not be found in the Pivot Trees list. Refresh the list and try again.", Display2.Category.Error);
        }

        private async Task ShowSavedScopeAsync(ConfigProblemRow_VM row)
        {
            AppScopeContainer? container = App.CurrentScopeContainer;
            WpfCore_VM? core = container?.ScopesTree_VM?.Core;
            // The scope is matched on object type and id anywhere in the tree; a missing core or
            // context window counts the same as not finding it.
            List<ObjNode_VM>? path = core != null && container?.gcw != null
                ? await TreeReveal.FindAnywhereAsync(core, n => n.Obj.A == ObjTypes.PivotTreeSavedScope && n.Obj.id == row.ObjId, Application.Current.Dispatcher)
                : null;
            if (path == null)
            {
                Display.Notify("Saved scope", "This saved scope belongs to a team you are not signed in as, so it is not in your Scopes tree.", Display2.Category.Error);
                return;
            }
            // Both container and core are non-null here, because path is only non-null when both
            // were present.
            GenericContextWindow gcw = container!.gcw;
            // This window closes before the context window switches to reports and reveals the
            // scope, so the reveal runs on the application's dispatcher rather than this window's.
            Close();
            gcw.SwitchContext_Reports();
            await TreeReveal.RevealAsync(core!, path, gcw, Application.Current.Dispatcher);
        }

        /// <summary>
        /// SelectionChanged bubbles up from selectors nested inside the tabs too, but each branch
        /// checks tabs.SelectedItem and its flag, so those events start no new init. Exceptions are
        /// caught here because the handler is async void.
        /// </summary>
        async void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tabs.SelectedItem == tiReportingOptions && !tiReportingOptions_Loaded)
                {
                    // Each flag is set before its init runs, so a tab whose init throws is not
                    // initialised again on later visits; the catch shows the error.
                    tiReportingOptions_Loaded = true;
                    reportingOptions.InitAsync();
                }
                if (tabs.SelectedItem == tiProjectAccess && !tiProjectAccess_Loaded)
                {
                    tiProjectAccess_Loaded = true;
                    projectAccess.Init(App.CurrentScopeContainer.captu.project);
                }
                if (tabs.SelectedItem == tiApprovedTeams && !tiApprovedTeams_Loaded)
                {
                    tiApprovedTeams_Loaded = true;
                    approvedTeams.Init(App.CurrentScopeContainer.cap);
                }
                if (tabs.SelectedItem == tiActivityStates && !tiActivityStates_Loaded)
                {
                    tiActivityStates_Loaded = true;
                    await customiseStateLabels.Init();
                }
                if (tabs.SelectedItem == tiEmailOptions && !tiEmailOptions_Loaded)
                {
                    tiEmailOptions_Loaded = true;
                    await emailOptions.Init();
                }
                if (tabs.SelectedItem == tiPivotTrees && !tiPivotTrees_Loaded)
                {
                    tiPivotTrees_Loaded = true;
                    pivotTreeConfig.Init();
                }
                if (tabs.SelectedItem == tiRulesets && !tiRulesets_Loaded)
                {
                    tiRulesets_Loaded = true;
                    // Rulesets, work package types and resource roles all initialise from the same
                    // project object in GeneralContext.
                    rulesets.Init(GeneralContext.projAE);
                }
                if (tabs.SelectedItem == tiWorkPackageTypes && !tiWorkPackageTypes_Loaded)
                {
                    tiWorkPackageTypes_Loaded = true;
                    workPackageTypes.Init(GeneralContext.projAE);
                }
                if (tabs.SelectedItem == tiConfigProblems && !tiConfigProblems_Loaded)
                {
                    tiConfigProblems_Loaded = true;
                    await configProblems.InitAsync();
                }
                if (tabs.SelectedItem == tiResourceRoles && !tiResourceRoles_Loaded)
                {
                    tiResourceRoles_Loaded = true;
                    resourceRoles.Init(GeneralContext.projAE);
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Init Error", ex.Message, Display2.Category.Error);
            }
        }
    }
}
