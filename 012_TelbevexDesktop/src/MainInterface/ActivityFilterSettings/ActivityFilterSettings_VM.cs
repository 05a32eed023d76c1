/*
 * View model behind the activity filter window. It holds one chosen category (not in WBS, has
 * alerts, due in days, overdue by days, action within a date range, or all), the activity state
 * groups the user has ticked, and a folder scope. ApplySettings_ToFilter checks the entries and
 * then writes them into the PivotTreeFilter given to the constructor. RefreshSettings_FromFilter
 * reads that same filter back into the properties. The state checkboxes are rebuilt from
 * App.CurrentScopeContainer, and every change to the bound lists goes through the dispatcher. The
 * date pair and the preset period keep each other in step, with a flag that stops the two setters
 * from feeding back into each other.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telbevex.Base.Business;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.WpfInterop;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Telbevex;
using Button = System.Windows.Controls.Button;
using DatePicker = System.Windows.Controls.DatePicker;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using TabControl = System.Windows.Controls.TabControl;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings
{
    public class ActivityFilterSettings_VM : Base_VM
    {
        /// <summary>
        /// Every state group offered as a checkbox. SetFilterStates rebuilds this list in place
        /// rather than replacing it, and the ticked entries are copied into
        /// CheckedActivityStateItems.
        /// </summary>
        private List<ActivityFilterSettingsStateItem_VM> _ActivityStateItems = new ();

        public List<ActivityFilterSettingsStateItem_VM> ActivityStateItems
        {
            get => _ActivityStateItems;
            set
            {
                _ActivityStateItems = value;
                RaisePropertyChanged("ActivityStateItems");
            }
        }


        /// <summary>
        /// The ticked subset of ActivityStateItems, rebuilt by UpdatedCheckedActivityStateItems.
        /// ApplySettings_ToFilter takes the included_states of each entry as the filter's visible
        /// states.
        /// </summary>
        private ObservableCollection<ActivityFilterSettingsStateItem_VM> _CheckedActivityStateItems = new ();

        public ObservableCollection<ActivityFilterSettingsStateItem_VM> CheckedActivityStateItems
        {
            get => _CheckedActivityStateItems;
            set
            {
                _CheckedActivityStateItems = value;
                RaisePropertyChanged("CheckedActivityStateItems");
            }
        }


        // Show Activities

        private bool _ShowAllActivities;
        /// <summary>
        /// ApplyDefaults sets this true, and RefreshSettings_FromFilter clears it when the filter
        /// holds another category. ApplySettings_ToFilter never reads it: the category falls to All
        /// only when none of the other flags is set.
        /// </summary>
        public bool ShowAllActivities
        {
            get => _ShowAllActivities;
            set { _ShowAllActivities = value; RaisePropertyChanged("ShowAllActivities"); }
        }

        private bool _ShowAlerts = false;
        public bool ShowAlerts
        {
            get => _ShowAlerts;
            set { _ShowAlerts = value; RaisePropertyChanged("ShowAlerts"); }
        }

        private bool _ShowNotInWBS;
        public bool ShowNotInWBS
        {
            get => _ShowNotInWBS;
            set { _ShowNotInWBS = value; RaisePropertyChanged("ShowNotInWBS"); }
        }

        /// <summary>
        /// Set to "All" by ApplyDefaults, and afterwards replaced by filter.GetCaption() after each
        /// apply or refresh.
        /// </summary>
        private string _TotalShowDescription;
        public string TotalShowDescription
        {
            get => _TotalShowDescription;
            set { _TotalShowDescription = value; RaisePropertyChanged("TotalShowDescription"); }
        } 

        /// <summary>
        /// Index of the date kind for the action-within-date category, from 0 to 8.
        /// ApplySettings_ToFilter maps it to a ShowActionInDateCategories value and throws on any
        /// other index when that category is chosen.
        /// </summary>
        private int _ActionWithinDate_SelectedIndex = 0;
        public int ActionWithinDate_SelectedIndex
        {
            get => _ActionWithinDate_SelectedIndex;
            set { _ActionWithinDate_SelectedIndex = value; RaisePropertyChanged("ActionWithinDate_SelectedIndex"); }
        }

        private DateTime? _ActionWithinDate_Date1;
        public DateTime? ActionWithinDate_Date1
        {
            get => _ActionWithinDate_Date1;
            set
            {
                _ActionWithinDate_Date1 = value;
                RaisePropertyChanged("ActionWithinDate_Date1");
                // Editing a date re-picks, or clears, the preset period that the pair now matches.
                SyncSelectedPeriod();
            }
        }

        private DateTime? _ActionWithinDate_Date2;
        public DateTime? ActionWithinDate_Date2
        {
            get => _ActionWithinDate_Date2;
            set
            {
                _ActionWithinDate_Date2 = value;
                RaisePropertyChanged("ActionWithinDate_Date2");
                // Same as for Date1. SyncSelectedPeriod reads both backing fields, so it always
                // sees the pair as it stands after this assignment.
                SyncSelectedPeriod();
            }
        }

        /// <summary>
        /// Picking a preset computes its range from today and writes both dates. Setting it to null
        /// clears the selection and leaves the dates as they are.
        /// </summary>
        private PeriodChoice _SelectedPeriod = null;
        public PeriodChoice SelectedPeriod
        {
            get => _SelectedPeriod;
            set
            {
                _SelectedPeriod = value;
                RaisePropertyChanged("SelectedPeriod");
                if (value is null) return;
                var r = ScopePeriodRules.Range(value.Period, DateTime.Today);
                // Without this flag, the Date1 assignment would run SyncSelectedPeriod against the
                // new Date1 and the old Date2. That mixed pair could match no preset and set
                // _SelectedPeriod back to null before Date2 is written.
                _applyingPeriod = true;
                try
                {
                    ActionWithinDate_Date1 = r.from;
                    ActionWithinDate_Date2 = r.to;
                }
                finally { _applyingPeriod = false; }
            }
        }

        /// <summary>
        /// True only while SelectedPeriod's setter is writing the two dates.
        /// </summary>
        private bool _applyingPeriod = false;

        /// <summary>When the user edits a date, show whichever period it matches.</summary>
        private void SyncSelectedPeriod()
        {
            if (_applyingPeriod)
                return;
            // Matching returns null when the two dates fit no preset, and the selection is then
            // cleared to null.
            var p = ScopePeriodRules.Matching(_ActionWithinDate_Date1, _ActionWithinDate_Date2, DateTime.Today);
            var match = p is null ? null : Periods.FirstOrDefault(x => x.Period == p.Value);
            // PeriodChoice is a record, so == compares Period and Label by value. An unchanged
            // match raises no notification.
            if (match == _SelectedPeriod)
                return;
            // Writes the field, not the property, so the dates are not recomputed from Range and
            // overwritten.
            _SelectedPeriod = match;
            RaisePropertyChanged("SelectedPeriod");
        }

        /// <summary>
        /// Built once per instance from ScopePeriodRules.All, with each rule's Id carried as
        /// Period. SyncSelectedPeriod looks matches up here.
        /// </summary>
        public IReadOnlyList<PeriodChoice> Periods { get; } = ScopePeriodRules.All
            .Select(p => new PeriodChoice(p.Id, p.Label)).ToList();

        /// <summary>
        /// ToString returns Label, so a list bound to Periods shows the label text.
        /// </summary>
        public sealed record PeriodChoice(ScopePeriodRules.Period Period, string Label)
        {
            public override string ToString() => Label;
        }

        private bool _ShowActionWithinDate;
        public bool ShowActionWithinDate
        {
            get => _ShowActionWithinDate;
            set { _ShowActionWithinDate = value; RaisePropertyChanged("ShowActionWithinDate"); }
        }

        private bool _ShowDueInDays;
        public bool ShowDueInDays
        {
            get => _ShowDueInDays;
            set { _ShowDueInDays = value; RaisePropertyChanged("ShowDueInDays"); }
        }

        /// <summary>
        /// Kept as text and parsed only when the settings are applied, by CheckDays. The setter
        /// raises a notification only on a real change.
        /// </summary>
        private string _dueInDays;
        public string DueInDays
        {
            get => _dueInDays;
            set
            {
                if (_dueInDays != value)
                {
                    _dueInDays = value;
                    RaisePropertyChanged("DueInDays");
                }
            }
        }

        private string _OverdueByDays;
        public string OverdueByDays
        {
            get => _OverdueByDays;
            set { _OverdueByDays = value; RaisePropertyChanged("OverdueByDays"); }
        }

        private bool _showOverdueByDays;
        public bool ShowOverdueByDays
        {
            get { return _showOverdueByDays; }
            set
            {
                // Raises no notification when the value is unchanged.
                if (!Equals(_showOverdueByDays, value))
                {
                    _showOverdueByDays = value;
                    RaisePropertyChanged("ShowOverdueByDays");
                }
            }
        }

        // -- Folder scoping ------------------------------------
        // A subtree to confine the activities to. "Whole project" is the
        // default: no folders chosen, so nothing is confined.

        public ObservableCollection<ScopeFolderItem_VM> Folders { get; } = new ObservableCollection<ScopeFolderItem_VM>();

        /// <summary>
        /// Computed on read. The collection does not raise this itself, so SetFolders and
        /// FoldersTouched raise it after every change.
        /// </summary>
        public bool HasFolders => Folders.Count > 0;

        /// <summary>The saved scopes offered in the window.</summary>
        public ObservableCollection<SavedScopeChoice> SavedScopes { get; } = new ObservableCollection<SavedScopeChoice>();

        /// <summary>
        /// Raised by SavedScopesLoaded once the caller has filled SavedScopes.
        /// </summary>
        public bool HasSavedScopes => SavedScopes.Count > 0;

        /// <summary>Tells the screen the list is ready, so it can show the pick-a-scope
        /// hint instead of the loading message.</summary>
        public void SavedScopesLoaded()
        {
            RaisePropertyChanged(nameof(HasSavedScopes));
        }

        private string _SavedScopesHint = "Loading saved scopes...";
        public string SavedScopesHint
        {
            get => _SavedScopesHint;
            set { _SavedScopesHint = value; RaisePropertyChanged("SavedScopesHint"); }
        }

        /// <summary>True when the folder set changed since the window opened, so the
        /// caller knows whether the Apply click should re-filter or just close.</summary>
        public bool FoldersChanged { get; private set; }

        /// <summary>The caption on the Whole project button: "Whole project" on a project,
        /// "Whole team" on a team.</summary>
        public string WholeTreeText { get; private set; } = "Whole project";

        /// <summary>Replaces the folder set with the given pivot nodes.</summary>
        public void SetFolders(IEnumerable<PivotNode_VM> nodes, bool isTeam)
        {
            Folders.Clear();
            foreach (var n in nodes)
                Folders.Add(new ScopeFolderItem_VM(n, RemoveFolder));
            WholeTreeText = isTeam ? "Whole team" : "Whole project";
            // The given set is the baseline. Only later edits through RemoveFolder,
            // WholeTreeCommand or AddSelectedCommand set FoldersChanged true.
            FoldersChanged = false;
            RaisePropertyChanged(nameof(HasFolders));
            RaisePropertyChanged(nameof(WholeTreeText));
        }

        private void RemoveFolder(ScopeFolderItem_VM item)
        {
            // Remove returns false for an item no longer present, for example after a second
            // click. In that case nothing is raised and FoldersChanged is left alone.
            if (Folders.Remove(item))
                FoldersTouched();
        }

        /// <summary>The folders left in the window once the user has clicked Apply, so
        /// the caller can keep them when it closes it.</summary>
        public List<PivotNode_VM> KeptFolders() => Folders.Select(f => f.Node).ToList();

        private ICommand _WholeTreeCommand;

        /// <summary>Removes every folder at once, so the scope is the whole
        /// project again.</summary>
        public ICommand WholeTreeCommand => _WholeTreeCommand ??= new CommandHandler(
            () =>
            {
                // Clearing an empty set is a no-op, so FoldersChanged stays false.
                if (Folders.Count == 0)
                    return;
                Folders.Clear();
                FoldersTouched();
            },
            () => true);

        // -- Adding the folders selected in the pivot ----------
        // The window owns no pivot tree, so the selection is read from the main
        // pivot window and given over here.

        /// <summary>The folders selected in the pivot window, in the order given.
        /// Replaced wholesale each time the caller reads the selection, so a stale
        /// selection never lingers.</summary>
        private List<PivotNode_VM> _selectable = new();

        /// <summary>Tells the window which folders are selected in the pivot, and
        /// refreshes the button that adds them.</summary>
        public void SetSelectableFolders(IEnumerable<PivotNode_VM> nodes)
        {
            // ToList takes a snapshot, so the caller's enumerable is read once here and not again
            // later.
            _selectable = nodes.ToList();
            RaisePropertyChanged(nameof(CanAddSelected));
            RaisePropertyChanged(nameof(AddSelectedText));
            RaisePropertyChanged(nameof(AddSelectedTooltip));
        }

        /// <summary>The selection with any folder already in the scope left out, and a
        /// folder appearing twice in the selection kept once. Measured by the key the
        /// filter stores folders under, so the same folder cannot be added twice.</summary>
        private List<PivotNode_VM> Addable()
        {
            // Folders are compared by their Serialise(true) text, ordinal. Example: scope {A},
            // selection [A, B, A, C]. A is skipped as already held, B is added, the second A is
            // skipped, C is added, giving [B, C] in selection order.
            var have = new HashSet<string>(Folders.Select(f => f.Node.Serialise(true)), StringComparer.Ordinal);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var result = new List<PivotNode_VM>();
            foreach (var n in _selectable)
            {
                var key = n.Serialise(true);
                if (have.Contains(key) || !seen.Add(key))
                    continue;
                result.Add(n);
            }
            return result;
        }

        /// <summary>
        /// Recomputed on each read. The view sees a new value only when SetSelectableFolders or
        /// FoldersTouched raises it.
        /// </summary>
        public bool CanAddSelected => Addable().Count > 0;

        public string AddSelectedText
        {
            get
            {
                var add = Addable().Count;
                return add > 0 ? $"Add selected folders ({add})" : "Add selected folders";
            }
        }

        /// <summary>
        /// Three cases: some folders can be added; a selection exists but every folder in it is
        /// already in scope or duplicated; or nothing is selected.
        /// </summary>
        public string AddSelectedTooltip => CanAddSelected
            ? "Add the folders selected in the pivot tree to the scope. A folder already in the scope is not added twice."
            : _selectable.Count > 0
                ? "Every selected folder is already in the scope"
                : "Select one or more folders in the pivot tree first, or right-click one and choose Scope to this selection";

        private ICommand _AddSelectedCommand;
        public ICommand AddSelectedCommand => _AddSelectedCommand ??= new CommandHandler(
            () =>
            {
                // Recomputes Addable at click time rather than trusting an earlier count. An empty
                // result changes nothing and leaves FoldersChanged as it was.
                var add = Addable();
                if (add.Count == 0)
                    return;
                foreach (var n in add)
                    Folders.Add(new ScopeFolderItem_VM(n, RemoveFolder));
                FoldersTouched();
            },
            () => true);

        /// <summary>
        /// Any change to Folders also changes which selected folders are addable, so the add
        /// button's count, text and tooltip are raised with HasFolders.
        /// </summary>
        private void FoldersTouched()
        {
            FoldersChanged = true;
            RaisePropertyChanged(nameof(HasFolders));
            RaisePropertyChanged(nameof(CanAddSelected));
            RaisePropertyChanged(nameof(AddSelectedText));
            RaisePropertyChanged(nameof(AddSelectedTooltip));
        }

        /// <summary>
        /// The same instance is written by ApplySettings_ToFilter and read by
        /// RefreshSettings_FromFilter.
        /// </summary>
        private PivotTreeFilter filter { get; set; }

        /// <summary>
        /// Set as a side effect of CheckDays and read in ApplySettings_ToFilter. The check must
        /// therefore run first, as it does at the start of the apply.
        /// </summary>
        private int CheckedParamNumber;

        public ActivityFilterSettings_VM(PivotTreeFilter filter)
        {
            // Runs before the filter is assigned because ApplyDefaults does not use it. The date
            // setters it calls do use Periods, which its property initialiser has already set.
            ApplyDefaults();
            
            this.filter = filter;
        }

        private void ApplyDefaults()
        {
            ShowActionWithinDate = false;
            ShowAlerts = false;
            ShowDueInDays = false;
            ShowNotInWBS = false;
            ShowOverdueByDays = false;
            ShowAllActivities = true;

            TotalShowDescription = "All";
            
            // The days boxes default to 14, and the date range runs from one month ago to today.
            // Each date setter runs SyncSelectedPeriod, so a preset matching that range becomes
            // selected.
            OverdueByDays = "14";
            DueInDays = "14";

            ActionWithinDate_Date1 = DateTime.Today.AddMonths(-1);
            ActionWithinDate_Date2 = DateTime.Today;
        }

        public bool ApplySettings_ToFilter(Dispatcher dispatcher)
        {
            // Invalid entries return false with the filter untouched.
            if (!ApplySettings_CheckUserEntries())
                return false;

            // All three params are cleared first so values from an earlier category do not stay
            // behind.
            filter.param1 = "";
            filter.param2 = "";
            filter.param3 = "";

            // The visible states are rebuilt from the ticked groups. If nothing is ticked, the
            // list ends up empty.
            filter.VisibleActivityStates.Clear();
            UpdatedCheckedActivityStateItems(dispatcher);

            foreach (var item in CheckedActivityStateItems)
            {
                filter.VisibleActivityStates.AddRange(item._asas.included_states);
            }

            // The first set flag wins, in this order: NotInWBS, Alerts, DueInDays, OverdueByDays,
            // ActionWithinDate. This is the same order ApplySettings_CheckUserEntries validates
            // in.
            if (ShowNotInWBS)
            {
                filter.Category = PivotTreeFilter.Categories.NotInWBS;
            }
            else if (ShowAlerts)
            {
                filter.Category = PivotTreeFilter.Categories.HasAlerts;
            }
            else if (ShowDueInDays)
            {
                filter.Category = PivotTreeFilter.Categories.DueInDays;

                // Stored negated: an entry of 7 becomes "-7", and RefreshSettings_FromFilter shows
                // it again as 7 through Math.Abs.
                filter.param1 = (CheckedParamNumber * -1).ToString();
            }
            else if (ShowOverdueByDays)
            {
                filter.Category = PivotTreeFilter.Categories.OverdueByDays;

                // Stored as entered, positive: 7 becomes "7".
                filter.param1 = CheckedParamNumber.ToString();
            }
            else if (ShowActionWithinDate)
            {
                PivotTreeFilter.ShowActionInDateCategories selectedOption;

                // This mapping must stay the reverse of the switch in RefreshSettings_FromFilter,
                // or a saved date kind reopens as a different one.
                switch (ActionWithinDate_SelectedIndex)
                {
                    case 0: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Modified; break;
                    case 1: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Start_Date; break;
                    case 2: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Planned_Finish_Date; break;
                    case 3: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Promise_Date; break;
                    case 4: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Actual_Start_Date; break;
                    case 5: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Actual_Finish_Date; break;
                    case 6: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Forecast_Start_Date; break;
                    case 7: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Forecast_Finish_Date; break;
                    case 8: selectedOption = PivotTreeFilter.ShowActionInDateCategories.Last_Working_Date; break;
                    default: throw new ArgumentOutOfRangeException();
                }

                filter.Category = PivotTreeFilter.Categories.ShowActionInDate;
                // param1 holds the enum's numeric value, which RefreshSettings_FromFilter casts
                // back.
                filter.param1 = ((int)selectedOption).ToString();

                // The ! is backed by ApplySettings_CheckUserEntries, which rejects a missing date.
                // For a single-day range, param2 is that day's DateAttTicks minus 12 hours and
                // param3 is plus 12 hours less one tick, a span of 24 hours less one tick.
                filter.param2 = DayStartTicks(ActionWithinDate_Date1!.Value).ToString();
                filter.param3 = DayEndTicks(ActionWithinDate_Date2!.Value).ToString(); 
            }
            else
            {
                filter.Category = PivotTreeFilter.Categories.All;
            }

            // The caption is read from the filter after it is written, so it describes what was
            // stored.
            TotalShowDescription = filter.GetCaption();

            return true;
        }

        /// <summary>The date's ticks moved twelve hours earlier.</summary>
        private static long DayStartTicks(DateTime date) => Telbevex.Base.Business.ScheduleDerivation.DateAttTicks(date) - TimeSpan.TicksPerHour * 12;

        /// <summary>The date's ticks moved twelve hours later, less one tick.</summary>
        private static long DayEndTicks(DateTime date) => Telbevex.Base.Business.ScheduleDerivation.DateAttTicks(date) + TimeSpan.TicksPerHour * 12 - 1;

        public void RefreshSettings_FromFilter(Dispatcher dispatcher)
        {
            // When a scope container exists, this first resets every field to its defaults. The
            // switch below then only turns on the stored category's flag and relies on the other
            // flags already being false.
            Refresh_CAP_Has_Changed(dispatcher);

            // update gui
            switch (filter.Category)
            {
                // Nothing to change: the defaults already show all activities.
                case PivotTreeFilter.Categories.All:
                    break;

                case PivotTreeFilter.Categories.NotInWBS:
                    ShowAllActivities = false;
                    ShowNotInWBS = true;
                    break;

                case PivotTreeFilter.Categories.HasAlerts:
                    ShowAllActivities = false;
                    ShowAlerts = true;
                    break;

                case PivotTreeFilter.Categories.DueInDays:
                    {
                        // The filter stores the number negative, which is how it tells "due within" apart from
                        // "overdue by". Absolute value shows it the way it is read, and saves the user having to
                        // type the sign back in.
                        if (int.TryParse(filter.param1, out var daysInt))
                            DueInDays = Math.Abs(daysInt).ToString();

                        ShowAllActivities = false;
                        ShowDueInDays = true;
                    }
                    break;

                case PivotTreeFilter.Categories.OverdueByDays:
                    {
                        // Overdue days are stored positive, so they are shown as they are.
                        if (int.TryParse(filter.param1, out var daysInt))
                            OverdueByDays = daysInt.ToString();

                        ShowAllActivities = false;
                        ShowOverdueByDays = true;
                    }
                    break;

                case PivotTreeFilter.Categories.ShowActionInDate:
                    {
                        // Parsed with int.Parse, so a non-numeric param1 throws here. A value not
                        // listed below leaves the index at 0.
                        var selectedOption = (PivotTreeFilter.ShowActionInDateCategories)int.Parse(filter.param1);

                        var index = 0;
                        switch (selectedOption)
                        {
                            case PivotTreeFilter.ShowActionInDateCategories.Modified: index = 0; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Start_Date: index = 1; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Planned_Finish_Date: index = 2; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Promise_Date: index = 3; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Actual_Start_Date:       index = 4; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Actual_Finish_Date:      index = 5; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Forecast_Start_Date:     index = 6; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Forecast_Finish_Date:    index = 7; break;
                            case PivotTreeFilter.ShowActionInDateCategories.Last_Working_Date:       index = 8; break;
                        }

                        ActionWithinDate_SelectedIndex = index;

                        // A param that fails to parse leaves the default date in place. .Date
                        // keeps only the calendar day of the stored ticks.
                        if (long.TryParse(filter.param2, out var ticks1))
                            ActionWithinDate_Date1 = new DateTime(ticks1).Date;

                        if (long.TryParse(filter.param3, out var ticks2))
                            ActionWithinDate_Date2 = new DateTime(ticks2).Date;

                        ShowAllActivities = false;
                        ShowActionWithinDate = true;
                    }
                    break;
            }

            // Sorts the filter's own list in place, before the caption is built and the checkboxes
            // are ticked from it.
            filter.VisibleActivityStates.Sort();

            TotalShowDescription = filter.GetCaption();

            // This second SetFilterStates replaces the groups built in Refresh_CAP_Has_Changed, so
            // the final ticks follow this filter's states.
            if (App.CurrentScopeContainer is not null)
                SetFilterStates(dispatcher, filter.VisibleActivityStates);
        }

        public void Refresh_CAP_Has_Changed(Dispatcher dispatcher)
        {
            // With no scope container, nothing is reset, not even the defaults.
            if (App.CurrentScopeContainer is null)
                return;
            
            ApplyDefaults();
            
            SetFilterStates(dispatcher, App.CurrentScopeContainer.CurrentPivotTreeFilter.VisibleActivityStates);
        }

        /// <summary>
        /// Contains no await, so it runs to the end synchronously and returns a completed task.
        /// </summary>
        public async Task Refresh_FromJustVisibleStates(Dispatcher dispatcher,List<int> visibleActivityStates)
        {
            ApplyDefaults();

            SetFilterStates(dispatcher, visibleActivityStates);
        }

        private bool ApplySettings_CheckUserEntries()
        {
            // These two categories take no typed entries, so there is nothing to check.
            if (ShowNotInWBS || ShowAlerts) 
                return true;

            if (ShowDueInDays)
            {
                return CheckDays(DueInDays);
            }
            else if (ShowOverdueByDays)
            {
                return CheckDays(OverdueByDays);
            }
            else if (ShowActionWithinDate)
            {
                if (!ActionWithinDate_Date1.HasValue || !ActionWithinDate_Date2.HasValue)
                {
                    Display2.MessageDialog("Invalid", "Choose a date in both boxes.");
                    return false;
                }

                // Only the calendar days are compared, so times are ignored and equal dates pass.
                var from = ActionWithinDate_Date1.Value.Date;
                var to   = ActionWithinDate_Date2.Value.Date;

                if (from > to)
                {
                    Display2.MessageDialog("Invalid", "The first date is after the second date. Choose a first date that is on or before the second.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>Reads a "days" entry: a whole number, zero or more.</summary>
        private bool CheckDays(string entered)
        {
            // The out writes straight into CheckedParamNumber. "7" passes as 7; "-3", "" and "7.5"
            // fail with a message.
            if (!int.TryParse(entered, out CheckedParamNumber) || CheckedParamNumber < 0)
            {
                Display2.MessageDialog("Invalid", "Type the number of days as a whole number, 0 or more, such as 7.");
                return false;
            }
            return true;
        }

        private void UpdatedCheckedActivityStateItems(Dispatcher dispatcher)
        {
            // The Clear and each Add run through dispatcher.Invoke, which blocks until the
            // dispatcher's thread has made the change.
            dispatcher.Invoke(() =>
            {
                _CheckedActivityStateItems.Clear();
            });


            // Entries are copied in the order they appear in ActivityStateItems.
            foreach (var si in ActivityStateItems)
            {
                if (si.IsChecked)
                {
                    dispatcher.Invoke(() =>
                    {
                        CheckedActivityStateItems.Add(si);
                    });
                }
            }

            // Raised once, after the whole rebuild.
            RaisePropertyChanged("CheckedActivityStateItems");
        }

        public void ResetFilter(Dispatcher dispatcher)
        {
            // Assumes App.CurrentScopeContainer is set, unlike Refresh_CAP_Has_Changed, which
            // checks for null.
            App.CurrentScopeContainer.ResetFilter();
            SetFilterStates(dispatcher, App.CurrentScopeContainer.CurrentPivotTreeFilter.VisibleActivityStates);
        }

        /// <summary>
        /// Comma-joined, sorted states of every group that does not include state 16, built by
        /// SetFilterStates. Example: groups [2,1] and [5] give "1,2,5".
        /// </summary>
        private string _defaultStates;

        private void SetFilterStates(Dispatcher dispatcher, List<int> visibleStates)
        {
            _ActivityStateItems.Clear();


            var ci = new CachedImages();

            // One checkbox item is built per group, in the container's order.
            var grouped = App.CurrentScopeContainer.GroupedActivityStates;
            var obj = App.Proj_or_TeamAE();

            var allIncludedStates = new List<int>();

            foreach (var x in grouped)
            {
                var item = new ActivityFilterSettingsStateItem_VM(obj, x, ci);

                // A group is ticked only when its first included state is visible. For example,
                // group [3,4] with visible states [4] stays unticked. A null list leaves every
                // group unticked.
                if(visibleStates != null && visibleStates.Contains(item._asas.included_states[0]))
                    item.IsChecked = true;
                
                dispatcher.Invoke(() =>
                {
                    _ActivityStateItems.Add(item);
                });

                // Groups that include state 16 still get a checkbox but are left out of
                // _defaultStates.
                if (!item._asas.included_states.Contains(16))
                    allIncludedStates.AddRange(item._asas.included_states);
            }

            allIncludedStates.Sort();
            _defaultStates = string.Join(",", allIncludedStates);

            // After the groups are rebuilt, the ticked subset is rebuilt from them.
            UpdatedCheckedActivityStateItems(dispatcher);
        }
    }
}
