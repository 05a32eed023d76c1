/*
 * Edits an activity ruleset's earned-value technique and its resource assignment rows. Each row
 * holds a role, an estimated value, a unit label, a formula and bound variable columns. InitAsync
 * builds a fresh view-model from the stored technique and assignments, including each assignment's
 * bound variables. UpdateRulesetAsync writes the technique, deletes every assignment in _existing
 * along with its variable links, recreates them from the current rows and re-reads the list.
 * CaptureSnapshot copies the unsaved in-memory state, and the click handlers edit rows and
 * variables, raising EnableDisableShowHideTabs after changes.
 */
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Features;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public partial class Evms : UserControl
    {
        /// <summary>
        /// Raised with null event args after a row or variable is added or removed; InitAsync and
        /// UpdateRulesetAsync never raise it.
        /// </summary>
        public event EventHandler? EnableDisableShowHideTabs;

        /// <summary>
        /// InitAsync replaces this instance; the constructor binds this first one so the grid has a
        /// context before initialization.
        /// </summary>
        private Evms_VM _vm = new Evms_VM();

        /// <summary>
        /// The assignments as last read from storage; UpdateRulesetAsync deletes exactly these
        /// before recreating, so a stored assignment missing from this list would survive a save.
        /// </summary>
        private List<ResourceAssignmentRow> _existing = new List<ResourceAssignmentRow>();

        public Evms()
        {
            InitializeComponent();
            btnAdd.Click += OnAddRow_Click;
            DataContext = _vm;
        }

        /// <summary>
        /// EVMS authoring sits behind <see cref="AppFeature.Evms"/>. When the
        /// feature is not granted every method below is a no-op: no technique is
        /// written, no assignment is created, the snapshot stays empty.
        /// </summary>
        private static bool IsEnabled => FeatureGate.IsEnabled(AppFeature.Evms);

        public async Task InitAsync(ActivityRuleset? ruleset)
        {
            if (!IsEnabled) return;

            // A new view-model discards rows from any earlier InitAsync call, and DataContext is
            // re-pointed only after its rows are filled.
            _vm = new Evms_VM();
            // Falls back to project id 0 when there is no current project.
            var projectId = GeneralContext.projAE?.id ?? 0;
            _vm.AvailableRoles = await Tools.AE.GetProjectResourceRolesAsync(projectId);
            var technique = ruleset?.EvmsTechnique ?? EvTechnique.Unset;
            // A stored Unset is shown as PercentComplete, so saving writes PercentComplete even if
            // the user never touches the selector.
            _vm.SelectedTechnique = technique == EvTechnique.Unset
                ? EvTechnique.PercentComplete : technique;

            // A null or unsaved ruleset (id 0 or less) has no stored assignments to load.
            _existing = ruleset != null && ruleset.id > 0
                ? await Tools.AE.ListResourceAssignmentsAsync(ruleset.id)
                : new List<ResourceAssignmentRow>();
            foreach (var a in _existing)
            {
                var row = _vm.AddRow();
                // A role not among the project's roles leaves SelectedRole null, and the next save
                // skips that row, so its assignment is dropped.
                row.SelectedRole = _vm.AvailableRoles.FirstOrDefault(r => r.id == a.ResourceRoleId);
                row.EstValue = a.EstimatedHoursPerUnit;
                row.UnitLabel = a.EstimatingUnitLabel ?? string.Empty;
                await LoadVariablesAsync(row, a.AssignmentId);
                row.LoadFormula(a.EstimatingFormula);
            }

            DataContext = _vm;
        }

        /// <summary>
        /// Bound-variable columns for an existing assignment: the assignment's
        /// Rel_ResourceAssignment_WorldAttribute rels, ordered by Seq.
        /// </summary>
        private async Task LoadVariablesAsync(Evms_RowVM row, int assignmentId)
        {
            // A non-positive assignment id means nothing is stored, so no variables are loaded.
            if (row == null || assignmentId <= 0) return;
            try
            {
                var tools = GeneralContext.Tools;
                var rels = await ((Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE)
                    .GetRelMatchesAsync(new Rel_ResourceAssignment_WorldAttribute { idP = assignmentId });
                if (rels == null) return;
                // Ordering by Seq restores column order; the save writes Seq as 0, 1, 2 in
                // Variables order, so a load-save round trip keeps it.
                foreach (var r in rels.OrderBy(r => r.Seq))
                {
                    var exattId = r.rtB;
                    // rtB is the bound attribute's id; non-positive ids are skipped.
                    if (exattId <= 0) continue;
                    var xobjResult = await tools.Execute(new GetXObjTool(), new GetXObjInput(exattId));
                    var exatt = xobjResult.Success ? xobjResult.Value : null;
                    if (exatt != null)
                    {
                        // Hydrate the labels now, at load, so the panel and binder display them.
                        try
                        {
                            var detResult = await tools.Execute(new GetHierarchyTool(), new GetHierarchyInput(exattId, null, false));
                            var det = detResult.Success ? detResult.Value : null;
                            if (det != null)
                            {
                                // An existing LayerString is kept, and it is only filled from the
                                // cached layers when null.
                                if (exatt.LayerString == null && det.Layer_id > 0)
                                    exatt.LayerString = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == det.Layer_id)?.D;
                                exatt.OtherString = det.HierarchyString;
                            }
                        }
                        catch { /* hydration is best-effort */ }
                        // Duplicate ids are skipped, so an attribute linked twice appears once.
                        if (!row.Variables.Any(v => v.id == exatt.id)) row.Variables.Add(exatt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop, but variables already added stay on the row.
                Display.Notify("Variables", "Could not load bound columns: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
        }

        public async Task UpdateRulesetAsync(ActivityRuleset rs)
        {
            if (!IsEnabled) return;

            var domainTools = (Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE;

            // The technique is stored as the integer value of the enum in a numeric system
            // attribute.
            await domainTools.SetSystemAttNumericAsync(rs.id, ActivityRuleset.EvmsTechniqueAttId,
                (int)_vm.SelectedTechnique);

            // All links are deleted before any assignment, so no link is left pointing at a
            // deleted assignment.
            foreach (var a in _existing)
                await domainTools.DeleteRelMatchesAsync(new Rel_ResourceAssignment_WorldAttribute { idP = a.AssignmentId });
            foreach (var a in _existing)
                await Tools.AE.DeleteResourceAssignmentAsync(a.RelId, a.AssignmentId);

            // order advances only for saved rows, so rows A, (no role), B are stored as 1 and 2
            // with no gap.
            var order = 1;
            foreach (var row in _vm.Rows)
            {
                if (row.SelectedRole == null) continue;
                // p is the new assignment's id, used as the parent of its variable links.
                var (p, _) = await Tools.AE.CreateResourceAssignmentAsync(rs.id, row.SelectedRole.id,
                    row.EstValue, row.UnitLabel, order, row.Formula);
                var idx = 0;
                foreach (var v in row.Variables)
                {
                    // Seq counts only saved variables, so ids [5, 0, 9] are stored with Seq 0 and
                    // 1.
                    if (v == null || v.id <= 0) continue;
                    await domainTools.CreateRelAsync(new Rel_ResourceAssignment_WorldAttribute
                        { idP = p, idE = v.id, Seq = idx });
                    idx++;
                }
                order++;
            }

            // Re-read so that a second save deletes what this one created.
            _existing = await Tools.AE.ListResourceAssignmentsAsync(rs.id);
        }

        /// <summary>
        /// In-memory capture of the technique selector and the row grid — the
        /// EV=%Complete combination check reads this rather than persisted
        /// (possibly stale) state.
        /// </summary>
        internal EvmsSnapshot CaptureSnapshot()
        {
            if (!IsEnabled) return new EvmsSnapshot();

            // Reads the view-model directly, so unsaved edits are included.
            var snapshot = new EvmsSnapshot { Technique = _vm.SelectedTechnique };
            foreach (var r in _vm.Rows)
            {
                // Rows without a role are left out, just as the save skips them.
                if (r.SelectedRole == null) continue;
                snapshot.Rows.Add(new EvmsRowSnapshot
                {
                    RoleId = r.SelectedRole.id,
                    Formula = r.Formula ?? string.Empty,
                    EstValue = r.EstValue,
                    UnitLabel = r.UnitLabel ?? string.Empty,
                    VariableIds = r.Variables.Where(v => v != null && v.id > 0).Select(v => v.id).ToList()
                });
            }
            return snapshot;
        }

        private void OnAddRow_Click(object sender, RoutedEventArgs e)
        {
            _vm.AddRow();
            EnableDisableShowHideTabs?.Invoke(this, null);
        }

        private void OnTryIt_Click(object sender, RoutedEventArgs e)
        {
            // The preview opens only for a row that reports itself valid.
            if (sender is FrameworkElement fe && fe.DataContext is Evms_RowVM row && row.IsValid)
                row.IsPreviewOpen = true;
        }

        private void OnRemoveRow_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is Evms_RowVM row)
            {
                _vm.RemoveRow(row);
                EnableDisableShowHideTabs?.Invoke(this, null);
            }
        }

        private void OnChooseVariables_Click(object sender, RoutedEventArgs e)
        {
            // The row is found by walking up from the button to the first element whose
            // DataContext is a row view-model.
            if (!(sender is FrameworkElement fe) || FindRow(fe) is not { } row) return;

            // Binding is refused when the project's world connection is of category Kedge.
            if (IsExternalSourceSchemaBasedThings)
            {
                Display.Notify("Not available",
                    "Binding World columns is currently supported for DAD-sourced projects only.",
                    Telbevex.WpfInterop.Display2.Category.Error);
                return;
            }
            try
            {
                var selectScope = new Telbevex.Desktop.WorldUiInterop.SelectScope_v3
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                selectScope.Init(Telbevex.Desktop.WorldUiInterop.AE_selection_context.AE_to_DAD_attribute_link);
                // Results are used only when the dialog returns true; ids of 0 or less and ids
                // already on the row are ignored, but the event is raised even if nothing was
                // added.
                if (CustomChromeLibrary.ModalDialog.Show(selectScope, null) == true && selectScope.Results != null)
                {
                    foreach (var o in selectScope.Results)
                    {
                        if (o != null && o.id > 0 &&
                            !row.Variables.Any(v => v.id == o.id))
                            row.Variables.Add(o);
                    }
                    EnableDisableShowHideTabs?.Invoke(this, null);
                }
            }
            catch (Exception ex) { Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error); }
        }

        private void OnRemoveVariable_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext is the sample variable, matched to the row's
            // Variables by AttId.
            if (!(sender is FrameworkElement fe) || fe.DataContext is not Evms_SampleVarVM sv) return;
            var row = FindRow(fe);
            if (row == null) return;
            var found = row.Variables.FirstOrDefault(v => v.id == sv.AttId);
            if (found != null)
            {
                row.Variables.Remove(found);
                EnableDisableShowHideTabs?.Invoke(this, null);
            }
        }

        private static Evms_RowVM? FindRow(System.Windows.DependencyObject start)
        {
            // Climbs the visual tree until it finds a row view-model, returning null at the root.
            for (var d = start; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d))
                if (d is FrameworkElement fe && fe.DataContext is Evms_RowVM row) return row;
            return null;
        }

        private static bool IsExternalSourceSchemaBasedThings
        {
            get
            {
                var scope = App.CurrentScopeContainer;
                // False when there is no scope or any link in the chain is null.
                return scope != null && scope.captu?.project?.dbInfoWorld?.B == Telbevex.Base.Objects.DbConnInfo.Category.Kedge;
            }
        }
    }
}
