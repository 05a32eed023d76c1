using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Features;
using Telbevex.WpfInterop;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.Settings
{
    /// <summary>
    ///     The Settings window's "Debug" page. Lists every catalog feature with a one-click toggle, so features can be
    ///     switched on or off for testing.
    /// </summary>
    public partial class DebugFeaturesControl : System.Windows.Controls.UserControl
    {
        private DebugFeatures_VM? _vm;

        public DebugFeaturesControl()
        {
            InitializeComponent();

            btnEnableAll.Click    += OnBtnEnableAll_Click;
            btnDisableAll.Click   += OnBtnDisableAll_Click;
            btnResetDefaults.Click += OnBtnResetDefaults_Click;
        }

        /// <summary>Bind the catalog to the process flags (<see cref="Telbevex.Desktop.Interop.CoreServices.Features"/>).</summary>
        public void Init()
        {
            // Each call builds a new view model over the shared flags, so toggles always reflect
            // the current process state.
            _vm = new DebugFeatures_VM(Telbevex.Desktop.Interop.CoreServices.Features);
            DataContext = _vm;
        }

        /// <summary>
        /// The buttons do nothing until Init has set the view model.
        /// </summary>
        private void OnBtnEnableAll_Click(object sender, RoutedEventArgs e) => _vm?.EnableAll();
        private void OnBtnDisableAll_Click(object sender, RoutedEventArgs e) => _vm?.DisableAll();
        private void OnBtnResetDefaults_Click(object sender, RoutedEventArgs e) => _vm?.ResetToDefaults();
    }

    public class DebugFeatures_VM : INotifyPropertyChanged
    {
        private readonly IFeatureFlags _flags;

        public event PropertyChangedEventHandler? PropertyChanged;

        public DebugFeatures_VM(IFeatureFlags flags)
        {
            _flags = flags;
            // One toggle per catalog entry, in catalog order; the list is fixed once built.
            foreach (var info in AppFeatureCatalog.All)
                Features.Add(new FeatureToggle_VM(flags, info));
        }

        public ObservableCollection<FeatureToggle_VM> Features { get; } = new ObservableCollection<FeatureToggle_VM>();

        /// <summary>Tick every feature.</summary>
        public void EnableAll() => SetAll(true);

        /// <summary>Untick every feature.</summary>
        public void DisableAll() => SetAll(false);

        /// <summary>Reset the flags to their defaults and refresh every toggle.</summary>
        public void ResetToDefaults()
        {
            // Every toggle must be raised afterwards, because the reset changes flags without
            // going through any toggle's setter.
            _flags.ResetToDefaults();
            RefreshAll();
        }

        private void SetAll(bool enabled)
        {
            // Each flag is written directly rather than through IsEnabled, so notifications are
            // raised once per toggle in RefreshAll.
            foreach (var f in Features)
                _flags.SetUserEnabled(f.Feature, enabled);
            RefreshAll();
        }

        private void RefreshAll()
        {
            foreach (var f in Features)
                f.Refresh();
        }
    }

    public class FeatureToggle_VM : INotifyPropertyChanged
    {
        private readonly IFeatureFlags _flags;
        private readonly AppFeatureInfo _info;

        public FeatureToggle_VM(IFeatureFlags flags, AppFeatureInfo info)
        {
            _flags = flags;
            _info = info;
        }

        public AppFeature Feature => _info.Feature;
        public string Title => _info.Title;
        public string Description => _info.Description;
        public string Surfaces => _info.Surfaces;
        /// <summary>
        /// Shows the shipped default, not the current state.
        /// </summary>
        public string DefaultCaption => _info.DefaultEnabled ? "shipped ON" : "shipped OFF";
        public string ProjectNote => _info.ProjectDrivenNote ?? string.Empty;
        public bool HasProjectNote => _info.ProjectDrivenNote != null;

        /// <summary>True when the toggle is off (unticked) yet the feature is effectively ON.</summary>
        public bool IsForcedOnByProject => !IsEnabled && _flags.IsEnabled(_info.Feature);

        /// <summary>Widget binding. A genuine change is written as a user setting; re-asserting the current value returns early.</summary>
        public bool IsEnabled
        {
            get => _flags.IsUserEnabled(_info.Feature);
            set
            {
                // A two-way binding writes back the value it just read; skipping an unchanged
                // value avoids storing a user setting nobody chose.
                if (value == _flags.IsUserEnabled(_info.Feature)) return;
                _flags.SetUserEnabled(_info.Feature, value);
                // IsForcedOnByProject depends on IsEnabled, so both are raised together.
                Refresh();
            }
        }

        /// <summary>Re-raise both bindings after a bulk Enable/Disable/Reset.</summary>
        public void Refresh()
        {
            Raise(nameof(IsEnabled));
            Raise(nameof(IsForcedOnByProject));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
