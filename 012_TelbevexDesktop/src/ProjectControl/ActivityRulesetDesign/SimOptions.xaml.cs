/*
 * Control that edits the simulation side of an activity ruleset: the set of external objects it
 * applies to, stored as relations whose parent is the ruleset, and a saved-layouts flag stored in
 * a system attribute's data record. InitAsync must run first. It stores the ruleset, fills the
 * applies-to list from existing relations and then sets the checkbox. UpdateRulesetAsync writes
 * the edits back by comparing the listed objects with the stored relations and then saving the
 * flag. RefreshUI shows or hides parts by ruleset category, and the add-row button opens a scope
 * picker and then raises EnableDisableShowHideTabs.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.SimUiInterop;
using Telbevex.TrafficRouter.DesktopDAD;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Interaction logic for SimOptions.xaml
    /// </summary>
    public partial class SimOptions : UserControl
    {
        /// <summary>
        /// A null ruleset, or one with id 0, makes both loaders skip the server, so the control
        /// starts empty.
        /// </summary>
        private ActivityRuleset _ruleset_forEdit { get; set; }

        public SimOptions()
        {
            InitializeComponent();
            this.lvwAppliesTo.btnAddRow.Click += OnAppliesToBtnAddRow_Click;
        }

        public event EventHandler EnableDisableShowHideTabs;

        public async Task InitAsync(ActivityRuleset ruleset_forEdit)
        {
            _ruleset_forEdit = ruleset_forEdit;
            // The applies-to list is awaited before the options are read, so both are set before
            // InitAsync completes.
            await this.Init_AppliesToAsync();
            this.Init_Options();
        }

        private async Task Init_AppliesToAsync()
        {
           ObservableCollection<Obj> items = new ObservableCollection<Obj>();
            if (_ruleset_forEdit != null && _ruleset_forEdit.id > 0)
            {
                Rel_ActivityRuleset_AppliesToExternalObj match_pattern = new Rel_ActivityRuleset_AppliesToExternalObj();
                match_pattern.idP = _ruleset_forEdit.id;
                // A pattern with only idP set matches every applies-to relation of this ruleset;
                // each match's rtB is the target object's id.
                List<Rel> matches = await Telbevex.TrafficRouter.DesktopAE.RelCalls.GetMatches(GeneralContext.pipeAE, match_pattern);
                if (matches != null)
                {
                    foreach (Rel match in matches)
                    {
                        // Each target is fetched separately, and targets the server returns as
                        // null are left out of the list.
                        Base.External.XObj folder = await Telbevex.TrafficRouter.DesktopDAD.SingleObjectCalls.GetNewObjAsync(GeneralContext.pipeDAD, match.rtB);
                        if (folder != null)
                        {
                            int view_id = await Telbevex.TrafficRouter.DesktopDAD.SingleObjectCalls.GetViewId(GeneralContext.pipeDAD, match.rtB);
                            Base.DataResults.DAD.ObjectHierarchyDetails hh = await Telbevex.TrafficRouter.DesktopDAD.SingleObjectCalls.GetHierarchy(GeneralContext.pipeDAD, match.rtB, new List<int>() { view_id }, folder.id, true);
                            // D is replaced with a display path, which is the object's hierarchy
                            // string with its layer's D prefixed when that layer is cached; e.g.
                            // layer "Site" and hierarchy "A\B" give "Site\A\B".
                            folder.D = hh.HierarchyString;
                            Base.External.XObj webLayer = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == hh.Layer_id);
                            if (webLayer != null)
                                folder.D = webLayer.D + "\\" + folder.D;

                            items.Add(folder);
                        }
                    }
                }
            }

            // Runs even when no items were loaded, so the list control is set up for new rulesets
            // too.
            this.lvwAppliesTo.Init(items, true, "(none)", Orientation.Vertical);
        }

        private void Init_Options()
        {
            if (_ruleset_forEdit == null || _ruleset_forEdit.id == 0)
                return;

            // Simulation options
            this.chkSimSavedLayouts.IsChecked = _ruleset_forEdit.SystemAtts[(int)ActivityRuleset.SystemAtt.SimAttValueGroup].DataRec?.vBoolean() ?? false;
        }

        public void RefreshUI(ActivityRuleset.Category category)
        {
            // SimMessages hides the applies-to group, and only SimMessageProcessing shows the
            // attribute-data checkbox and its separator.
            if (category == ActivityRuleset.Category.SimMessages)
                this.grpAppliesTo.Visibility = Visibility.Collapsed;
            else
                this.grpAppliesTo.Visibility = Visibility.Visible;

            if (category != ActivityRuleset.Category.SimMessageProcessing)
            {
                this.chkAttributeData.Visibility = Visibility.Collapsed;
                this.sepAttributeData.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.chkAttributeData.Visibility = Visibility.Visible;
                this.sepAttributeData.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The result reports only applies-to changes; the simulation option is saved but does not
        /// affect the return value.
        /// </summary>
        public async Task<bool> UpdateRulesetAsync(ActivityRuleset rs)
        {
            bool _retVal = false;
            _retVal = await this.UpdateRuleset_AppliesToAsync(rs);
            await this.UpdateRuleset_SimOptionsAsync(rs);
            return _retVal;
        }

        private async Task<bool> UpdateRuleset_AppliesToAsync(ActivityRuleset rs)
        {
            bool _anythingChanged = false;

            Rel_ActivityRuleset_AppliesToExternalObj relAppliesTo = new Rel_ActivityRuleset_AppliesToExternalObj();
            // One relation object serves as the match pattern and then as the template for each
            // Create, with rtB overwritten per new target.
            relAppliesTo.idP = rs.id;

            List<Tuple<int, int>> existing = new List<Tuple<int, int>>(); // id, rtB
            List<int> selected = new List<int>(); // ids of the selected objects

            // Existing relations are looked up by rs.id, but only when a ruleset was given to
            // InitAsync; otherwise every listed object is treated as new.
            if (_ruleset_forEdit != null)
            {
                List<Rel> matches = await Telbevex.TrafficRouter.DesktopAE.RelCalls.GetMatches(GeneralContext.pipeAE, relAppliesTo);
                if (matches != null)
                    foreach (Rel match in matches)
                        existing.Add(new Tuple<int, int>(match.id, match.rtB));
            }

            foreach (Obj obj in this.lvwAppliesTo._currentItems)
                selected.Add(obj.id);

            // Delete those that shouldn't now exist
            foreach (Tuple<int, int> e in existing)
            {
                // Example: stored targets {5, 7} and listed {7, 9} delete the relation to 5,
                // create one to 9, leave 7 alone and return true.
                if (!selected.Contains(e.Item2))
                {
                    // Deletes by relation id (Item1), not target id, and passes the current user's
                    // id.
                    await Telbevex.TrafficRouter.DesktopAE.RelCalls.Delete(GeneralContext.pipeAE, GeneralContext.pipeAE.currentUser.id, e.Item1);
                    _anythingChanged = true;
                }
            }

            // Add those that don't already exist
            foreach (int s in selected)
            {
                // existing is not updated as relations are created, so this check relies on the
                // list holding no repeated ids.
                bool exists = false;
                foreach (Tuple<int, int> e in existing)
                {
                    if (e.Item2 == s)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    relAppliesTo.rtB = s;
                    await Telbevex.TrafficRouter.DesktopAE.RelCalls.Create(GeneralContext.pipeAE, relAppliesTo);
                    _anythingChanged = true;
                }
            }

            return _anythingChanged;
        }

        private async Task UpdateRuleset_SimOptionsAsync(ActivityRuleset rs)
        {
            // Simulation specific options
            bool _b = System.Convert.ToBoolean(this.chkSimSavedLayouts.IsChecked);
            // With no data record, the checkbox value is not written anywhere.
            if (rs.SystemAtts[(int)ActivityRuleset.SystemAtt.SimAttValueGroup].DataRec != null)
                await Telbevex.TrafficRouter.DesktopAE.DataRecCalls.UpdateBool(GeneralContext.pipeAE, rs.SystemAtts[(int)ActivityRuleset.SystemAtt.SimAttValueGroup].DataRec.idD, _b);
        }

        private void OnAppliesToBtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectScope_v3 w = new SelectScope_v3();
                w.Owner = App.Current.MainWindow;
                w.ShowInTaskbar = false;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.Init(AE_selection_context.RulesetScope);

                CustomChromeLibrary.CustomChromeWindow mainWindow = App.Current.MainWindow as CustomChromeLibrary.CustomChromeWindow;
                // The main window's overlay is shown while the modal picker is open; the finally
                // block hides it again on every exit path, including exceptions.
                if (mainWindow != null)
                    mainWindow.OverlayVisibility = Visibility.Visible;

                if (w.ShowDialog() == true)
                {
                    // Only confirmed picks are added, and AddIfNotAlready is given the whole
                    // result set.
                    this.lvwAppliesTo.AddIfNotAlready(w.Results);
                }
            }
            catch (Exception _e)
            {
                // Errors are shown as a notification instead of escaping the click handler.
                Telbevex.WpfInterop.Display.Notify("Error", _e.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                CustomChromeLibrary.CustomChromeWindow mainWindow = App.Current.MainWindow as CustomChromeLibrary.CustomChromeWindow;
                if (mainWindow != null)
                    mainWindow.OverlayVisibility = Visibility.Collapsed;
            }

            // Raised after the dialog whether it was confirmed, cancelled or failed, with null
            // event args.
            if (this.EnableDisableShowHideTabs != null)
                this.EnableDisableShowHideTabs(this, null);
        }
    }
}
