using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Material.Icons;
using System.Windows.Media;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings
{
    public class ActivityFilterSettingsStateItem_VM : Base_VM
    {
        private bool _IsChecked = false;
        public bool IsChecked {
            get { return _IsChecked; }
            set {
                this._IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public SolidColorBrush? brush { get; set; }
        public string? s1 { get; set; }
        public string? s2 { get; set; }

        public ActivityStateForAppScope? _asas { get; private set; }

        /// <summary>
        /// Parent object (team or project) for which this activity state is listed.
        /// </summary>
        private Obj? _telbevex_parent { get; set; } = null;

        public ActivityFilterSettingsStateItem_VM(Obj telbevex_parent,
            ActivityStateForAppScope asas, CachedImages ci)
        {
            this._asas = asas;
            this._telbevex_parent = telbevex_parent;

            // Defaults from the state itself; replaced below only by a non-empty custom entry.
            this.s1 = this._asas.short_name;
            this.s2 = this._asas.long_description;

            this.brush = new SolidColorBrush(Color.FromRgb(
                _asas.colorR, _asas.colorG, _asas.colorB));

            // The shared state glyph, tinted with the state's own colour.
            this.IconKind = Telbevex.WpfInterop.Icons.ActivityStateIconExtensions.IconStyle(_asas).Kind;
            this.IconBrush = Telbevex.WpfInterop.Icons.ActivityStateIconExtensions.StateBrush(_asas);

            // Custom name/description
            DataAtt? dataM = GetMyData();
            if (dataM != null && dataM.DataRec != null &&
                dataM.DataRec.vString() != "")
            {
                this.s1 = dataM.DataRec.vString();
            }

            // The odd slot of the pair holds the description.
            dataM = GetMyData(true);
            if (dataM != null && dataM.DataRec != null &&
                dataM.DataRec.vString() != "")
            {
                this.s2 = dataM.DataRec.vString();
            }
        }

        public MaterialIconKind IconKind { get; set; }

        public Brush IconBrush { get; set; } = Telbevex.WpfInterop.Icons.ActivityStateIconExtensions.GreyFallbackBrush();

        // -------------------------------------------------------------------------------

        /**
         *  Custom name and description for each activity type are stored as
         *  data entries. This returns the correct one (for the level selected,
         *  which may be a team or a project).
         **/

        private DataAtt? GetMyData(bool get_b = false)
        {
            // State indexes start at 1; each state owns two consecutive slots, name then
            // description.
            var index = _asas.index-1;

            int som = -1;

            // If user has project access
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                // With project access, slots begin at 9: state 1 uses 9 and 10, state 2 uses 11
                // and 12.
                som = 9;
                int extra = (2 * index);
                if (get_b) { extra += 1; }
                return this._telbevex_parent.SystemAtts[som+extra];
            }

            // Else check if user has team access
            if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                // With team access only, slots begin at 7: state 1 uses 7 and 8.
                som = 7;
                int extra = (2 * index);
                if (get_b) { extra += 1; }
                return this._telbevex_parent.SystemAtts[som+extra];
            }

            // With neither access level no custom text is looked up and the defaults stay.
            return null;
        }
    }
}
