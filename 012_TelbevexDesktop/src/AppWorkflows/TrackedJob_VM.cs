using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using Prism.Commands;

namespace Telbevex.Desktop.AppWorkflows {

  /// <summary>
  /// One save job the desktop tracks, shown on a tracker card or the details page.
  /// </summary>
  public class TrackedJob_VM : Base_VM {
    /// <summary>
    /// The sheet that owns the job, held weakly: the tracker must never extend a closed
    /// spreadsheet's life. Null once the sheet is gone.
    /// </summary>
    private WeakReference<Spreadsheet_VM> _sheet;

    /// <summary>The activity names the seed carried, so the overlay can name activities.</summary>
    private readonly Dictionary<int, string> _names;

    /// <summary>When the desktop learned of the job: the start time when the server gave none.</summary>
    private readonly DateTime _trackedLocal = DateTime.Now;

    public TrackedJob_VM(int jobId, string name,
        IReadOnlyList<int> orderedActivityIds,
        Spreadsheet_VM sheet,
        IReadOnlyDictionary<int, string> activityNames) {

      // The list is copied so later changes to the caller's list can't shift the save order or the
      // total.
      OrderedActivityIds = orderedActivityIds?.ToList() ?? new List<int>();
      // Copied too, so names stay available after the seed is gone; a missing map just means every
      // activity falls back to "Activity n".
      _names = activityNames == null ? new Dictionary<int, string>()
          : new Dictionary<int, string>(activityNames);

      // Until the first update arrives the job counts as running, with its total taken from the
      // seeded ids, so three ids give "0 of 3".
      Info = new ChangeSetJobInfo {
        JobId = jobId,
        Name = name ?? "",
        Status = ChangeSetJobStatus.Running,
        ActivitiesTotal = OrderedActivityIds.Count };

      // Set after Info exists, because SetSheet raises HasLiveSheet and a listener may read other
      // properties then.
      SetSheet(sheet);

      ShowSheetCommand = new DelegateCommand(ShowSheet);
      ReportToSupportCommand = new DelegateCommand(() => ReportToSupport.Show(Info));
      DismissCommand = new DelegateCommand(() => App.ChangeSetJobs.Dismiss(this));
    }

    /// <summary>The job's id, shown in the overlay so a report can be matched to a job.</summary>
    public int JobId => Info.JobId;

    #region Info
    /// <summary>The job's live state, as last told by the tracker or the hub.</summary>
    public ChangeSetJobInfo Info { get; private set; }

    /// <summary>Every activity the job covers, in save order.</summary>
    public IReadOnlyList<int> OrderedActivityIds { get; private set; }

    /// <summary>
    /// When the desktop first saw the job finished. Null while running.
    /// </summary>
    public DateTime? FinishedSeenUtc { get; private set; }

    /// <summary>
    /// Whether the job's finish has been handled.
    /// </summary>
    public bool FinishHandled { get; set; }
    #endregion

    #region Banded wording
    /// <summary>
    /// The job's name on the banner; falls back to a neutral "Save job #n" when the seed carried
    /// no name.
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Info.Name) ? $"Save job #{Info.JobId}" : Info.Name;

    /// <summary>
    /// The banner line for the job's band.
    /// </summary>
    public string BandText => ChangeSetJobRules.BandText(Info, NotSavedNames());

    /// <summary>
    /// The plain progress line.
    /// </summary>
    public string ProgressLine => ChangeSetJobRules.ProgressLine(Info, StartedLocal);

    /// <summary>The "Save started ..." line, in local time.</summary>
    public string StartedText => ChangeSetJobRules.StartedText(StartedLocal);

    /// <summary>ActivitiesDone / ActivitiesTotal, for the progress bar.</summary>
    public double ProgressFraction => ChangeSetJobRules.ProgressFraction(Info);

    /// <summary>True once the job has succeeded, failed, or been cleared.</summary>
    public bool IsFinished => Info.IsFinished;

    /// <summary>True while the job is still going.</summary>
    public bool IsRunning => !Info.IsFinished;

    /// <summary>True when the job is in the failure band.</summary>
    public bool IsFailed => ChangeSetJobRules.IsFailure(Info);

    /// <summary>True once the server has said the job succeeded.</summary>
    public bool IsDone => Info.Status == ChangeSetJobStatus.Done;

    /// <summary>The start time, in local time; the tracking time when the server gave none.</summary>
    private DateTime StartedLocal {
      // With no server time, the start shows as the moment the desktop began tracking, not as an
      // empty or zeroed date.
      get {
        var utc = Info.StartedUtc;
        if (!utc.HasValue) return _trackedLocal;
        // The server value is taken as UTC whatever Kind it arrived with; without SpecifyKind an
        // Unspecified value would not be shifted to local time by ToLocalTime.
        return DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc).ToLocalTime();
      }
    }
    #endregion

    /// <summary>
    /// The owning sheet, while it is still open. Null once the sheet has been closed.
    /// Never reopens a closed sheet.
    /// </summary>
    public Spreadsheet_VM Sheet {
      get {
        // A live reference alone is not enough: a closed sheet can still be reachable, so it must
        // also be in its window's sheet list.
        if (_sheet == null || !_sheet.TryGetTarget(out var vm) || !SheetIsOpen(vm)) return null;
        return vm;
      }
    }

    /// <summary>True while the owning sheet is still open.</summary>
    public bool HasLiveSheet => Sheet != null;

    #region Commands
    /// <summary>"Show details": switch to the sheet's tab.</summary>
    public ICommand ShowSheetCommand { get; }

    /// <summary>"Report to support".</summary>
    public ICommand ReportToSupportCommand { get; }

    /// <summary>"Dismiss": the job is no longer tracked.</summary>
    public ICommand DismissCommand { get; }
    #endregion

    /// <summary>The activities known saved.</summary>
    public List<int> SavedActivityIds()
        => ChangeSetJobRules.SavedActivityIds(OrderedActivityIds, Info);

    /// <summary>The activities not known saved.</summary>
    public List<int> NotSavedActivityIds()
        => ChangeSetJobRules.NotSavedActivityIds(OrderedActivityIds, Info);

    /// <summary>
    /// Blank or unknown names become "Activity 42" for id 42, so the banner never lists an empty
    /// name.
    /// </summary>
    private List<string> NotSavedNames()
        => NotSavedActivityIds().Select(id =>
            _names.TryGetValue(id, out var n) && !string.IsNullOrWhiteSpace(n) ? n : $"Activity {id}").ToList();

    /// <summary>Points the tracker card at the sheet that owns the job.</summary>
    internal void SetSheet(Spreadsheet_VM sheet) {
      // A null sheet clears the link; the card then shows no sheet and "Show details" does
      // nothing.
      _sheet = sheet == null ? null : new WeakReference<Spreadsheet_VM>(sheet);
      RaisePropertyChanged(nameof(HasLiveSheet));
    }

    /// <summary>True when this card still belongs to the given sheet.</summary>
    internal bool IsForSheet(Spreadsheet_VM sheet)
        => sheet != null && _sheet != null && _sheet.TryGetTarget(out var vm) && ReferenceEquals(vm, sheet);

    /// <summary>Applies a fresh state (from the tracker or a push) and refreshes the wording.</summary>
    internal void Update(ChangeSetJobInfo info) {
      // A null state is ignored and the last known state stays.
      if (info == null) return;
      // Pushes may omit the name or total; the earlier values are kept so the banner and bar do
      // not fall back to "Save job #n" or 0 of 0.
      if (string.IsNullOrWhiteSpace(info.Name)) info.Name = Info.Name;
      // Only a zero total is replaced, and only when a non-zero one is already known; a real new
      // total wins.
      if (info.ActivitiesTotal == 0 && Info.ActivitiesTotal > 0) info.ActivitiesTotal = Info.ActivitiesTotal;
      Info = info;

      // Set once: later finished updates keep the first time the finish was seen.
      if (info.IsFinished && !FinishedSeenUtc.HasValue) FinishedSeenUtc = DateTime.UtcNow;

      // Every derived wording depends on Info, so all bindings are refreshed rather than only
      // Info.
      RaiseAll();
    }

    /// <summary>Raises every bound property.</summary>
    internal void RaiseAll() {
      // HasLiveSheet is included because the sheet may have closed since the last raise without
      // any event here.
      foreach (var p in new[] { nameof(Info), nameof(Name), nameof(BandText), nameof(ProgressLine),
          nameof(StartedText), nameof(ProgressFraction), nameof(IsFinished), nameof(IsRunning),
          nameof(IsFailed), nameof(IsDone), nameof(HasLiveSheet) })
        RaisePropertyChanged(p);
    }

    /// <summary>True while the sheet still belongs to its window; closed sheets are never reopened.</summary>
    private static bool SheetIsOpen(Spreadsheet_VM vm)
        => App.CurrentScopeContainer?.gcw?.spreadsheet2?.Contains(vm) ?? false;

    /// <summary>
    /// Switches to the spreadsheet context and selects the sheet. Never reopens a closed sheet.
    /// </summary>
    private void ShowSheet() {
      var vm = Sheet;
      var gcw = App.CurrentScopeContainer?.gcw;
      // Nothing happens when the sheet is closed or there is no window, so a closed sheet is never
      // reopened.
      if (vm == null || gcw == null) return;
      // The context switch comes first so the sheet list is showing when the sheet is selected.
      gcw.SwitchContext_Spreadsheet(true);
      gcw.spreadsheet2.Select(vm);
    }
  }
}
