/*
 * Backs one row of the attribute editor. It wraps a DataAtt and exposes its name, kind and system
 * slots as bindable properties, along with visibilities that follow the kind: slot 0 holds the
 * long description, slot 1 the Required flag, slot 2 the pick list text and slot 4 the default. A
 * row is built empty, from an existing attribute for editing, or from a pasted row, and callers
 * then await Init. Init reloads the stored slot records, fills any that are missing and rebuilds
 * the default choices. When the project allows DAD linking, Init also reads the attribute's stored
 * link to a DAD attribute or object property and its pick list lookup object. The name, pick list
 * and default setters rerun ValidityTest, and changing the kind drops a Required flag or value
 * source that the new kind cannot carry.
 */
using Telbevex.Base;

using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
    internal class AddAttributesRow_VM : Base_VM
    {
        /// <summary>
        /// Starts as the full offered list; the edit constructor replaces it with
        /// AttributeKindRules.ChoicesFor the stored kind, or with just that kind when that list is
        /// empty.
        /// </summary>
        public IReadOnlyList<DataAtt.DataTypes> KindChoices { get; private set; } =
            AttributeKindRules.Offered;

        // The type combo only makes sense when there is more than one kind to choose from.
        public bool IsTypeComboEnabled => KindChoices.Count > 1;

        // The kind the field had when it was opened for editing; none for a new field.
        public DataAtt.DataTypes OriginalKind { get; private set; }

        /// <summary>
        /// Only the edit constructor assigns OriginalKind, so rows made empty or from a paste
        /// report false here.
        /// </summary>
        public bool IsEdit => OriginalKind != DataAtt.DataTypes.None;

        /// <summary>
        /// Example: a field opened as String and switched to PickList gives true; a new field never
        /// does, whatever its kind.
        /// </summary>
        public bool KindChanged => IsEdit && da.C != OriginalKind;

        // ---- Pick list: only a Select kind field has one, and it is edited as text. ----
        public string PickListValues {
            get {
                DataRec rec = da.SystemAtts[2].DataRec;
                return rec == null ? "" : rec.vString();
            }
            // Creates the slot 2 record if it is missing, then raises KindPreview because the
            // preview reads the pick list. It rebuilds the default choices, which are derived from
            // this text, and revalidates.
            set {
                DataAtt att = da.SystemAtts[2];
                att.DataRec ??= new DataRec { dt = DataAtt.DataTypes.PickList, v = "" };
                att.DataRec.v = value;
                RaisePropertyChanged(nameof(PickListValues));
                RaisePropertyChanged(nameof(KindPreview));
                RebuildDefaultChoices();
                ValidityTest();
            }
        }

        public Visibility PickList_Visibility {
            get {
                return da != null && da.C == DataAtt.DataTypes.PickList
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ---------------------------------------------------------------

        // Where the value of the attribute comes from when the data entry form fills it.
        public enum ValueSource {
            None,
            DadAttribute,
            ObjectProperty,
            Spatial
        }
        private ValueSource _source;
        public ValueSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                // All four radio flags are derived from _source, so each is raised and the tick
                // moves from the old radio to the new one.
                RaisePropertyChanged("Source");
                RaisePropertyChanged("SourceNone");
                RaisePropertyChanged("SourceDadAttribute");
                RaisePropertyChanged("SourceObjectProperty");
                RaisePropertyChanged("SourceSpatial");
            }
        }
        /// <summary>
        /// A false write is ignored, so only the radio being ticked changes Source.
        /// </summary>
        public bool SourceNone { get { return _source == ValueSource.None; } set { if (value) Source = ValueSource.None; } }
        public bool SourceDadAttribute { get { return _source == ValueSource.DadAttribute; } set { if (value) Source = ValueSource.DadAttribute; } }
        public bool SourceObjectProperty { get { return _source == ValueSource.ObjectProperty; } set { if (value) Source = ValueSource.ObjectProperty; } }
        public bool SourceSpatial { get { return _source == ValueSource.Spatial; } set { if (value) Source = ValueSource.Spatial; } }

        /// <summary>
        /// The whole value source section is shown only when CanUseDad holds.
        /// </summary>
        public Visibility ValueSource_Visibility {
            get {
                return CanUseDad() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These three visibilities repeat the rules of SourceOffered; they must stay in step with
        /// it, or an option is shown that the DataType setter then resets to None.
        /// </summary>
        public Visibility DadAttributeOption_Visibility {
            get {
                return da.C == DataAtt.DataTypes.GeoCoords
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ObjectPropertyOption_Visibility {
            get {
                return da.C != DataAtt.DataTypes.String
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        // The spatial option is only for a spatial kind field.
        public Visibility SpatialOption_Visibility {
            get {
                return da.C != DataAtt.DataTypes.GeoCoords
                    ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        // Whether a value source can be used with the current kind.
        private bool SourceOffered(ValueSource s) {
            // Example: for GeoCoords only Spatial and None pass; for String, DadAttribute and
            // ObjectProperty pass but Spatial does not; None always passes, which makes it the
            // fallback in the DataType setter.
            switch (s) {
                case ValueSource.DadAttribute:
                    return da.C != DataAtt.DataTypes.GeoCoords;
                case ValueSource.ObjectProperty:
                    return da.C == DataAtt.DataTypes.String;
                case ValueSource.Spatial:
                    return da.C == DataAtt.DataTypes.GeoCoords;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Empty for a new field; for an edit the note describes the kind the field was opened
        /// with, not the current one.
        /// </summary>
        public string KindNote {
            get { return !IsEdit ? "" : AttributeKindRules.EditNote(OriginalKind); }
        }

        public Visibility KindNote_Visibility {
            get { return IsEdit ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Takes the current pick list text, which is why the PickListValues setter raises this
        /// too.
        /// </summary>
        public string KindPreview {
            get {
                return KindChanged
                    ? AttributeKindRules.ChangePreview(OriginalKind, da.C, null, PickListValues)
                    : "";
            }
        }

        public Visibility KindPreview_Visibility {
            get { return KindChanged ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string LongDesc {
            get {
                DataRec rec = da.SystemAtts[0].DataRec;
                return rec == null ? "" : rec.vString();
            }
            // Unlike the other slot setters this one creates no record, so the write is dropped
            // when slot 0 has none; Init_Empty and GiveEmptySlotsADataRec give slot 0 a record.
            set {
                DataRec rec = da.SystemAtts[0].DataRec;
                if (rec != null) rec.v = value;
                RaisePropertyChanged("LongDesc");
            }
        }

        /// <summary>
        /// A fixed limit exposed for binding; ValidityTest does not check it.
        /// </summary>
        public int MaxDescLength => 250;

        public string ShortDesc {
            get { return da.D; }
            // A blank or whitespace-only name fails ValidityTest, so each edit revalidates.
            set {
                da.D = value;
                RaisePropertyChanged("ShortDesc");
                ValidityTest();
            }
        }

        /// <summary>
        /// Shares slot 4 with DefaultValue: the tick editor and the choice editor are two views of
        /// the same stored text, converted by TickDefault and TickValue.
        /// </summary>
        public bool DefaultTicked {
            get { return AttributeKindRules.TickDefault(da.SystemAtts[4].DataRec?.vString()); }
            set {
                DataAtt att = da.SystemAtts[4];
                att.DataRec ??= new DataRec { dt = DataAtt.DataTypes.String, v = "" };
                att.DataRec.v = AttributeKindRules.TickValue(value);
                RaisePropertyChanged("DefaultTicked");
            }
        }

        /// <summary>
        /// Hidden only when the kind can neither be required nor has any default editor.
        /// </summary>
        public Visibility AnswerCard_Visibility {
            get {
                return Required_Visibility == Visibility.Visible
                    || DefaultEditorKind != AttributeKindRules.DefaultEditor.None
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility DefaultTick_Visibility {
            get { return DefaultEditorKind == AttributeKindRules.DefaultEditor.Tick
                ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The DataType setter and the paste constructor use the same per-kind check to keep
        /// Required off kinds that cannot carry it.
        /// </summary>
        public Visibility Required_Visibility {
            get {
                return RequiredFieldRules.CanBeRequired(da.C) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Slot 1 stores the flag as "1" or "0"; a missing record reads false, and a write first
        /// creates a Boolean record.
        /// </summary>
        public bool IsRequired {
            get { return da.SystemAtts[1].DataRec?.vBoolean() ?? false; }
            set {
                DataAtt att = da.SystemAtts[1];
                att.DataRec ??= new DataRec{dt = DataAtt.DataTypes.Boolean, v = ""};
                att.DataRec.v = value ? "1" : "0";
                RaisePropertyChanged("IsRequired");
            }
        }

        // ---- Default value (system attribute slot 4) -----------------------------------------
        public string DefaultValue {
            get {
                DataRec rec = da.SystemAtts[4].DataRec;
                return rec == null ? "" : rec.vString();
            }
            set {
                // A null write is ignored so the stored default survives; any other value is
                // stored as given and the row revalidated.
                if (value == null) return;
                DataAtt att = da.SystemAtts[4];
                att.DataRec ??= new DataRec { dt = DataAtt.DataTypes.String, v = "" };
                att.DataRec.v = value;
                RaisePropertyChanged("DefaultValue");
                ValidityTest();
            }
        }

        /// <summary>
        /// Depends only on the kind, so the DataType setter raises every visibility built on it.
        /// </summary>
        public AttributeKindRules.DefaultEditor DefaultEditorKind {
            get { return AttributeKindRules.DefaultEditorFor(da.C); }
        }

        public ObservableCollection<AttributeKindRules.DefaultChoice> DefaultChoices { get; } =
            new ObservableCollection<AttributeKindRules.DefaultChoice>();
        /// <summary>
        /// Returns early before da exists. The current default is read before the list is cleared
        /// and handed to AttributeKindRules.DefaultChoices together with the pick list text.
        /// </summary>
        private void RebuildDefaultChoices() {
            if (da == null) return;
            string keep = DefaultValue;
            DefaultChoices.Clear();
            foreach (AttributeKindRules.DefaultChoice c in AttributeKindRules.DefaultChoices(PickListValues, keep))
                DefaultChoices.Add(c);
            // a ComboBox's text can be stale after its choices are rebuilt
            RaisePropertyChanged("DefaultValue");
        }

        /// <summary>
        /// At most one of this and DefaultTick_Visibility is visible, since each tests a different
        /// DefaultEditorKind value for the same slot.
        /// </summary>
        public Visibility DefaultValue_Visibility {
            get { return DefaultEditorKind == AttributeKindRules.DefaultEditor.Choice
                ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Set by the constructors: only the first new row shows headers, and an edit row shows
        /// them unless hideHeaders is true.
        /// </summary>
        public Visibility Headers_Visibility { get; set; }

        public Visibility RowNumber_Visibility { get; set; }

        /// <summary>
        /// Written by ValidityTest together with Error_Vis: the first failing rule's message, or
        /// empty when the row passes.
        /// </summary>
        public string Error_String
        {
            get { return _Error_String; }
            set
            {
                _Error_String = value;
                RaisePropertyChanged("Error_String");
            }
        }
        /// IMPORTANT: this is the actual type, not an index
        ///do NOT query this as an index       
        public DataAtt.DataTypes DataType
        {
            get {
                return da.C;
            }
            // Order matters: da.C is written first so the Required and Source checks test the new
            // kind. Required is cleared through its setter so slot 1 holds "0", and an unsupported
            // source falls back to None before the dependents are raised.
            set {
                DataAtt.DataTypes now = value;
                da.C = now;
                if (!RequiredFieldRules.CanBeRequired(now) && IsRequired) IsRequired = false;
                if (!SourceOffered(_source)) Source = ValueSource.None;
                RaisePropertyChanged(nameof(DataType));
                RaisePropertyChanged(nameof(PickList_Visibility));
                RaisePropertyChanged(nameof(PickListValues));
                RaisePropertyChanged(nameof(Required_Visibility));
                RaisePropertyChanged(nameof(DefaultValue_Visibility));
                RaisePropertyChanged(nameof(DefaultTick_Visibility));
                RaisePropertyChanged(nameof(AnswerCard_Visibility));
                RaisePropertyChanged(nameof(DadAttributeOption_Visibility));
                RaisePropertyChanged(nameof(ObjectPropertyOption_Visibility));
                RaisePropertyChanged(nameof(SpatialOption_Visibility));
                RaisePropertyChanged(nameof(KindPreview));
                RaisePropertyChanged(nameof(KindPreview_Visibility));
            }
        }

        public Visibility Error_Vis {
            get { return _Error_Vis; }
            set {
                _Error_Vis = value;
                RaisePropertyChanged("Error_Vis");
            }
        }

        // True when the current role, the project and its flags allow linking to DAD.
        public bool CanUseDad() {
            // Each check can refuse on its own: the role needs project access, the current project
            // must report DAD enabled, GeneralContext must have a project, and the project's C
            // value read as SpecialProjectFlags must include IsExportToDADEnabled.
            if (!TelbevexConstants.HasProjectAccess(App.CurrentRole)) return false;
            if (!App.CurrentScopeContainer.cap.project.IsDadEnabled()) return false;
            if (GeneralContext.proj == null) return false;
            Project.SpecialProjectFlags flags = (Project.SpecialProjectFlags)App.CurrentScopeContainer.cap.project.C;
            return flags.HasFlag(Project.SpecialProjectFlags.IsExportToDADEnabled);
        }

        /// <summary>
        /// Adds to CanUseDad that the attribute is saved (positive id); Init reads stored links
        /// only when this holds.
        /// </summary>
        public bool ExportToSim_Ok() {
            return CanUseDad() && da != null && da.id > 0;
        }

        #region References

        // parent of this attribute.  in practice this is either an Obj or an Rel
        public Telbevex.Base.Objects.Obj parent { get; private set; }
        /// <summary>
        /// Set by every constructor and read unguarded by most members, so it must be set before
        /// any binding reads the row.
        /// </summary>
        public DataAtt da { get; private set; }

        /// <summary>
        /// Cleared and refilled by Init_LinkExportToSIM with at most one linked DAD attribute.
        /// </summary>
        public ObservableCollection<Obj> exatts { get; set; } = new ObservableCollection<Obj>();
        #endregion


        /// <summary>
        /// Holds a Value from SpecialAttributeOptions. Any negative value ticks the ObjectProperty
        /// radio, while 0 or above leaves Source as it is, and ValidityTest then rejects an
        /// ObjectProperty source.
        /// </summary>
        public int SelectedSpecialAttributeValue
        {
            get { return _selectedSpecialAttributeValue; }
            set
            {
                _selectedSpecialAttributeValue = value;
                RaisePropertyChanged("SelectedSpecialAttributeValue");
                // choosing an object property is what it means, so the radio follows the choice
                if (value < 0) Source = ValueSource.ObjectProperty;
            }
        }
        private int _selectedSpecialAttributeValue;

        #region init and buttons
        public AddAttributesRow_VM(Telbevex.Base.Objects.DataAtt.Category category, int row, Obj parent)
        {
            Init_Empty(category, row, parent);
        }

        /// <summary>
        /// The edit row captures OriginalKind here so that later kind changes can be detected; the
        /// system slots stay as passed until Init reloads them.
        /// </summary>
        public AddAttributesRow_VM(bool hideHeaders, DataAtt da_for_edit, Obj parent)
        {
            this.parent = parent;
            RowNumber_Visibility = Visibility.Collapsed;
            Headers_Visibility = hideHeaders ? Visibility.Collapsed : Visibility.Visible;

            da = da_for_edit;
            OriginalKind = da.C;
            // Example: if ChoicesFor returns an empty list, the combo holds only the stored kind
            // and IsTypeComboEnabled turns false.
            KindChoices = AttributeKindRules.ChoicesFor(da.C) is { Count: > 0 } forThis
                ? forThis : new[] { da.C };
        }

        public AddAttributesRow_VM(int row, DataAtt.Category category, AttributePasteParser.Row pasted, Obj parent)
        {
            Init_Empty(category, row, parent);

            da.D = pasted.Name;
            // The kind is written to da.C directly, so none of the DataType setter's resets or
            // notifications run; the Required flag is filtered on the next line instead.
            da.C = pasted.Kind;
            da.SystemAtts[0].DataRec.v = pasted.Description;
            // A pasted Required only holds on a kind that can carry one.
            IsRequired = pasted.Required && RequiredFieldRules.CanBeRequired(pasted.Kind);
            // An empty pasted list keeps the empty slot; a non-empty one goes through the setter,
            // which rebuilds default choices and revalidates.
            if (pasted.PickList.Length > 0) PickListValues = pasted.PickList;
            // Kept until ResolvePastedLinkAsync checks it.
            pasted_LinkedSIMid = pasted.DadAttributeId;
        }

        // The pasted DAD property id, where the row holds one. Zero when it did not.
        public int pasted_LinkedSIMid { get; private set; }

        // Every system slot must hold a datarec.
        private void GiveEmptySlotsADataRec()
        {
            // Each missing record gets an empty value typed by its own slot's kind, so setters
            // that write only into an existing record have one.
            if (da.SystemAtts == null) return;
            foreach (DataAtt sa in da.SystemAtts)
            {
                if (sa.DataRec == null)
                    sa.DataRec = new DataRec { dt = sa.C, v = "" };
            }
        }

        /// <summary>
        /// Also raises UsageLineVisibility, which shows the line only when it is non-empty.
        /// </summary>
        public string UsageLine
        {
            get { return _usageLine; }
            private set
            {
                _usageLine = value;
                RaisePropertyChanged(nameof(UsageLine));
                RaisePropertyChanged(nameof(UsageLineVisibility));
            }
        }
        private string _usageLine = "";

        public Visibility UsageLineVisibility
        {
            get { return _usageLine.Length > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        // Describes which attribute set, if any, the field belongs to.
        private async System.Threading.Tasks.Task LoadUsageLineAsync()
        {
            // An unsaved field has no usage to look up and keeps the text set by Init_Empty.
            if (da == null || da.id <= 0) return;
            try
            {
                var usage = await AttributeSets.UsageAsync(0, da.id);
                // A set with a positive id and a non-empty name gives a line naming it with its
                // types and placements; otherwise the line has no set and is built from the loose
                // types. Any exception leaves the previous text.
                UsageLine = usage.SetId > 0 && usage.SetName.Length > 0
                    ? AttributeSetText.FieldLine(usage.SetName, usage.Types, usage.Placements)
                    : AttributeSetText.FieldLine(null, usage.LooseTypes, 0);
            }
            catch (System.Exception) { }
        }

        public async Task Init()
        {
            // Started without awaiting, so the rest of Init does not wait for it and its text
            // arrives later.
            LoadUsageLineAsync();

            // Replaces the whole slot array; values written to the old slots before this call are
            // no longer in da.SystemAtts, hence the notifications that follow.
            da.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(da);

            // make sure all my empty slots have an empty DATAREC
            GiveEmptySlotsADataRec();

            RaisePropertyChanged(nameof(IsRequired));
            RaisePropertyChanged(nameof(LongDesc));
            RaisePropertyChanged(nameof(PickListValues));
            RebuildDefaultChoices();
            RaisePropertyChanged(nameof(DefaultTicked));

            if (ExportToSim_Ok())
            {
                await Init_LinkExportToSIM();
                if (da.C == DataAtt.DataTypes.PickList)
                    await Init_Picklist();
            }
        }

        /// <summary>
        /// Reads the attribute's stored link to a world attribute and sets Source from it.
        /// </summary>
        private async Task Init_LinkExportToSIM()
        {
            // reset
            exatts.Clear();

            if (da.id > 0)
            {
                // only expecting 0 or 1
                Rel_Attribute_WorldAttribute filter = new Rel_Attribute_WorldAttribute() { idP = da.id };

                List<Rel> rels = await Tools.AE.GetRelMatchesAsync(filter);

                // Zero or several links leave exatts empty and Source unchanged.
                if (rels != null && rels.Count == 1)
                {
                    var rel = rels[0] as Rel_Attribute_WorldAttribute;
                    int expected_id = rel.idE;
                    // The kind decides first: a GeoCoords field is Spatial whatever the id is.
                    // Otherwise a negative id is a special property, restored into
                    // SelectedSpecialAttributeValue, a positive id is a DAD attribute, and zero
                    // sets nothing.
                    if (da.C == DataAtt.DataTypes.GeoCoords)
                    {
                        Source = ValueSource.Spatial;
                    }
                    else if (expected_id < 0)
                    {
                        SelectedSpecialAttributeValue = expected_id;
                        Source = ValueSource.ObjectProperty;
                    }
                    else if (expected_id > 0)
                    {
                        Source = ValueSource.DadAttribute;
                        var exAttResult = await GeneralContext.Tools.Execute(
                            new GetXObjTool(), new GetXObjInput(expected_id));

                        var exatt = exAttResult.Success ? exAttResult.Value : null;
                        if (exatt != null)
                        {
                            var pathResult = await GeneralContext.Tools.Execute(
                                new GetHierarchyTool(), new GetHierarchyInput(expected_id, null, false));
                            var hh = pathResult.Success ? pathResult.Value : null;
                            if (hh != null)
                            {
                                if (exatt.LayerString == null && hh.Layer_id > 0) // an attribute on an actual layer
                                {
                                    // No matching cached layer leaves LayerString null.
                                    var cl = App.CurrentScopeContainer.CachedLayers
                                        .FirstOrDefault(x => x.id == hh.Layer_id);
                                    exatt.LayerString = cl?.D;
                                }
                                exatt.OtherString = hh.HierarchyString;
                            }
                            // Added even when the hierarchy lookup failed, just without the path
                            // and layer text.
                            exatts.Add(exatt);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Holds at most one lookup object, found by Init_Picklist.
        /// </summary>
        public ObservableCollection<Obj> exobjs { get; set; } = new ObservableCollection<Obj>();
        /// <summary>
        /// The Values form a fixed set: 0 is the placeholder, and the negative values are what
        /// SelectedSpecialAttributeValue holds for an object property and what Init_LinkExportToSIM
        /// reads back from a link's idE.
        /// </summary>
        public List<SpecialAttributeOption> SpecialAttributeOptions { get; }
            = new List<SpecialAttributeOption>
            {
                new SpecialAttributeOption { Label = "(choose one)",   Value = 0 },
                new SpecialAttributeOption { Label = "Object id",      Value = -1 },
                new SpecialAttributeOption { Label = "Tag Name",       Value = -2 },
                new SpecialAttributeOption { Label = "Connector From", Value = -7 },
                new SpecialAttributeOption { Label = "Connector To",   Value = -8 }
            };

        public class SpecialAttributeOption
        {
            public string Label { get; set; }
            public int Value { get; set; }
        }

        //------------
        // picklist, labeled 'Select' in some places

        public bool PickListSelected_Manual
        {
            get { return _PickListSelected_Manual; }
            set
            {
                _PickListSelected_Manual = value;
                RaisePropertyChanged("PickListSelected_Manual");
            }
        }

        public bool PickListSelected_Query
        {
            get { return _PickListSelected_Query; }
            set
            {
                _PickListSelected_Query = value;
                RaisePropertyChanged("PickListSelected_Query");
            }
        }
        /// <summary>
        /// Manual mode is the default; Init_Picklist switches both flags when a lookup object is
        /// linked, since each setter leaves the other flag as it is.
        /// </summary>
        private bool _PickListSelected_Manual = true;
        private bool _PickListSelected_Query = false;

        public Obj PickList_SelectedQueryObj { get; private set; }

        /// <summary>
        /// Compares the link the row would save with the one loaded. Example: loaded 0 and in query
        /// mode with object 42 gives 42 ≠ 0, so true; loaded 42 and back in manual mode gives 0 ≠
        /// 42, so also true.
        /// </summary>
        public bool PickListLinkChanged
        {
            get {
                int newId = PickListSelected_Query
                    ? PickList_SelectedQueryObj?.id ?? 0 : 0;
                return newId != _loadedPickListSourceId;
            }
        }
        private int _loadedPickListSourceId;

        // Fills the pick list choices from the values a lookup object collects.
        public async Task SetSelfSourceLookupObject(Obj o)
        {         
            // Stored before the null check, so passing null clears the selection without touching
            // the pick list text.
            PickList_SelectedQueryObj = o;
            if (o == null) return;
            Update_Busy_Status(true, $"Fetching values...");
            var r = await GeneralContext.Tools.Execute(new GetSelfSourceLookupTool(), new GetSelfSourceLookupInput(o.id));
            // A failed call or a null list gives an empty list, so the pick list text is replaced
            // by whatever Join returns for no items.
            List<string> items = r.Success ? r.Value ?? new List<string>() : new List<string>();
            PickListValues = Telbevex.Base.Business.PickListFormat.Join(items);
            Update_Busy_Status(false, "");
        }

        /// <summary>
        /// Only a single link whose positive target the tool can fetch switches the row into query
        /// mode and records the loaded id.
        /// </summary>
        private async Task Init_Picklist()
        {
            // reset
            exobjs.Clear();

            if (da.id > 0) // don't query for 'add'
            {
                Rel_Attribute_WorldObject filter = new Rel_Attribute_WorldObject() { idP = da.id };

                List<Rel> rels = await Tools.AE.GetRelMatchesAsync(filter);

                if (rels != null && rels.Count == 1)
                {
                    var rel = rels[0] as Rel_Attribute_WorldObject;
                    int expected_id = rel.idE;

                    if (expected_id > 0)
                    {
                        var oResult = await GeneralContext.Tools.Execute(
                            new GetXObjTool(), new GetXObjInput(expected_id));
                        if (oResult.Success && oResult.Value is { } exobj)
                        {
                            exobjs.Add(exobj);
                            PickList_SelectedQueryObj = exobj;
                            _loadedPickListSourceId = exobj.id;
                            PickListSelected_Manual = false;
                            PickListSelected_Query = true;
                        }
                    }
                }
            }
        }

        // a new, empty field: every system slot gets its own empty datarec
        private void Init_Empty(Telbevex.Base.Objects.DataAtt.Category category, int row, Telbevex.Base.Objects.Obj parent)
        {
            this.parent = parent;
            // Only row 1 shows headers; RowDesc becomes, for example, "3." for row 3.
            Headers_Visibility = row != 1 ? Visibility.Collapsed : Visibility.Visible;
            RowDesc = row + ".";
            RowNumber_Visibility = Visibility.Visible;
            UsageLine = "New field";

            // B takes the parent's id and E the category; the field starts as a String with an
            // empty name, which ValidityTest rejects until it is named.
            da = new DataAtt() { B = (int)parent?.id, C = DataAtt.DataTypes.String, D = "" , E = category };

            // Each slot gets its own record; slot 1 starts as "0" so IsRequired reads false.
            da.SystemAtts[0].DataRec = new DataRec { dt = DataAtt.DataTypes.String, v = "" };
            da.SystemAtts[1].DataRec = new DataRec { dt = DataAtt.DataTypes.Boolean, v = "0" };
            da.SystemAtts[2].DataRec = new DataRec { dt = DataAtt.DataTypes.PickList, v = "" };
            da.SystemAtts[3].DataRec = new DataRec { dt = DataAtt.DataTypes.String, v = "" };
            da.SystemAtts[4].DataRec = new DataRec { dt = DataAtt.DataTypes.String, v = "" };
            RebuildDefaultChoices();
        }

        public string RowDesc { get; set; }

        private string _Error_String;
        private Visibility _Error_Vis = Visibility.Collapsed;

        // Zero when there is nothing to resolve, or the tool failed.
        public async Task<int> ResolvePastedLinkAsync()
        {
            // Returns the pasted id only when it is positive, the fetch succeeds and the fetched
            // object's B is 27; every other case gives 0.
            if (pasted_LinkedSIMid <= 0) return 0;

            var r = await GeneralContext.Tools.Execute(new GetXObjTool(), new GetXObjInput(pasted_LinkedSIMid));
            if (r.Success && r.Value?.B == 27)
                return pasted_LinkedSIMid;
            return 0;
        }
        #endregion

        #region Validity methods (ValidityTest)

        /// <summary>
        /// Rules run in order, and the first failure sets its message, shows Error_Vis and returns
        /// false; passing all of them clears the message.
        /// </summary>
        public bool ValidityTest()
        {
            if (da == null)
            {
                Error_String = "Unexpected error (null da)";
                Error_Vis = Visibility.Visible;
                return false;
            }
            if (da.D == null || da.D.Trim().Length == 0)
            {
                Error_String = "Give the field a name. It is the label users see.";
                Error_Vis = Visibility.Visible;
                return false;
            }
            // Only an edit with a changed kind is checked; AttributeKindRules decides whether the
            // move from the original kind is allowed and gives the refusal text.
            if (KindChanged && !AttributeKindRules.CanChange(OriginalKind, da.C))
            {
                Error_String = AttributeKindRules.Refusal(OriginalKind);
                Error_Vis = Visibility.Visible;
                return false;
            }
            if (da.C == DataAtt.DataTypes.PickList)
            {
                DataRec recFrom = da.SystemAtts[2].DataRec;
                if (recFrom == null || recFrom.v == null || recFrom.vString().Length == 0)
                {
                    Error_String = "A pick list needs its choices. Add them on the Pick list choices tab, separated by ;";
                    Error_Vis = Visibility.Visible;
                    return false;
                }
                var choices = Telbevex.Base.Business.PickListFormat.SplitChoices(recFrom.vString());
                // Blank entries do not count. Example: if SplitChoices yields "Red" and " ", only
                // one entry counts and the row fails.
                if (choices.Count(c => c.Trim().Length > 0) < 2)
                {
                    Error_String = "A pick list needs at least 2 choices. Use a ; to separate them.";
                    Error_Vis = Visibility.Visible;
                    return false;
                }
            }
            // An ObjectProperty source needs a negative SelectedSpecialAttributeValue; the
            // placeholder 0 fails here.
            if (Source == ValueSource.ObjectProperty && SelectedSpecialAttributeValue >= 0)
            {
                Error_String = "Choose which property of the DAD object the value comes from, or choose Typed on the form.";
                Error_Vis = Visibility.Visible;
                return false;
            }
            Error_String = "";
            Error_Vis = Visibility.Collapsed;
            return true;
        }
        #endregion
    }
}
