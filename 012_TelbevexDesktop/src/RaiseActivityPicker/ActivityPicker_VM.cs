/*
 * Holds the activity picker's state: it loads the ad hoc activity templates for the current scope,
 * wraps each as a RaiseActivityOptionRow, and exposes a recent list and a search-filtered list
 * built from the same row objects. A load is remembered only when it succeeds, so after a failure
 * the next EnsureLoadedAsync tries again. Each change to the search text or the recents reruns
 * ApplyFilter, which also drives the header and empty-state visibilities. The view is told to
 * clear or highlight rows through events, and a real choice goes out through TemplateSelected.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Properties;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.RaiseActivityPicker {
    public class ActivityPicker_VM: Base_VM {
        public event EventHandler<RaiseActivityOptionRow>? TemplateSelected;
        public event EventHandler? SelectionCleared;

        public ObservableCollection<RaiseActivityOptionRow> RecentOptions { get; } = new();
        public ObservableCollection<RaiseActivityOptionRow> FilteredOptions { get; } = new();
        /// <summary>
        /// Unfiltered rows from the last load; RecentOptions and FilteredOptions hold references to
        /// these same instances.
        /// </summary>
        readonly List<RaiseActivityOptionRow> _allOptions = new();

        bool _loaded;
        string _searchText = "";
        Visibility _recentsVisibility = Visibility.Collapsed;
        Visibility _allHeaderVisibility = Visibility.Collapsed;
        Visibility _emptyVisibility = Visibility.Collapsed;
        string _emptyMessage = "";
        Visibility _errorVisibility = Visibility.Collapsed;
        string _errorMessage = "";

        /// <summary>
        /// A null value is stored as an empty string, and each set refilters at once.
        /// </summary>
        public string SearchText { get => _searchText; set { _searchText = value ?? ""; RaisePropertyChanged(nameof(SearchText)); ApplyFilter(); } }
        public Visibility RecentsVisibility { get => _recentsVisibility; set { _recentsVisibility = value; RaisePropertyChanged(nameof(RecentsVisibility)); } }
        public Visibility AllHeaderVisibility { get => _allHeaderVisibility; set { _allHeaderVisibility = value; RaisePropertyChanged(nameof(AllHeaderVisibility)); } }
        public Visibility EmptyVisibility { get => _emptyVisibility; set { _emptyVisibility = value; RaisePropertyChanged(nameof(EmptyVisibility)); } }
        public string EmptyMessage { get => _emptyMessage; set { _emptyMessage = value; RaisePropertyChanged(nameof(EmptyMessage)); } }
        public Visibility ErrorVisibility { get => _errorVisibility; set { _errorVisibility = value; RaisePropertyChanged(nameof(ErrorVisibility)); } }
        public string ErrorMessage { get => _errorMessage; set { _errorMessage = value; RaisePropertyChanged(nameof(ErrorMessage)); } }

        public async Task EnsureLoadedAsync () {
            if (_loaded) return;
            await LoadAsync();
            // LoadAsync catches its own failures and shows ErrorVisibility instead of throwing, so
            // this reads that flag: only an error-free load is remembered.
            _loaded = ErrorVisibility != Visibility.Visible;
        }

        async Task LoadAsync () {
            try {
                Update_Busy_Status(true, "Loading activity types…");
                ErrorVisibility = Visibility.Collapsed;

                List<ActivityTemplate>? templates = null;
                // Any scope other than Project or Team leaves templates null, so the list comes
                // out empty and the no-activity-types message shows.
                switch (AdhocTemplateScopes.Resolve(App.CurrentRole, GeneralContext.teamTelbevex?.id ?? 0)) {
                    case AdhocTemplateScope.Project:
                        templates = await Tools.AE.GetAvailableAdhocTemplatesForProjectAsync();
                        break;
                    case AdhocTemplateScope.Team:
                        templates = await Tools.AE.GetAvailableAdhocTemplatesForTeamAsync(GeneralContext.teamTelbevex.id);
                        break;
                }

                // Cleared before refilling so a repeated load replaces the rows rather than
                // appending to them.
                _allOptions.Clear();
                if (templates != null) {
                    foreach (var t in templates) _allOptions.Add(new RaiseActivityOptionRow {
                        TemplateId = t.id,
                        RulesetId = t.E,
                        Name = t.D,
                        Verb = t.RaiseVerb,
                        Description = t.RaiseDescription,
                        Template = t
                    });
                }

                BuildRecents();
                ApplyFilter();
            }
            catch (Exception) {
                ErrorMessage = "Couldn't load activity types — please try again.";
                ErrorVisibility = Visibility.Visible;
            }
            finally { Update_Busy_Status(false, ""); }
        }

        public void RefreshRecents () { BuildRecents(); ApplyFilter(); }

        /// <summary>
        /// Walks the stored recent ids for the current project in their stored order and keeps only
        /// those still present in _allOptions; ids of templates no longer loaded are skipped.
        /// </summary>
        void BuildRecents () {
            RecentOptions.Clear();
            foreach (var id in RecentRaiseStore.Get(Settings.Default.RecentRaiseTemplates, GeneralContext.proj.id)) {
                var r = _allOptions.FirstOrDefault(o => o.TemplateId == id);
                if (r != null) RecentOptions.Add(r);
            }
        }

        void ApplyFilter () {
            FilteredOptions.Clear();
            foreach (var o in _allOptions) if (o.Matches(SearchText)) FilteredOptions.Add(o);
            var searching = !string.IsNullOrWhiteSpace(SearchText);
            // Recents show only while the search text is blank or whitespace and at least one
            // recent row exists; the All header is visible exactly when the recents are.
            RecentsVisibility = !searching && RecentOptions.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            AllHeaderVisibility = RecentsVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

            // Empty-state precedence: an error hides it, then no templates at all, then no search
            // matches. For example, with three loaded rows and a search that matches none of them,
            // the second message shows.
            if (ErrorVisibility == Visibility.Visible) EmptyVisibility = Visibility.Collapsed;
            else if (_allOptions.Count == 0) { EmptyMessage = "No activity types are available to raise."; EmptyVisibility = Visibility.Visible; }
            else if (FilteredOptions.Count == 0) { EmptyMessage = "No activities match your search."; EmptyVisibility = Visibility.Visible; }
            else EmptyVisibility = Visibility.Collapsed;
        }

        public void ChooseTemplate (RaiseActivityOptionRow row) {
            if (row == null) return;
            TemplateSelected?.Invoke(this, row);
        }

        /// <summary>Clears the list highlight. Does not touch search or filters.</summary>
        public void ClearSelection () => SelectionCleared?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Returns the first row with that ruleset id, or null when no loaded row has it.
        /// </summary>
        public RaiseActivityOptionRow? FindByRuleset (int rulesetId) => _allOptions.FirstOrDefault(o => o.RulesetId == rulesetId);

        public event EventHandler<RaiseActivityOptionRow>? HighlightRequested;

        /// <summary>Marks <paramref name="row"/> as the row to preview, without raising <see cref="TemplateSelected"/>.</summary>
        public void Highlight (RaiseActivityOptionRow row) => HighlightRequested?.Invoke(this, row);
    }
}
