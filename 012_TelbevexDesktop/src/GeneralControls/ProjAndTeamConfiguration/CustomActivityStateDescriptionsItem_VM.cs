/*
 * Backs one activity-state row: it shows the state's colour, icon, position, name and description,
 * and saves custom text for that state. The constructor starts from the state's own name and
 * description and replaces each with the stored custom value when that value is a non-empty
 * string. GetMyData maps the state index to a slot in the parent node's system attributes, and
 * both loading and SaveAsync go through it. SaveAsync gathers at most two writes, storing an empty
 * string where the text equals the default, and sends them in one batch.
 */
using Material.Icons;

using Telbevex.Base.Business;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

#nullable enable

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public class CustomActivityStateDescriptionsItem_VM : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The state this row edits; its index picks the attribute slots, and its default texts
        /// drive Reset and the empty-on-default rule.
        /// </summary>
        private Base.ActivityStateForAppScope _asas;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public System.Windows.Media.SolidColorBrush? brush { get; set; }
        public string? s1 { get; set; }
        public string? s2 { get; set; }

        public string? index_str { get; set; }

        public string? id_s1 { get { return "ActivityStateLabel." + _asas?.index + ".Name"; } }

        public string? id_s2 { get { return "ActivityStateLabel." + _asas?.index + ".Description"; } }

        public string? name_s1 { get { return "Activity state " + _asas?.index + " label"; } }

        public string? name_s2 { get { return "Activity state " + _asas?.index + " description"; } }

        // The project/team system DataAtt node owning this row's custom values (read for display, and the parent of saved writes).
        private Base.Objects.Obj? _ae_parent { get; set; }

        // Leading icon for the row: the state's glyph in its state colour, with a grey fallback brush by default.
        public MaterialIconKind IconKind { get; set; } = (MaterialIconKind)1828;

        public System.Windows.Media.Brush? IconBrush { get; set; } = WpfInterop.Icons.ActivityStateIconExtensions.GreyFallbackBrush();

        public CustomActivityStateDescriptionsItem_VM(Base.Objects.Obj? ae_parent, int index, Base.ActivityStateForAppScope asas, CachedImages ci)
        {
            _asas = asas;
            _ae_parent = ae_parent;

            s1 = _asas.short_name;
            s2 = _asas.long_description;
            brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(_asas.colorR, _asas.colorG, _asas.colorB));
            // Icon glyph and state colour for the row.
            IconKind = WpfInterop.Icons.ActivityStateIconExtensions.IconStyle(_asas).Kind;
            IconBrush = WpfInterop.Icons.ActivityStateIconExtensions.StateBrush(_asas);
            // The index parameter is the row's position in the list and is only displayed, while
            // the attribute slots follow _asas.index.
            index_str = index + ". ";

            // Stored values win only when non-empty, so an empty stored value leaves the state's
            // own text in place.
            var da = this.GetMyData();
            if (da != null && da.DataRec != null && da.DataRec.vString() != "")
            {
                s1 = da.DataRec.vString();
            }

            da = this.GetMyData(true);
            if (da != null && da.DataRec != null && da.DataRec.vString() != "")
            {
                s2 = da.DataRec.vString();
            }
        }

        private Base.Objects.DataAtt? GetMyData(bool get_b = false)
        {
            // Worked example for state index 3: index becomes 2, so with project access the name
            // is slot 9 + 4 = 13 and the description slot 14; with team access they are 11 and 12.
            var index = _asas.index - 1;
            int i;

            if (Base.TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                i = (9 + (2 * index)); // 9 for 1st Style between 1st ActivityState and 2nd ActivityState 
            }
            else if (Base.TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                i = (7 + (2 * index)); // 7 for 1st Style between 1st ActivityState and 2nd ActivityState
            }
            else
            {
                // Roles with neither project nor team access have no slot, so the row neither
                // loads nor saves custom text.
                return null;
            }

            if (get_b != false) { i++; }

            var atts = this._ae_parent?.SystemAtts;
            // A missing parent or an out-of-range slot gives null, which the constructor and
            // ChangeForValue both treat as nothing stored.
            return (atts == null || i < 0 || i >= atts.Count) ? null : atts[i];
        }

        public int StateIndex
        {
            get { return this._asas.index; }
        }

        /// <summary>
        /// The s1 and s2 setters raise no notification of their own, so SetText and Reset raise it
        /// here to refresh the bound fields.
        /// </summary>
        public void SetText(string? name, string? description)
        {
            this.s1 = name;
            this.OnPropertyChanged(nameof(s1));
            this.s2 = description;
            this.OnPropertyChanged(nameof(s2));
        }

        public void Reset()
        {
            this.s1 = this._asas.short_name_default;
            this.OnPropertyChanged(nameof(s1));
            this.s2 = this._asas.long_description_default;
            this.OnPropertyChanged(nameof(s2));
        }

        public async System.Threading.Tasks.Task<bool> SaveAsync()
        {
            var writes = new List<L4.Toolbox.AE.Tools.Primitives.DataValueWrite>();
            ChangeForValue(GetMyData(), s1, _asas.short_name_default, writes);
            ChangeForValue(GetMyData(true), s2, _asas.long_description_default, writes);
            // No changed value counts as success without any call.
            if (writes.Count == 0) { return true; }
            // Succeeds only when the reported count covers every write; two writes need a result
            // of at least 2.
            return await Tools.AE.SetSystemAttsManyAsync(writes) >= writes.Count;
        }

        private void ChangeForValue(Base.Objects.DataAtt? da, string? current, string defaultValue, List<L4.Toolbox.AE.Tools.Primitives.DataValueWrite> writes)
        {
            // Attributes without a positive id cannot be addressed by a write and are skipped.
            if (da == null || da.id <= 0) { return; }

            // Example: default "Open" and typed " Open " trim to "Open", which equals the default
            // and becomes ""; if the stored value is already "", no write is added.
            string newValue = (current ?? string.Empty).Trim();
            if (newValue == defaultValue) { newValue = ""; }

            string oldValue = da.DataRec?.vString() ?? "";
            if (oldValue == newValue) { return; }

            writes.Add(new L4.Toolbox.AE.Tools.Primitives.DataValueWrite(_ae_parent!.id, da.id, Base.Objects.DataAtt.DataTypes.String, newValue));
        }
    }
}
