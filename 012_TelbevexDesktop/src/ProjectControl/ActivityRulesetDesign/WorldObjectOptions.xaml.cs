/*
 * Edits, inside a user control, which world objects an activity ruleset applies to and one boolean
 * system attribute on it. InitAsync has to run first: it stores the ruleset, relabels the header
 * for whether the project's objects come from a connected database view or from dad folders, loads
 * the stored applies-to links into the list and sets the checkbox. RefreshUI shows or hides parts
 * of the panel for the chosen category. UpdateRulesetAsync writes back by diffing the list against
 * the stored relations, deleting and creating links, then saving the checkbox into system
 * attribute slot 3; the add button opens a picker that matches the object source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using static Telbevex.Base.Objects.ActivityRuleset;
using Telbevex.Base.Rel;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Interaction logic for WorldObjectOptions.xaml
    /// </summary>
    public partial class WorldObjectOptions : UserControl
    {
        /// <summary>
        /// Set by InitAsync and null until then; loading skips it when null or id 0, and
        /// UpdateRuleset_AppliesToAsync reads stored links only when it is set.
        /// </summary>
        private ActivityRuleset _ruleset_forEdit { get; set; }
        /// <summary>
        /// Raised after every add-button click, including when the dialog is cancelled or throws,
        /// so the host can re-evaluate its tabs.
        /// </summary>
        public event EventHandler EnableDisableShowHideTabs;


        public WorldObjectOptions()
        {
            InitializeComponent();
            lvwAppliesTo.btnAddRow.Click += OnAppliesToBtnAddRow_Click;
        }

        public async Task InitAsync(ActivityRuleset ruleset_forEdit)
        {
            _ruleset_forEdit = ruleset_forEdit;

            // The panel describes its objects in the project's own terms.
            ApplyWorldSourceLabelling();

            // Awaited before Init_Options so the list is filled before the checkbox is set; both
            // read _ruleset_forEdit stored above.
            await Init_AppliesToAsync();
            Init_Options();
        }

        // True when the project describes its objects - the Things - from a connected
        // database view rather than dad folders.
        private static bool IsExternalSourceSchemaBasedThings
        {
            get
            {
                AppScopeContainer asc = App.CurrentScopeContainer;
                // Any missing link in the chain yields null, which is not Kedge, so the property
                // is false and the dad-folder path is taken.
                return asc?.captu?.project?.dbInfoWorld?.B == Telbevex.Base.Objects.DbConnInfo.Category.Kedge;
            }
        }

        private void ApplyWorldSourceLabelling()
        {
            // Both branches set the same header text; only the header image and the sub-header
            // wording differ.
            if (IsExternalSourceSchemaBasedThings)
            {
                imgDadHeader.Visibility = Visibility.Collapsed;
                iconThingsHeader.Visibility = Visibility.Visible;
                lblAppliesToHeader.Content = "What does this activity type apply to?";
                lblAppliesToSubHeader.Text = "Add one or more folders from the project's data. Every item in them needs an activity of this type.";
            }
            else
            {
                imgDadHeader.Visibility = Visibility.Visible;
                iconThingsHeader.Visibility = Visibility.Collapsed;
                lblAppliesToHeader.Content = "What does this activity type apply to?";
                lblAppliesToSubHeader.Text = "Add one or more dad folders. Every object in them needs an activity of this type.";
            }
        }

        private async Task Init_AppliesToAsync()
        {
            var items = new ObservableCollection<Obj>();

            // A new ruleset (null or id 0) has no stored links, so the list starts empty and shows
            // its placeholder.
            if (_ruleset_forEdit != null && _ruleset_forEdit.id > 0)
            {
                var relAppliesTo = new Rel_ActivityRuleset_AppliesToWorldObj() { idP = _ruleset_forEdit.id };
                // Each match is a stored relation whose rtB holds the id of the linked object.
                var matches = await Tools.AE.GetRelMatchesAsync(relAppliesTo);

                if (matches != null)
                {
                    if (IsExternalSourceSchemaBasedThings)
                    {
                        // Each match targets a row; resolve it by id.
                        List<int> rowIds = matches
                            .Select(r => r.rtB)
                            .Where(id => id > 0)
                            .Distinct()
                            .ToList();

                        // With no ids, or no pipeWorld, nothing is fetched and the list stays
                        // empty.
                        if (rowIds.Count > 0 && GeneralContext.pipeWorld != null)
                        {
                            // A row whose fetch fails is kept under its id below, so the loop goes
                            // on to the remaining rows.
                            try
                            {
                                foreach (int rowId in rowIds)
                                {
                                    var rowResult = await GeneralContext.Tools.Execute(
                                        new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetObjTool(),
                                        new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetObjInput(
                                            rowId, L4.Toolbox.Core.ToolDbTarget.Kedge));
                                    // A row that cannot be fetched stays in the list under its id,
                                    // so saving keeps its link.
                                    Obj row = rowResult.Success ? rowResult.Value : new Obj { id = rowId, D = rowId.ToString() };
                                    // Skips a successful result whose Value is null.
                                    if (row != null)
                                    {
                                        // Copied into an XObj so both branches fill the list with
                                        // the same type.
                                        items.Add(new XObj()
                                        {
                                            id = row.id,
                                            D = row.D ?? string.Empty
                                        });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when a call throws; the loop stops there, rows already
                                // added stay in the list, and the list is still initialised below.
                                Display.Notify("Things load",
                                    "Could not load existing Things selections: " + ex.Message,
                                    Telbevex.WpfInterop.Display2.Category.Error);
                            }
                        }
                    }
                    else
                    {
                        // Each folder costs three tool calls in turn: the folder itself, its view
                        // id, then its hierarchy in that view.
                        foreach (var match in matches)
                        {
                            var folderResult = await GeneralContext.Tools.Execute(
                                new GetXObjTool(),
                                new GetXObjInput(match.rtB));
                            // A folder that cannot be fetched stays in the list under its id, so
                            // saving keeps its link.
                            var folder = folderResult.Success ? folderResult.Value : new XObj { id = match.rtB, D = match.rtB.ToString() };

                            if (folder != null)
                            {
                                var viewidResult = await GeneralContext.Tools.Execute(
                                    new GetViewIdTool(),
                                    new GetViewIdInput(match.rtB));
                                // A failed lookup gives view id 0, which is still passed as the
                                // only view to the hierarchy request.
                                int viewid = viewidResult.Success ? viewidResult.Value : 0;

                                var hierResult = await GeneralContext.Tools.Execute(
                                    new GetHierarchyTool(),
                                    new GetHierarchyInput(match.rtB, new List<int> { viewid }, IncludeSelf: true));
                                var hier = hierResult.Success ? hierResult.Value : null;
                                // Without a hierarchy the folder is listed under its own D, with
                                // no path.
                                if (hier == null)
                                {
                                    items.Add(folder);
                                    continue;
                                }

                                string hierarchy = hier.HierarchyString;

                                // Prepend the layer (view) the folder sits in.
                                var layerXo = App.CurrentScopeContainer.CachedLayers
                                    .FirstOrDefault(x => x.id == hier.Layer_id);
                                // The layer name is prefixed only when its id is found in the
                                // cached layers.
                                if (layerXo != null)
                                    hierarchy = layerXo.D + @"\" + hierarchy;

                                // Display the last path segment, with the path before it as OtherString.
                                int lastSep = hierarchy.LastIndexOf('\\');
                                if (lastSep > 0 && lastSep < hierarchy.Length - 1)
                                {
                                    folder.D = hierarchy.Substring(lastSep + 1);
                                    folder.OtherString = hierarchy.Substring(0, lastSep);
                                }
                                else
                                {
                                    folder.D = hierarchy;
                                }

                                items.Add(folder);
                            }
                        }
                    }
                }
            }

            lvwAppliesTo.Init(items, true, "No folders yet", Orientation.Vertical);
        }

        private void Init_Options()
        {
            // A new ruleset has nothing stored, so the checkbox keeps its state from the XAML.
            if (_ruleset_forEdit == null || _ruleset_forEdit.id == 0) return;

            // Attribute data lives in the system slot at index 3 (it may hold no value yet).
            bool hasAttributeData = _ruleset_forEdit.SystemAtts[3].DataRec?.vBoolean() ?? false;

            // An empty slot (no DataRec) shows the checkbox unchecked.
            chkSimSavedLayouts.IsChecked = hasAttributeData;
        }

        public void RefreshUI(Category category)
        {
            // Ad hoc hides the applies-to group, and only Planned shows the attribute checkbox and
            // its separator.
            if (category == Category.AdHoc)
            {
                grpAppliesTo.Visibility = Visibility.Collapsed;
            }
            else
            {
                grpAppliesTo.Visibility = Visibility.Visible;
            }

            if (category == Category.Planned)
            {
                chkAttributeData.Visibility = Visibility.Visible;
                sepAttributeData.Visibility = Visibility.Visible;
            }
            else
            {
                chkAttributeData.Visibility = Visibility.Collapsed;
                sepAttributeData.Visibility = Visibility.Collapsed;
            }
        }

        public async Task<bool> UpdateRulesetAsync(ActivityRuleset rs)
        {
            bool bModified = false;

            // Only changes to the applies-to links set the return value; saving the attribute
            // below never marks the ruleset modified.
            bModified = await UpdateRuleset_AppliesToAsync(rs);
            await UpdateRuleset_WorldObjectOptionsAsync(rs);

            return bModified;
        }

        private async Task<bool> UpdateRuleset_AppliesToAsync(ActivityRuleset rs)
        {
            bool bModified = false;
            var relAppliesTo = new Rel_ActivityRuleset_AppliesToWorldObj() { idP = rs.id };
            var existingConnections = new List<Tuple<int, int>>();
            var selected = new List<int>();

            // When no ruleset was loaded, no stored links are read, so every selected item is
            // created as a new link.
            if (_ruleset_forEdit != null)
            {
                var matches = await Tools.AE.GetRelMatchesAsync(relAppliesTo);
                foreach (var rel in matches)
                    existingConnections.Add(new Tuple<int, int>(rel.id, rel.rtB));
            }

            foreach (var xo in lvwAppliesTo._currentItems)
                selected.Add(xo.id);

            // A stored link whose target is no longer in the list is deleted by its relation id,
            // Item1.
            foreach (var pair in existingConnections)
            {
                if (!selected.Contains(pair.Item2))
                {
                    await Tools.AE.DeleteRelAsync(GeneralContext.userAE.id, pair.Item1);
                    bModified = true;
                }
            }

            // Example: stored targets 4 and 7, list 7 and 9: the link to 4 is deleted, one to 9 is
            // created, and true is returned.
            foreach (var target_id in selected)
            {
                bool bExists = false;
                foreach (var pair in existingConnections)
                    if (pair.Item2 == target_id) { bExists = true; break; }

                if (!bExists)
                {
                    // The same relation object is reused for each create; only rtB changes, idP
                    // stays rs.id.
                    relAppliesTo.rtB = target_id;
                    await Tools.AE.CreateRelAsync(relAppliesTo);
                    bModified = true;
                }
            }

            return bModified;
        }

        private async Task UpdateRuleset_WorldObjectOptionsAsync(ActivityRuleset rs)
        {
            // Attribute data is the system slot at index 3.
            bool attributeDataEnabled = Convert.ToBoolean(chkSimSavedLayouts.IsChecked);

            DataAtt attAttributeData = rs.SystemAtts[3];
            DataRec existingRecAttData = attAttributeData.DataRec;

            // An existing record is overwritten with the current value, true or false.
            if (existingRecAttData != null)
            {
                await Tools.AE.UpdateBoolByRowIdAsync(existingRecAttData.idD, attributeDataEnabled);
            }
            else if (attributeDataEnabled)
            {
                // Store the value on the existing system attribute.
                await Tools.AE.SetSystemAttsManyAsync(new[]
                {
                    new L4.Toolbox.AE.Tools.Primitives.DataValueWrite(
                        rs.id, attAttributeData.id, DataAtt.DataTypes.Boolean, true)
                });
                // Reads the stored row back with its row id, so a later save within the same
                // session updates this record rather than creating another.
                attAttributeData.DataRec = (await Tools.AE.GetSystemDataRecsAsync(rs.id, (int)rs.A)).FirstOrDefault(d => d.id == attAttributeData.id && d.DataRec != null)?.DataRec;
            }
        }



        private void OnAppliesToBtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window owner = Window.GetWindow(this);

                // Dynamically form the title based on the activitytype name. E.g. 'Select what *PlantDesign* applies to'
                string ruleset_name = ((Obj)_ruleset_forEdit)?.D?.Trim() ?? string.Empty;
                string title = ruleset_name.Length > 0
                    ? $"Select what {ruleset_name} applies to"
                    : string.Empty;

                if (IsExternalSourceSchemaBasedThings)
                {
                    var select_things = new SelectThings { WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    if (title.Length > 0) select_things.Title = title;
                    select_things.Init();
                    // Items are added only when the dialog returns true; cancelling leaves the
                    // list unchanged.
                    if (CustomChromeLibrary.ModalDialog.Show(select_things, owner) == true)
                        lvwAppliesTo.AddIfNotAlready(select_things.SelectedAsXObjs.Cast<Telbevex.Base.Objects.Obj>().ToList());
                }
                else
                {
                    var select_dad = new SelectScope_v3 { WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    if (title.Length > 0) select_dad.Title = title;
                    select_dad.Init(AE_selection_context.RulesetScope);
                    if (CustomChromeLibrary.ModalDialog.Show(select_dad, owner) == true)
                        lvwAppliesTo.AddIfNotAlready(select_dad.Results);
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialogs end up as a notification, and the tab event below is
                // raised anyway.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            EnableDisableShowHideTabs?.Invoke(this, null);
        }
    }
}
