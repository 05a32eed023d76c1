/*
 * One editable row of an attribute grid: UI events push the user's choices into an
 * AddAttributesRow_VM, and async methods write the resulting attribute through Tools.AE. InitAsync
 * has to run first, because it builds the Data Type picker and the DAD lists and sets the
 * DataContext that every other method reads. Create makes the object, carries the preset
 * system-attribute rows over to the new object's row ids, links the attribute to an Activity
 * parent when one applies, and then calls PerformEdit. PerformEdit writes metadata, system
 * attributes, pick-list links and one sim-target link, then syncs shadows. The event handlers and
 * PerformEdit share lvwSimTargetAttribute._currentItems and vm.Source to decide which value source
 * feeds that link.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop.Icons;
using CustomChromeLibrary;
using Material.Icons;
using Material.Icons.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AttributeKindRules = Telbevex.Base.Business.AttributeKindRules;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
    /// <summary>
    /// One editable row of the Activity Template attribute grid.
    /// </summary>
    public partial class AddAttributesRow : UserControl
    {
        /// <summary>
        /// Carries no data because EventArgs.Empty is sent, so a subscriber has to read the
        /// clipboard itself.
        /// </summary>
        public event EventHandler PasteRows;

        public AddAttributesRow()
        {
            InitializeComponent();
            txtName.PreviewKeyDown += OnTxtName_PreviewKeyDown;
            cboTypes.SelectionChanged += OnCboTypes_SelectionChanged;
            lvwSimTargetAttribute.btnAddRow.Click += OnSimTargetAttribute_BtnAddRow_Click;
            lvwSimTargetObj.btnAddRow.Click += OnSimTargetObj_BtnAddRow_Click;
            cboObjectProperty.SelectionChanged += OnObjectProperty_SelectionChanged;
        }

        /// <summary>
        /// Ctrl+A while the clipboard holds multi-line text asks the host to paste the lines as rows.
        /// </summary>
        private void OnTxtName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // HasFlag means Ctrl+Shift+A also qualifies; with no subscriber the key passes through
            // untouched.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || e.Key != Key.A || PasteRows == null)
            {
                return;
            }

            string text;
            // Clipboard access can throw, for example while another process holds the clipboard;
            // any exception exits quietly and keeps the normal Ctrl+A behaviour.
            try
            {
                text = System.Windows.Clipboard.GetText(TextDataFormat.Text);
            }
            catch (Exception)
            {
                return;
            }

            // Trimming first means "abc\r\n" counts as one value, while "a\r\nb" still contains a
            // break and triggers the paste.
            if (string.IsNullOrEmpty(text) || text.Trim().IndexOfAny(new[] { '\r', '\n' }) < 0)
            {
                return;    // single value — let Ctrl+A keep its normal select-all-text behaviour
            }

            // Marking the key handled stops the TextBox from running its own select-all.
            e.Handled = true;
            PasteRows(this, EventArgs.Empty);
        }

        private void OnSimTargetAttribute_BtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            SelectScope_v3 dlg = new SelectScope_v3();
            dlg.Init(AE_selection_context.AE_to_DAD_attribute_link);
            bool? dr = ModalDialog.Show(dlg, null);
            if (dr.GetValueOrDefault())
            {
                // The list is cleared before adding, so it holds only the latest pick;
                // AddIfNotAlready alone would append to earlier picks.
                lvwSimTargetAttribute._currentItems?.Clear();
                lvwSimTargetAttribute.AddIfNotAlready(dlg.Results);
                if (DataContext is AddAttributesRow_VM vm)
                {
                    // A picked DAD attribute is now the value source — clear any special object-property link.
                    vm.SelectedSpecialAttributeValue = 0;
                    // PerformEdit reads this Source and then uses the first item of the list as
                    // the link target.
                    vm.Source = AddAttributesRow_VM.ValueSource.DadAttribute;
                }
            }
        }

        /// <summary>
        /// Choosing a special object-property link clears any picked DAD attribute.
        /// </summary>
        private void OnObjectProperty_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is AddAttributesRow_VM vm))
            {
                return;
            }

            // Negative values are the special object-property links.
            if (vm.SelectedSpecialAttributeValue < 0)
            {
                // Without this clear, a previously picked DAD attribute would stay in the list
                // beside the special link.
                lvwSimTargetAttribute._currentItems?.Clear();   // one value source at a time
            }
        }

        private async void OnSimTargetObj_BtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            SelectScope_v3 dlg = new SelectScope_v3();
            dlg.Init(AE_selection_context.AttributeSelfsourceLookup);
            bool? dr = ModalDialog.Show(dlg, null);
            if (dr.GetValueOrDefault())
            {
                this.lvwSimTargetObj.AddIfNotAlready(dlg.Results);
                // Only the first dialog result reaches the view-model, even when several were
                // picked.
                await ((AddAttributesRow_VM)this.DataContext).SetSelfSourceLookupObject(dlg.Results[0]);
            }
        }

        /// <summary>Fills the Data Type picker with an icon and a label for each type.</summary>
        private void BuildDataTypeCombo(IReadOnlyList<DataAtt.DataTypes> values, DataAtt.DataTypes current_da)
        {
            cboTypes.Items.Clear();
            // The brush is resolved once and shared by every icon in the picker.
            System.Windows.Media.Brush iconBrush = IconBrushKeys.ResolveKey("Accent");
            int i = 0;
            foreach (var next_dt in values)
            {
                StackPanel typeComboItem = new StackPanel { Orientation = Orientation.Horizontal };

                var iconEntry = new MaterialIcon { Kind = IconCatalog.ForDataType(next_dt) };
                iconEntry.Foreground = iconBrush;
                iconEntry.Width = 16;
                iconEntry.Height = 16;
                iconEntry.Margin = new Thickness(0, -4, 0, -4);
                typeComboItem.Children.Add(iconEntry);

                typeComboItem.Children.Add(new Label { Content = AttributeKindRules.Name(next_dt), Margin = new Thickness(0, -4, 0, -4) });

                // Tag holds the enum value; OnCboTypes_SelectionChanged and SelectKind read the
                // type back from Tag, never from the label.
                cboTypes.Items.Add(new ComboBoxItem { Content = typeComboItem, Tag = next_dt });

                // Given values [String, PickList, GeoCoords] and current PickList, SelectedIndex
                // becomes 1; if current is not in values, nothing is selected.
                if (next_dt == current_da)
                {
                    cboTypes.SelectedIndex = i;
                }

                i++;
            }
        }

        /// <summary>Host may pre-select a Data Type before showing the panel in a modal.</summary>
        public void SelectKind(DataAtt.DataTypes kind)
        {
            for (int i = 0; i < cboTypes.Items.Count; i++)
            {
                // Setting SelectedIndex raises SelectionChanged, which copies the kind into
                // vm.DataType once a view-model is attached.
                if (cboTypes.Items[i] is ComboBoxItem entry && entry.Tag is DataAtt.DataTypes dt && dt == kind)
                {
                    cboTypes.SelectedIndex = i;
                }
            }
        }

        private void OnCboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AddAttributesRow_VM? vm = (AddAttributesRow_VM?)DataContext;
            // Returns before InitAsync has assigned the view-model, so a selection made while the
            // picker is being built is not written back.
            if (vm == null)
            {
                return;
            }

            // SelectedItem is null after Items.Clear in BuildDataTypeCombo; items without a
            // DataTypes Tag are ignored as well.
            if (!(cboTypes.SelectedItem is ComboBoxItem entry) || !(entry.Tag is DataAtt.DataTypes chosenKind))
            {
                return;
            }

            vm.DataType = chosenKind;
        }


        /// <summary>The attribute created by <see cref="Create"/>.</summary>
        public DataAtt? _result { get; private set; }

        /// <summary>Async initialiser. Builds the Data Type picker, prepares the DAD lists when DAD
        /// can be used, and sets the data context to the given view-model.</summary>
        internal async System.Threading.Tasks.Task InitAsync(AddAttributesRow_VM vm)
        {
            // The picker is filled before the DataContext is set, so the initial selection comes
            // from vm.DataType, not from a binding.
            BuildDataTypeCombo(vm.KindChoices, vm.DataType);

            // When DAD cannot be used, the two lists are left uninitialised.
            if (vm.CanUseDad())
            {
                lvwSimTargetAttribute.Init(vm.exatts, false, "No DAD attribute chosen.", Orientation.Horizontal);
                lvwSimTargetObj.Init(vm.exobjs, false, "No data source chosen.", Orientation.Horizontal);
            }

            this.DataContext = vm;
        }


        public bool ValidityTest()
        {
            AddAttributesRow_VM? vm = (AddAttributesRow_VM?)DataContext;
            // No view-model means InitAsync has not run, and the row counts as invalid.
            if (vm == null) return false;
            return vm.ValidityTest();
        }

        // Create a new attribute. If the attribute is being assigned to an Activity a Rel_Project_ActivityAttribute 
        // is also created to link them together.

        public async System.Threading.Tasks.Task Create(int seq)
        {
            // vm.da is both input and result: its id is overwritten with the new object's id, and
            // the same instance is stored in _result.
            AddAttributesRow_VM vm = (AddAttributesRow_VM)this.DataContext;
            DataAtt att_result = vm.da;

            Obj _newObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)att_result.A, att_result.B, (int)att_result.C, att_result.D, (int)att_result.E);
            vm.da.id = _newObj.id;

            // Copy across the possibly preset system att rows
            for (int i = 0; i < att_result.SystemAtts.Count; i++)
            {
                // System attributes are matched by id. A preset row that already has a DataRec
                // takes only the new row id, so SaveSystemAttAsync updates that row; for example,
                // Required holding "1" with idD 0 gets idD 57 and is written by row id. A preset
                // row without a DataRec adopts the server's record.
                DataAtt? match = _newObj.SystemAtts.FirstOrDefault(x => x.id == att_result.SystemAtts[i].id);
                if (match != null)
                {
                    if (att_result.SystemAtts[i].DataRec != null)
                    {
                        att_result.SystemAtts[i].DataRec.idD = match.DataRec?.idD ?? 0;
                    }
                    else
                    {
                        att_result.SystemAtts[i].DataRec = match.DataRec;
                    }
                }
            }

            // The Activity link is made only when the parent's A equals 601; seq gives the
            // attribute its position.
            if ((int)vm.parent.A == 601)
            {
                Rel_Project_ActivityAttribute att_of_act = new Rel_Project_ActivityAttribute { idC = att_result.id, idP = vm.parent.id, Seq = seq };
                await Tools.AE.CreateRelAsync(att_of_act);
            }

            this._result = att_result;
            // Running PerformEdit here gives a new attribute the same writes as an edited one.
            await PerformEdit();
        }


        // Perform any required updates to the Attribute; this applies to a brand new Attribute or to an existing one.

        public async System.Threading.Tasks.Task PerformEdit()
        {
            AddAttributesRow_VM vm = (AddAttributesRow_VM)this.DataContext;

            // Common metadata writes apply to every kind.
            await Tools.AE.UpdateObjDAsync(vm.da.id, "", vm.da.D);

            // The Data Type may have changed on an existing attribute.
            if (vm.KindChanged && AttributeKindRules.CanChange(vm.OriginalKind, vm.da.C))
            {
                await Tools.AE.UpdateObjXAsync("c", vm.da.id, (int)vm.da.C);
            }

            // Each save does nothing when the system attribute has no DataRec.
            await SaveSystemAttAsync(vm.da, DataAtt.SysAttIdx.LongDescription);
            await SaveSystemAttAsync(vm.da, DataAtt.SysAttIdx.Required);

            // List-of-string specifics
            if (vm.da.C == DataAtt.DataTypes.PickList)
            {
                await SaveSystemAttAsync(vm.da, DataAtt.SysAttIdx.PickListValues);

                // Existing links with idP equal to this id are removed first, and a link is
                // recreated only when a query is selected and its object is set, so deselecting
                // the query leaves no link.
                if (vm.PickListLinkChanged)
                {
                    Rel_Attribute_WorldObject att_xo = new Rel_Attribute_WorldObject { idP = vm.da.id };
                    if (vm.da.id > 0)
                    {
                        await Tools.AE.DeleteRelMatchesAsync(att_xo);
                    }

                    if (vm.PickListSelected_Query && vm.PickList_SelectedQueryObj != null)
                    {
                        att_xo.idE = vm.PickList_SelectedQueryObj.id;
                        await Tools.AE.CreateRelAsync(att_xo);
                    }
                }
            }

            // Attempt to capture the 'DefaultValue' for completely new projects too!
            if (vm.DefaultEditorKind != AttributeKindRules.DefaultEditor.None)
            {
                // The default value is stored whenever the view-model offers a default editor,
                // including on a brand-new attribute.
                await SaveSystemAttAsync(vm.da, DataAtt.SysAttIdx.DefaultValue);
            }

            if (vm.KindChanged && AttributeKindRules.CanChange(vm.OriginalKind, vm.da.C))
            {
                // Only entries that hold a row id or non-empty text are blanked, both in memory
                // (rec.v) and in the store.
                foreach (DataAtt.SysAttIdx idx in AttributeKindRules.ClearedOnKindChange(vm.OriginalKind, vm.da.C))
                {
                    DataRec? rec = vm.da.SystemAtts[(int)idx].DataRec;
                    if (rec != null && (rec.idD > 0 || rec.vString().Length > 0))
                    {
                        rec.v = "";
                        await ClearSystemAttAsync(vm.da, idx);
                    }
                }
            }

            // Every existing sim-target link is deleted, then at most one is created; newSvID left
            // at 0 means the attribute ends with no link.
            if (vm.ExportToSim_Ok())
            {
                Rel_Attribute_WorldAttribute simTarget_rel = new Rel_Attribute_WorldAttribute { idP = vm.da.id };
                await Tools.AE.DeleteRelMatchesAsync(simTarget_rel);
                int newSvID = 0;
                if (vm.Source == AddAttributesRow_VM.ValueSource.Spatial)
                {
                    // A Spatial source gives a fixed id, and only for GeoCoords.
                    if (vm.da.C == DataAtt.DataTypes.GeoCoords)
                        newSvID = 2809;
                }
                else if (vm.Source == AddAttributesRow_VM.ValueSource.ObjectProperty)
                {
                    // The negative special value itself becomes idE, for example -3, and only for
                    // String attributes.
                    if (vm.SelectedSpecialAttributeValue < 0 && vm.da.C == DataAtt.DataTypes.String)
                        newSvID = vm.SelectedSpecialAttributeValue;
                }
                else if (vm.Source == AddAttributesRow_VM.ValueSource.DadAttribute)
                {
                    ObservableCollection<Obj>? items = lvwSimTargetAttribute._currentItems;
                    // The first picked DAD attribute is used unless the type is GeoCoords.
                    if (items != null && items.Count > 0 && vm.da.C != DataAtt.DataTypes.GeoCoords)
                        newSvID = items[0].id;
                }
                else if (vm.Source == AddAttributesRow_VM.ValueSource.None)
                {
                    // With no explicit source, the view-model resolves an id from a pasted link; a
                    // result of 0 creates nothing.
                    newSvID = await vm.ResolvePastedLinkAsync();
                }
                if (newSvID != 0)
                {
                    simTarget_rel.idE = newSvID;
                    await Tools.AE.CreateRelAsync(simTarget_rel);
                }
            }


            // Runs last, after every write to the attribute has been made.
            await AttributeSets.SyncShadowsAsync(vm.da);
        }


        private static async System.Threading.Tasks.Task SaveSystemAttAsync(DataAtt da, DataAtt.SysAttIdx idx)
        {
            // SysAttIdx is cast to an index into SystemAtts.
            DataAtt sa = da.SystemAtts[(int)idx];
            DataRec? rec = sa.DataRec;
            if (rec == null)
            {
                return;
            }

            // An existing row is updated in place, even to an empty value; with no row, a value is
            // inserted only when it is non-empty, so an empty new value creates no row.
            if (rec.idD > 0)
            {
                await Tools.AE.UpdateStringByRowIdAsync(rec.idD, rec.vString());
            }
            else if (rec.vString().Length > 0)
            {
                await Tools.AE.SetSystemAttStringAsync(da.id, sa.id, rec.vString());
            }
        }


        /// <summary>Blank out a system att's value — a DataRec row-id update when the backing row
        /// exists, otherwise the general system-att upsert. Used when a kind change clears it so no
        /// value is left serving for the wrong type.</summary>
        private static async System.Threading.Tasks.Task ClearSystemAttAsync(DataAtt da, DataAtt.SysAttIdx idx)
        {
            DataAtt sa = da.SystemAtts[(int)idx];
            DataRec? rec = sa.DataRec;
            // Unlike SaveSystemAttAsync, a missing DataRec still leads to a write, through the
            // upsert branch.
            if (rec != null && rec.idD > 0)
            {
                await Tools.AE.UpdateStringByRowIdAsync(rec.idD, "");
            }
            else
            {
                await Tools.AE.SetSystemAttStringAsync(da.id, sa.id, "");
            }
        }
    }
}
