/*
 * Turns a per-team count of the activities in a scope into the view state for a manager's
 * dashboard: summary tiles, a legend, one row per team, a total row, and short lists of teams
 * waiting on the viewer or in checking. Refresh sets the role flags and the ordered Buckets first,
 * because NameOf, the brushes and Fold all read them. It then builds the team subset and passes
 * its first scoped node to Fold, or shows the server's message if that build fails. Fold rebuilds
 * _allRows and every derived figure and list. The sort and hide-small setters only reorder or
 * filter _allRows into Rows, without recounting. The spreadsheet methods open either the whole
 * scope or one team, optionally narrowed to the states behind a tile, and RunOpenAsync wraps such
 * an open in a busy overlay and ignores a second open while one is in flight.
 */
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Themes;
using Telbevex.WpfInterop;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown
{
    /// <summary>
    /// Teams Overview dashboard view-model.
    ///
    /// This is the manager dashboard. A manager never assigns work here; they scan it to see
    /// which execution team is carrying what, and what is waiting on them.
    /// </summary>
    public class TeamsBreakdown_VM : Telbevex.WpfInterop.Base_VM
    {
        #region state

        /// <summary>
        /// Row for the node whose TeamRow_VM reports IsUnassigned. It is kept out of _allRows, so
        /// it never enters the team sums, sorting or short lists. It stays null when no such node
        /// has a nonzero total.
        /// </summary>
        private TeamRow_VM _unassigned;
        /// <summary>
        /// Null whenever the last fold produced no team rows.
        /// </summary>
        private TeamRow_VM _totalRow;

        private const string NoTeamsText = "No execution team has assigned work in this scope.";
        /// <summary>
        /// The short lists show at most this many teams; any extra teams are only counted in the
        /// matching "more" text.
        /// </summary>
        private const int WaitingListCap = 6;
        private const int CheckingListCap = 5;
        /// <summary>
        /// Tiles allow opening a spreadsheet only for counts above zero and below this limit, so a
        /// count of exactly 10000 leaves the tile disabled.
        /// </summary>
        private const int SpreadsheetRowLimit = 10000;

        private SortMode _sort = SortMode.Workload;
        private bool _hideSmallTeams;
        /// <summary>
        /// Set while RunOpenAsync is awaiting an open.
        /// </summary>
        private bool _opening;

        // The owner is the whole app's view model, kept so the cards can read the scope without
        // threading it through every call.
        public AllDashboards_VM allDashboards_VM { get; }

        /// <summary>
        /// The scope the dashboard was opened against.
        /// </summary>
        public SavedScope ss { get; private set; }
        /// <summary>
        /// Recreated by every Refresh with the TeamBreakdown condition and handed to the subset's
        /// InitAsync.
        /// </summary>
        public SavedReport sso { get; private set; }

        /// <summary>
        /// True for the roles that see project control data. Gates the role-colored states and
        /// the project-control tiles.
        /// </summary>
        public bool IsProjectControlView { get; private set; }

        /// <summary>
        /// May the caller see who did the work? Admins and Project Control yes.
        /// </summary>
        public bool CanSeeTeamMembers { get; private set; }

        /// <summary>
        /// Display name of a state from the scope's buckets, or the fallback when the bucket
        /// is missing.
        /// </summary>
        public string NameOf(ActivityStateForAppScope.PC_Index idx, string fallback)
        {
            // Matches the bucket whose index equals the enum's integer value. A missing bucket or
            // a null short_name yields the fallback, so with no Approved bucket ApprovedHeader
            // reads "APPROVED".
            var b = Buckets.FirstOrDefault(x => x.index == (int)idx);
            return b?.short_name ?? fallback;
        }

        /// <summary>Header of the Approved column.</summary>
        public string ApprovedHeader => NameOf(ActivityStateForAppScope.PC_Index.Approved, "Approved").ToUpperInvariant();

        /// <summary>Header of the Escalated column.</summary>
        public string EscalatedHeader => NameOf(ActivityStateForAppScope.PC_Index.Flagged, "Escalated").ToUpperInvariant();

        /// <summary>Subtitle under "Waiting on you".</summary>
        public string WaitingOnYouSubtitle =>
            NameOf(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval, "Awaiting Final Approval") + " · " +
            NameOf(ActivityStateForAppScope.PC_Index.Flagged, "Escalated");

        /// <summary>Subtitle under "In checking".</summary>
        public string InCheckingSubtitle =>
            NameOf(ActivityStateForAppScope.PC_Index.AwaitingSignOff, "Awaiting Sign-Off");

        /// <summary>The "All assigned work" row, summed over every team.</summary>
        public TeamRow_VM TotalRow
        {
            get => _totalRow;
            // HasRows is raised here as well because Fold assigns TotalRow only after _allRows has
            // been refilled.
            private set { _totalRow = value; RaisePropertyChanged("TotalRow"); RaisePropertyChanged("HasRows"); }
        }

        /// <summary>True when something is carrying counted work in this scope.</summary>
        public bool HasRows => _allRows.Count > 0;

        /// <summary>
        /// True when nothing is carrying counted work in this scope and no count is running.
        /// </summary>
        public bool HasNoRows => !HasRows && !IsProgressVisible;

        private string _emptyText = NoTeamsText;
        /// <summary>What shows in the list when it is empty.</summary>
        public string EmptyText
        {
            get => _emptyText;
            private set { _emptyText = value; RaisePropertyChanged("EmptyText"); }
        }

        /// <summary>
        /// False both when no unassigned row was kept and when it has no work.
        /// </summary>
        public bool HasUnassigned => (_unassigned?.Total ?? 0) > 0;
        public string UnassignedBannerText { get; private set; } = "";

        public bool CanOpenUnassigned => _unassigned?.CanOpenInSpreadsheet ?? false;
        public ICommand OpenUnassignedCommand { get; private set; }

        /// <summary>
        /// These flags depend on the "more" text being non-empty, so Fold sets the text before
        /// raising the flags.
        /// </summary>
        public bool HasWaitingOnYouMore => WaitingOnYouMoreText.Length > 0;
        public string WaitingOnYouMoreText { get; private set; } = "";
        public bool HasWaitingOnYouRows => WaitingOnYouRows.Count > 0;

        public bool HasInCheckingMore => InCheckingMoreText.Length > 0;
        public string InCheckingMoreText { get; private set; } = "";
        public bool HasInCheckingRows => InCheckingRows.Count > 0;

        /// <summary>"2 teams with assigned work"; the view supplies the title, this supplies the qualifier.</summary>
        public string TeamCountDisplay { get; private set; } = "";

        /// <summary>
        /// The three SortBy properties act like radio buttons. Setting one to false does nothing;
        /// setting one to true goes through SetSort, which raises all three so the other two read
        /// false.
        /// </summary>
        public bool SortByWorkload
        {
            get => _sort == SortMode.Workload;

            set
            {
                if (value)
                    SetSort(SortMode.Workload);
            }
        }
        
        public bool SortByAttention
        {
            get => _sort == SortMode.Attention;

            set
            {
                if (value)
                    SetSort(SortMode.Attention);
            }
        }

        public bool SortByComplete
        {
            get => _sort == SortMode.Complete;

            set
            {
                if (value)
                    SetSort(SortMode.Complete);
            }
        }
        public bool HideSmallTeams
        {
            get => _hideSmallTeams;
            // Rebuilds Rows at once on every assignment, including when the value has not changed.
            set { _hideSmallTeams = value; RaisePropertyChanged("HideSmallTeams"); RebuildVisibleRows(); }
        }

        /// <summary>
        /// Only Fold raises this, so it reflects the rows from the last fold.
        /// </summary>
        public bool HasSmallTeams => _allRows.Any(r => r.IsSmall && !r.IsUnassigned);

        /// <summary>
        /// The scope's buckets, ordered by their index. Each row's segments come from here.
        /// </summary>
        public IReadOnlyList<ActivityStateForAppScope> Buckets { get; private set; }
            = new List<ActivityStateForAppScope>();

        public ObservableCollection<KpiTile_VM> Tiles { get; } = new ObservableCollection<KpiTile_VM>();
        public ObservableCollection<BarSegment_VM> Legend { get; } = new ObservableCollection<BarSegment_VM>();
        /// <summary>
        /// Rows is the filtered and sorted view of _allRows that the list binds to;
        /// RebuildVisibleRows is the only code that fills it.
        /// </summary>
        public ObservableCollection<TeamRow_VM> Rows { get; } = new ObservableCollection<TeamRow_VM>();
        public ObservableCollection<TeamRow_VM> WaitingOnYouRows { get; } = new ObservableCollection<TeamRow_VM>();
        public ObservableCollection<TeamRow_VM> InCheckingRows { get; } = new ObservableCollection<TeamRow_VM>();

        /// <summary>
        /// Every team row with a nonzero total from the last fold. Rows, the short lists, the tile
        /// sums and the total row are all derived from this list.
        /// </summary>
        private readonly List<TeamRow_VM> _allRows = new List<TeamRow_VM>();

        #endregion

        #region constructor

        public TeamsBreakdown_VM(AllDashboards_VM allDashboards_VM)
        {
            this.allDashboards_VM = allDashboards_VM;

            // The command can run only while CanOpenUnassigned is true. Fold calls
            // InvalidateRequerySuggested so the button re-checks this after each fold.
            OpenUnassignedCommand = new CommandHandler(async () =>
            {
                if (_unassigned != null)
                    await _unassigned.OpenAsync(null);
            }, () => CanOpenUnassigned);
        }

        #endregion

        #region sorting and visibility

        private void SetSort(SortMode mode) { _sort = mode; RaisePropertyChanged("SortByWorkload"); RaisePropertyChanged("SortByAttention"); RaisePropertyChanged("SortByComplete"); RebuildVisibleRows(); }

        private void RebuildVisibleRows()
        {
            // Small teams are filtered out first, and the ordering is applied to whatever remains.
            IEnumerable<TeamRow_VM> rows = _allRows;
            if (HideSmallTeams)
                rows = rows.Where(r => !r.IsSmall);

            switch (_sort)
            {
                case SortMode.Attention:
                    // Ties on AttentionScore are ordered by Total: of two teams scoring 3, the one
                    // with 50 activities comes before the one with 20.
                    rows = rows.OrderByDescending(r => r.AttentionScore).ThenByDescending(r => r.Total);
                    break;
                case SortMode.Complete:
                    rows = rows.OrderByDescending(r => r.ApprovedPercent).ThenByDescending(r => r.Total);
                    break;
                default:
                    // LINQ ordering is stable, so teams with equal totals keep the order they had
                    // in _allRows, which is the order of the server's reply.
                    rows = rows.OrderByDescending(r => r.Total);
                    break;
            }

            // Rows is get-only and bound, so it is cleared and refilled in place rather than
            // replaced.
            Rows.Clear();
            foreach (var row in rows)
                Rows.Add(row);
        }

        #endregion

        #region data

        /// <summary>
        /// Colour for a state. Outside the project control view the bucket's own color is used;
        /// inside it the theme's status brush, falling back to the bucket's color.
        /// </summary>
        public Brush BrushForBucket(ActivityStateForAppScope bucket)
        {
            // Built from the bucket's own RGB on every call; it is returned outside the project
            // control view and for any index the switch does not list.
            var fallback = new SolidColorBrush(Color.FromRgb(bucket.colorR, bucket.colorG, bucket.colorB));
            if (!IsProjectControlView) return fallback;
            string key;
            // bucket.index is cast straight to PC_Index; the bucket is still passed on whole, so
            // any index lacking a case takes the default branch.
            switch ((ActivityStateForAppScope.PC_Index)bucket.index)
            {
                case ActivityStateForAppScope.PC_Index.Planned: key = "Status.Planned"; break;
                case ActivityStateForAppScope.PC_Index.InProgress: key = "Status.InProgress"; break;
                case ActivityStateForAppScope.PC_Index.Flagged: key = "Status.Exception"; break;
                case ActivityStateForAppScope.PC_Index.AwaitingSignOff: key = "Status.AwaitingSignOff"; break;
                case ActivityStateForAppScope.PC_Index.AwaitingFinalApproval: key = "Status.AwaitingFinal"; break;
                case ActivityStateForAppScope.PC_Index.Approved: key = "Status.Approved"; break;
                case ActivityStateForAppScope.PC_Index.ToBeDeleted: key = "Status.Deletion"; break;
                default: return fallback;
            }
            return ThemeManager.Brush(key, fallback);
        }

        /// <summary>
        /// Counts the scope for the caller's role and rebuilds the cards.
        /// </summary>
        public async Task Refresh(SavedScope ss)
        {
            // Stored first so that OpenTeamSpreadsheetAsync later opens against the same scope.
            this.ss = ss;
            sso = new SavedReport { C = SavedReport.SpecialConditions.TeamBreakdown };

            var role = App.CurrentRole;
            // PV gets the project control view but, unlike PCA and PC, not CanSeeTeamMembers.
            IsProjectControlView = role == TelbevexConstants.TelbevexRoles.PCA
                                   || role == TelbevexConstants.TelbevexRoles.PC
                                   || role == TelbevexConstants.TelbevexRoles.PV;
            RaisePropertyChanged("IsProjectControlView");
            CanSeeTeamMembers = role == TelbevexConstants.TelbevexRoles.PCA
                                || role == TelbevexConstants.TelbevexRoles.PC;
            RaisePropertyChanged("CanSeeTeamMembers");

            // A null GroupedActivityStates becomes an empty list. NameOf then falls back for every
            // header, and the legend can hold no entries.
            Buckets = (App.CurrentScopeContainer.GroupedActivityStates ?? new List<ActivityStateForAppScope>())
                .OrderBy(b => b.index)
                .ToList();
            // The headers and subtitles are computed from Buckets, so they have to be re-raised
            // after Buckets is replaced.
            foreach (var name in new[] { "ApprovedHeader", "EscalatedHeader", "WaitingOnYouSubtitle", "InCheckingSubtitle" })
                RaisePropertyChanged(name);

            var teamsBreakdownSubset = new ActivitySubsetDefinition_VM(ss);
            string failure = null;
            // Only TeamScopeBuildException is turned into a message; any other exception leaves
            // Refresh and reaches its caller.
            try
            {
                await teamsBreakdownSubset.InitAsync(System.Windows.Application.Current.Dispatcher, false, sso);
            }
            catch (TeamScopeBuildException ex)
            {
                failure = ex.Message;
            }
            if (failure != null)
            {
                ShowFailure(failure);
                return;
            }

            // Reset because an earlier failed refresh may have replaced the empty text with the
            // server's message.
            EmptyText = NoTeamsText;
            // The first scoped node is treated as the all-teams node, and each of its children
            // becomes one team row.
            Fold((PivotNodeWPF_VM)teamsBreakdownSubset.scopedNodes[0]);
        }

        private void ShowFailure(string reason)
        {
            // Folding an empty node resets rows, the unassigned row, lists and counts through the
            // usual path. Tiles are cleared afterwards because Fold always adds the first two
            // tiles.
            Fold(new PivotNodeWPF_VM());
            Tiles.Clear();
            EmptyText = "Teams Overview could not count the activities in this scope. The server said: " + reason;
        }

        /// <summary>
        /// Fold the server's one-row-per-team reply into the cards. Every number shown comes from
        /// the server; this method only arranges and labels them.
        /// </summary>
        private void Fold(PivotNodeWPF_VM allTeamsNode)
        {
            // Both are cleared so that nothing from the previous fold survives into the new
            // counts.
            _allRows.Clear();
            _unassigned = null;

            var children = allTeamsNode.Children;
            // The denominator for every percentage. It includes the unassigned node, so teams with
            // 40 and 60 activities plus 25 unassigned give a scopeTotal of 125.
            int scopeTotal = children == null
                ? 0
                : children.Cast<PivotNodeWPF_VM>().Sum(n => n.StateCount?.Sum() ?? 0);

            // A null Children collection is treated as empty, so Fold then produces no rows.
            foreach (PivotNodeWPF_VM node in allTeamsNode.Children ?? new ObservableCollection<GenericNode_VM>())
            {
                var teamRow = new TeamRow_VM(this, node, Buckets, scopeTotal);
                // Zero-total nodes are dropped before classification, so an unassigned node with
                // no work leaves _unassigned null.
                if (teamRow.Total == 0)
                    continue;
                // If more than one node reports IsUnassigned, the last one kept replaces the
                // earlier ones.
                if (teamRow.IsUnassigned)
                    _unassigned = teamRow;
                else
                    _allRows.Add(teamRow);
            }

            Legend.Clear();
            // A bucket is listed when it is visible by default or when some team row has a
            // positive segment with the same short name. The unassigned row is not consulted.
            foreach (var bucket in Buckets.Where(b => b.isDefaultVisible ||
                         _allRows.Any(r => r.StateSegments.Any(s => s.Name == b.short_name && s.Count > 0))))
            {
                Legend.Add(new BarSegment_VM(bucket.short_name, 0, 0, BrushForBucket(bucket)));
            }

            // Every sum below covers team rows only, so unassigned work never counts toward
            // approved, escalated or checking figures.
            int assigned = _allRows.Sum(r => r.Total);
            int unassigned = _unassigned?.Total ?? 0;
            int approved = _allRows.Sum(r => r.Approved);
            int awaitingFinal = _allRows.Sum(r => r.AwaitingFinal);
            int escalated = _allRows.Sum(r => r.Escalated);
            int inChecking = _allRows.Sum(r => r.InChecking);
            int escalatingTeams = _allRows.Count(r => r.Escalated > 0);

            // A synthetic node whose StateCount is the element-wise sum of the team nodes. It is
            // wrapped like any team and uses the same scopeTotal.
            var totalNode = new PivotNodeWPF_VM
            {
                Description = "All assigned work",
                StateCount = SumStateCounts(_allRows.Select(r => r.Node))
            };
            TotalRow = _allRows.Count > 0 ? new TeamRow_VM(this, totalNode, Buckets, scopeTotal) : null;

            TeamCountDisplay = _allRows.Count == 1
                ? "1 team with assigned work"
                : $"{_allRows.Count} teams with assigned work";
            RaisePropertyChanged("TeamCountDisplay");

            Tiles.Clear();
            // Passing null states makes the scope spreadsheet open without any state narrowing.
            Tiles.Add(new KpiTile_VM(this, () => OpenScopeSpreadsheetAsync(null),
                                     scopeTotal > 0 && scopeTotal < SpreadsheetRowLimit)
            {
                Label = "Activities in scope",
                Value = scopeTotal.ToString("N0"),
                Sub = TeamCountDisplay
            });
            // The lambda checks _unassigned again when it runs, since a later fold may have
            // cleared it.
            Tiles.Add(new KpiTile_VM(this,
                                     () => _unassigned == null ? Task.CompletedTask : OpenTeamSpreadsheetAsync(_unassigned, null),
                                     _unassigned?.CanOpenInSpreadsheet ?? false)
            {
                Label = "Unassigned",
                Value = unassigned.ToString("N0"),
                ValueSuffix = unassigned > 0 ? TeamsOverviewFormat.Percent(unassigned, scopeTotal) : "",
                Sub = unassigned > 0 ? "planned, no execution team yet" : "every activity has a team",
                Swatch = unassigned > 0 ? BrushForBucketIndex(ActivityStateForAppScope.PC_Index.Planned) : null,
                Accent = unassigned > 0 ? KpiTile_VM.Stripe.Warning : KpiTile_VM.Stripe.None
            });

            // Four further tiles are added only for project control roles, so the view holds
            // either two tiles or six.
            if (IsProjectControlView)
            {
                string approvedName = NameOf(ActivityStateForAppScope.PC_Index.Approved, "Approved");
                string awaitingFinalName = NameOf(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval, "Awaiting Final Approval");
                string escalatedName = NameOf(ActivityStateForAppScope.PC_Index.Flagged, "Escalated");
                string inCheckingName = NameOf(ActivityStateForAppScope.PC_Index.AwaitingSignOff, "Awaiting Sign-Off");

                // This tile has no open action and stays disabled. Its meter is guarded against
                // zero assigned work; 30 approved of 120 assigned gives 25.
                Tiles.Add(new KpiTile_VM(this, null, false)
                {
                    Label = approvedName,
                    Value = TeamsOverviewFormat.Percent(approved, assigned),
                    ValueSuffix = approved.ToString("N0"),
                    Sub = "of assigned work",
                    MeterPercent = assigned > 0 ? 100d * approved / assigned : 0d
                });
                // Opens the scope narrowed to the bucket's included states. If the bucket is
                // missing, StatesOf returns an empty list and the open is not narrowed.
                Tiles.Add(new KpiTile_VM(this,
                                         () => OpenScopeSpreadsheetAsync(StatesOf(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval)),
                                         awaitingFinal > 0 && awaitingFinal < SpreadsheetRowLimit)
                {
                    Label = awaitingFinalName,
                    Value = awaitingFinal.ToString("N0"),
                    Sub = "completed by teams, waiting on your approval",
                    Swatch = BrushForBucketIndex(ActivityStateForAppScope.PC_Index.AwaitingFinalApproval)
                });
                Tiles.Add(new KpiTile_VM(this,
                                         () => OpenScopeSpreadsheetAsync(StatesOf(ActivityStateForAppScope.PC_Index.Flagged)),
                                         escalated > 0 && escalated < SpreadsheetRowLimit)
                {
                    // With 0 escalated the text says so; otherwise it uses the number of teams
                    // that have at least one escalated activity, in singular or plural wording.
                    Label = escalatedName,
                    Value = escalated.ToString("N0"),
                    Sub = escalated == 0 ? "nothing escalated to you"
                        : escalatingTeams == 1 ? "escalated to you by 1 team"
                        : $"escalated to you by {escalatingTeams} teams",
                    Swatch = BrushForBucketIndex(ActivityStateForAppScope.PC_Index.Flagged),
                    Accent = escalated > 0 ? KpiTile_VM.Stripe.Danger : KpiTile_VM.Stripe.None
                });
                Tiles.Add(new KpiTile_VM(this,
                                         () => OpenScopeSpreadsheetAsync(StatesOf(ActivityStateForAppScope.PC_Index.AwaitingSignOff)),
                                         inChecking > 0 && inChecking < SpreadsheetRowLimit)
                {
                    Label = inCheckingName,
                    Value = inChecking.ToString("N0"),
                    Sub = "in checking with other teams",
                    Swatch = BrushForBucketIndex(ActivityStateForAppScope.PC_Index.AwaitingSignOff)
                });
            }

            // Empty when nothing is unassigned, and the banner's visibility follows HasUnassigned,
            // which is raised just after.
            UnassignedBannerText = unassigned > 0
                ? $"{unassigned:N0} activities ({TeamsOverviewFormat.Percent(unassigned, scopeTotal)}) have no execution team. They sit with Project Control as Planned and will not appear on any team's row until assigned."
                : "";
            RaisePropertyChanged("UnassignedBannerText");
            RaisePropertyChanged("HasUnassigned");
            RaisePropertyChanged("CanOpenUnassigned");

            WaitingOnYouRows.Clear();
            // Teams with work waiting on the viewer, most first. If 9 teams qualify, the first 6
            // are shown and the text reads "and 3 more teams".
            var waiting = _allRows.Where(r => r.WaitingOnYou > 0).OrderByDescending(r => r.WaitingOnYou).ToList();
            foreach (var waitingRow in waiting.Take(WaitingListCap))
                WaitingOnYouRows.Add(waitingRow);
            WaitingOnYouMoreText = waiting.Count > WaitingListCap ? $"and {waiting.Count - WaitingListCap} more teams" : "";

            InCheckingRows.Clear();
            // Same pattern as the waiting list, capped at CheckingListCap and ordered by
            // InChecking.
            var checking = _allRows.Where(r => r.InChecking > 0).OrderByDescending(r => r.InChecking).ToList();
            foreach (var checkingRow in checking.Take(CheckingListCap))
                InCheckingRows.Add(checkingRow);
            InCheckingMoreText = checking.Count > CheckingListCap ? $"and {checking.Count - CheckingListCap} more teams" : "";

            // Raised together once every backing value is set, so bindings never read a half-built
            // state.
            foreach (var name in new[] { "WaitingOnYouMoreText", "HasWaitingOnYouMore", "HasWaitingOnYouRows",
                                         "InCheckingMoreText", "HasInCheckingMore", "HasInCheckingRows",
                                         "HasSmallTeams", "HasRows", "HasNoRows" })
                RaisePropertyChanged(name);

            // Runs last so that Rows picks up the new _allRows with the current sort and filter.
            RebuildVisibleRows();
            // Makes WPF query CanExecute again, for example on OpenUnassignedCommand after
            // _unassigned changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Element-wise sum that grows to the longest list, so [1,2] and [3,4,5] give [4,6,5]; a
        /// null StateCount adds nothing.
        /// </summary>
        private static List<int> SumStateCounts(IEnumerable<PivotNodeWPF_VM> nodes)
        {
            var sums = new List<int>();
            foreach (var node in nodes)
            {
                var counts = node.StateCount ?? new List<int>();
                while (sums.Count < counts.Count)
                    sums.Add(0);
                for (int i = 0; i < counts.Count; i++)
                    sums[i] += counts[i];
            }
            return sums;
        }

        private Brush BrushForBucketIndex(ActivityStateForAppScope.PC_Index idx)
        {
            var bucket = Buckets.FirstOrDefault(x => x.index == (int)idx);
            return bucket != null ? BrushForBucket(bucket) : null;
        }

        /// <summary>
        /// A new list of the bucket's included states, or an empty list when the bucket or its
        /// states are missing.
        /// </summary>
        private List<int> StatesOf(ActivityStateForAppScope.PC_Index idx)
        {
            var bucket = Buckets.FirstOrDefault(b => b.index == (int)idx);
            return bucket?.included_states?.ToList() ?? new List<int>();
        }

        /// <summary>
        /// Runs a spreadsheet open behind the busy overlay, with a reentrancy guard: a second
        /// click while an open is in flight is ignored.
        /// </summary>
        public async Task RunOpenAsync(System.Func<Task> open)
        {
            if (_opening) return;  // an export is already in flight; its overlay stays up until done
            _opening = true;
            try
            {
                // Set inside the try so that the finally block always clears the overlay, even
                // when the open throws.
                Update_Busy_Status(true, "Opening spreadsheet...");
                await open();
            }
            catch (System.Exception ex)
            {
                // The failure is reported to the user and not rethrown, so the awaiting caller
                // completes normally.
                Display.Notify("Error opening spreadsheet", ex.Message, Display2.Category.Error);
            }
            finally
            {
                _opening = false;  // a click that opened nothing still frees the next one
                Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// visibleStates = the tile's states, or null/empty for "no tile chosen". With no tile
        /// the subset is cloned whole; with a tile its states become the filter's visible states.
        /// </summary>
        public async Task OpenScopeSpreadsheetAsync(List<int> visibleStates)
        {
            var M = allDashboards_VM;
            var subset = M.get_Subset();
            // get_Subset returning null is treated as the dashboard not yet being loaded, and
            // nothing is opened.
            if (subset == null)
            {
                Display.Notify("Open Spreadsheet unavailable",
                               "The dashboard has not finished loading.", Display2.Category.Error);
                return;
            }

            // The filter is applied to the clone returned by ClonePartial rather than to subset.
            var clone = subset.ClonePartial();
            // A clone with no filter gets a new one with empty visible states. When no states are
            // given, the filter is reapplied unchanged.
            var f = clone.filter ?? new PivotTreeFilter { VisibleActivityStates = new List<int>() };
            if (visibleStates != null && visibleStates.Count > 0)
            {
                // The category is set to All and both parameters are blanked, so the state list is
                // the only thing narrowing the rows.
                f.Category = PivotTreeFilter.Categories.All;
                f.VisibleActivityStates = visibleStates;
                f.param1 = "";
                f.param2 = "";
            }
            clone.ApplyCustomFilter(f);

            await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go(clone, true);
        }

        /// <summary>
        /// Opens one team's spreadsheet. visibleStates = the states to show, or null/empty for
        /// the dashboard's own scope.
        /// </summary>
        public async Task OpenTeamSpreadsheetAsync(TeamRow_VM row, List<int> visibleStates)
        {
            // Without states the stored scope is reused. With states a new scope is filled from
            // the current app and its Activity_States value set to the joined list, so [3,7]
            // becomes "3,7".
            var scope = ss;
            if (visibleStates != null && visibleStates.Count > 0)
            {
                scope = new SavedScope();
                Telbevex.Desktop.AppWorkflows.SavedScopeChanges.Populate_PivotTree_FromCurrentApp(scope);
                scope.SystemAtts[(int)SavedScope.SysAttIdx.Activity_States].DataRec.v =
                    string.Join(",", visibleStates);
            }
            // A new local report, separate from the sso property, whose Param1 carries the team
            // node's raw attribute value.
            var sso = new SavedReport { C = SavedReport.SpecialConditions.TeamBreakdown };
            sso.AddEmptyDataRecs();
            sso.SystemAtts[(int)SavedReport.SysAttIdx.Param1].DataRec.v = row.Node.RawAttribValue;
            sso.KeepTempTableWhenWeInit = true;
            await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go_FromSavedScope(scope, sso, true);
        }

        #endregion
        #region enum

        /// <summary>
        /// Selected through the SortBy properties and read by RebuildVisibleRows, where any value
        /// other than Attention or Complete sorts by workload.
        /// </summary>
        public enum SortMode
        {
            Workload = 0,
            Attention = 1,
            Complete = 2
        }

        #endregion
    }
}
