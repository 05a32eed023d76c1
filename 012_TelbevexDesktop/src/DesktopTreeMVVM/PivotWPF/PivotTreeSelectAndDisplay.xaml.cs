/*
 * Shows a combo of pivot trees and a tree view (dtvw) that displays the chosen tree. InitAsync
 * sets the toolbar as data context and loads the combo with team and user limits chosen by role.
 * Init_ComboAsync fetches the trees linked to the project or team, creating a default tree if
 * there is none, then restores the previous choice by id or falls back to the first tree. The
 * _initialised flag gates the selection handler: only while it is true does a combo selection
 * build a new pivot core through the scope container, put it on the tree view and raise
 * SelectedPivotTreeChanged. Refresh rebuilds the combo with the flag off, then lets the existing
 * core refresh itself.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.MainInterface;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF
{
    #region View
    /// <summary>
    /// Interaction logic for PivotTreeSelectAndDisplay.xaml
    /// </summary>
    public partial class PivotTreeSelectAndDisplay : UserControl
    {
        /// <summary>
        /// Raised only after the tree view has been given a new core, with null event args.
        /// </summary>
        public event EventHandler SelectedPivotTreeChanged;
        /// <summary>
        /// While false, combo selection changes are ignored and right clicks on the combo open no
        /// menu.
        /// </summary>
        private bool _initialised;
        public bool _buttonMenuClicked;
        /// <summary>
        /// Kept so RefreshCombo can rebuild the combo with the same team and user limits that
        /// InitAsync chose.
        /// </summary>
        public int _limit_to_team;
        public int _limit_to_user;


        public List<Obj> _selecteds;

        /// <summary>
        /// Passed to GetNewPivotTreeCore each time a tree is loaded from the combo.
        /// </summary>
        public bool MakeThisStaticTempTable;

        public PivotTreeSelectAndDisplay()
        {
            InitializeComponent();
            cboPivots.SelectionChanged += OnCboPivots_SelectionChanged;
            cboPivots.PreviewMouseRightButtonDown += CboPivots_PreviewMouseRightButtonDown;
        }

        public async Task InitAsync()
        {
            MainWindow_VM vm = (MainWindow_VM)((MainDesktopWindow)Application.Current.MainWindow).DataContext;
            this.DataContext = vm.Toolbar;
            // Project access is checked first, so a role with both kinds of access gets the
            // unlimited (0, 0) load.
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                await Init_ComboAsync(0, 0, true);
            }
            else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                if (App.CurrentRole == TelbevexConstants.TelbevexRoles.TM)
                {
                    // A team member is limited to both its team and its own user id. Other
                    // team-access roles are limited to the team only (user 0).
                    await Init_ComboAsync(GeneralContext.teamAE.id, GeneralContext.userAE.id, true);
                }
                else
                {
                    await Init_ComboAsync(GeneralContext.teamAE.id, 0, true);
                }
            }

        }

        private async Task Init_ComboAsync(int limit_to_team, int limit_to_user, bool refreshTreeAlso)
        {
            // Read before the items are cleared so the previously chosen tree can be found again
            // by id.
            PivotTree selTree = (PivotTree)(cboPivots.SelectedItem);
            _limit_to_team = limit_to_team;
            _limit_to_user = limit_to_user;
            cboPivots.Items.Clear();
            List<Tier1> treeMatches = await Tools.AE.GetRelChildMatchesAsTier1Async(App.Proj_or_TeamAE().id, new List<int>() { (int)Telbevex.Base.Rel.RelTypes.Project_PivotTree, (int)Telbevex.Base.Rel.RelTypes.Team_PivotTree }, new List<int>() { (int)ObjTypes.PivotTree });

            // A default tree is created only when none was found and the role has project or team
            // access. The list is then fetched again.
            if ((treeMatches == null || treeMatches.Count == 0) && (TelbevexConstants.HasProjectAccess(App.CurrentRole) || TelbevexConstants.HasTeamAccess(App.CurrentRole)))
            {
                var ssls = App.CurrentScopeContainer.CachedLayers.ids();
                await Tools.AE.CreateDefaultPivotTreeAsync(App.Proj_or_TeamAE().id, "Activities By Type", ssls);
                treeMatches = await Tools.AE.GetRelChildMatchesAsTier1Async(App.Proj_or_TeamAE().id, new List<int>() { (int)Telbevex.Base.Rel.RelTypes.Project_PivotTree, (int)Telbevex.Base.Rel.RelTypes.Team_PivotTree }, new List<int>() { (int)ObjTypes.PivotTree });
            }
            int idx = -1;
            int i = 0;
            foreach (Tier1 t in treeMatches)
            {
                PivotTree pt = (PivotTree)(t.o1);
                cboPivots.Items.Add(pt);
                if (selTree != null && pt.id == selTree.id)
                {
                    idx = i;
                }
                i++;
            };
            // Falls back to the first tree when the previous one is gone. With no trees, idx stays
            // -1 and the combo ends with no selection.
            if (idx < 0)
            {
                if (cboPivots.Items.Count > 0)
                {
                    idx = 0;
                }
            }
            // The flag is only ever set here, never cleared. When false is passed, the caller's
            // current flag value decides whether the selection below loads a tree.
            if (refreshTreeAlso)
            {
                _initialised = true;
            }

            cboPivots.SelectedIndex = idx;
        }

        /// <summary>
        /// Async void: exceptions here are not observed by any caller. The combo is rebuilt without
        /// triggering a tree load, and the kept selection is restored silently. The tree core then
        /// refreshes itself once, instead of being rebuilt through the selection handler.
        /// </summary>
        public async void Refresh()
        {
            // Turned off so that rebuilding the combo and restoring its index do not build a new
            // core through the selection handler.
            _initialised = false;

            try
            {
                await RefreshCombo(false);
            }
            catch (Exception ex)
            {
                // Re-enabled on failure so that later user selections in the combo still load
                // trees.
                _initialised = true;
                Display.Notify("Error", $"Error loading pivot tree. '{ex.Message}'.", Display2.Category.Error);
                return;
            }
            int index = cboPivots.SelectedIndex;

            _initialised = false;
            // The index is read after the rebuild, which already kept the previous tree by id, so
            // it points to the same tree even if the list order changed.
            cboPivots.SelectedIndex = index;
            // From here on, user changes to the combo load trees again.
            _initialised = true;

            PivotCoreWPF_VM vmCore = (PivotCoreWPF_VM)(dtvw.DataContext);
            if (vmCore == null)
            {
                return;
            }
            // The existing core reloads its own data. No new core is created and no
            // SelectedPivotTreeChanged event is raised.
            await vmCore.Refresh(this.Dispatcher);
        }

        public async Task RefreshCombo(bool refreshTreeAlso)
        {
            await Init_ComboAsync(_limit_to_team, _limit_to_user, refreshTreeAlso);
        }

        private void CboPivots_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_initialised == false)
            {
                return;
            }
            object vmCore = dtvw.DataContext;
            if (vmCore == null)
            {
                return;
            }
            // The pattern test also rejects null, and it reopens the menu of whichever core the
            // tree view currently shows.
            if (vmCore is not PivotCoreWPF_VM)
            {
                return;
            }
            ((PivotCoreWPF_VM)vmCore).ShowMenu();
        }


        private async void OnCboPivots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initialised == false)
            {
                return;
            }
            // The toolbar view model set in InitAsync, used only to show and clear the busy
            // status.
            var ptsd_vm = (Base_VM)this.DataContext;
            try
            {
                PivotTree pt = (PivotTree)(cboPivots.SelectedItem);
                if (pt == null)
                {
                    return;
                }
                GeneralContext.pipeAENew?.WriteToLog($"-- GetPivotTreeCoreAsync.OnCboPivots_SelectionChanged is about to set  App.CurrentScopeContainer.CurrentPivotCore, MakeThisStaticTempTable = {MakeThisStaticTempTable} -- ");
                ptsd_vm?.Update_Busy_Status(true, "Loading...");
                App.CurrentScopeContainer.gcw.ScopedToPivotTree = pt;
                PivotCoreWPF_VM vmCore = await App.CurrentScopeContainer.GetNewPivotTreeCore(pt, MakeThisStaticTempTable, true);
                // Assigned even when the build returns null, so a failed build clears the
                // container's current core while the tree view keeps its old one.
                App.CurrentScopeContainer.CurrentPivotCore = vmCore;
                if (vmCore == null)
                {
                    return;
                }
                dtvw.DataContext = vmCore;
                GeneralContext.pipeAENew?.WriteToLog("-- GetPivotTreeCoreAsync.OnCboPivots_SelectionChanged has finished! (now raising the SelectedPivotTreeChanged event) -- ");
                SelectedPivotTreeChanged?.Invoke(this, null);

            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error loading pivot tree. '{ex.Message}'.", Display2.Category.Error);
            }
            finally
            {
                // Runs on every path, including the early returns, so the busy status never stays
                // on.
                ptsd_vm?.Update_Busy_Status(false, "");
            }
        }
    }
    #endregion
    #region ViewModel

    internal class PivotTreeSelectAndDisplay_VM : Base_VM
    {
        public PivotTreeSelectAndDisplay_VM()
        { }
    }
    #endregion
}
