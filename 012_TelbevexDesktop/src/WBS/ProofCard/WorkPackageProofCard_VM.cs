using System.Collections.ObjectModel;
using System.Globalization;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Xer;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.WpfInterop;
using Tools = Telbevex.Desktop.Tools;

namespace Telbevex.Desktop.WBS.ProofCard;

/// <summary>
/// The proof card for one work package. It reads the sheet and never rewrites it.
///
/// The signed percent is built from the per-state activity counts times the project's progress weights, and
/// the ladder (<see cref="LadderRungs"/>) lists each state's contribution, so the rungs sum to the percentage.
/// </summary>
public sealed class WorkPackageProofCard_VM : Base_VM
{
  public WorkPackageProofCard_VM(Base.Objects.WorkPackage wp, WbsWorkPackageRollup? rollup, string parentFolderPath, string parentFolderName = "")
  {
    // A missing package cannot be shown, so it fails here rather than on first use.
    _wp = wp ?? throw new ArgumentNullException(nameof(wp));
    _rollup = rollup;
    // When there is no open project or weight table, the default weights are used, so the percent
    // and the ladder always have weights to work from.
    _weights = GeneralContext.proj?.P6ProgressWeights ?? ProgressWeights.Default;

    WorkPackageId = wp.id;
    HasTaskCode = wp.HasTaskCode;
    KickerText = HasTaskCode ? "P6 ACTIVITY" : "WORK PACKAGE";
    TaskCodeText = wp.TaskCode ?? "";

    var rawName = wp.D ?? "";
    FullNameTooltip = rawName;
    NameText = StripDuplicateTitleParts(rawName, TaskCodeText, parentFolderName);

    // Plain English, not an opaque "10 wd". The planned span counts working days, not calendar days.
    var workingDaySpan = (wp.StartDate_planned is { } pStart && wp.FinishDate_planned is { } pFinish)
      ? (int)Math.Round(GanttWorkingDays.CountWorkingDaysBetween(pStart, pFinish))
      : 0;
    var plannedSpan = wp.StartDate_planned is { } start && wp.FinishDate_planned is { } finish
      ? $"Planned {start:d MMM yyyy} → {finish:d MMM yyyy} · {workingDaySpan:N0} working day{(workingDaySpan == 1 ? "" : "s")}"
      : "Planned dates not set";
    PlannedRangeText = string.IsNullOrEmpty(parentFolderPath) ? plannedSpan : plannedSpan + " · " + parentFolderPath;

    var shownActivities = rollup?.ActivityCount ?? 0;
    OpenButtonText = shownActivities > 0
      ? $"Open the {shownActivities:N0} activities"
      : "Open the activities";

    // Sub-100% honesty: a page listing 1,050 when the package holds 1,057 reads as a missing-data bug;
    // this states the delta instead.
    int? packageShown = rollup?.ScopeStateCounts is { } packageStates ? rollup.ShownActivityCount : null;
    ScopeNoteText = ScheduleScopeRules.CardNote(packageShown, shownActivities);

    // The percent text, the return fields and the ladder total all come from this one progress
    // value, so they match.
    var progress = WorkPackageProgressFactory.FromRollup(wp, rollup, _weights);
    _progress = progress;
    SignedPercentText = progress.PercentComplete.ToString("0.#", CultureInfo.InvariantCulture);
    P6ReportedText = "";
    ReturnTaskCode = string.IsNullOrEmpty(wp.TaskCode) ? "(no P6 task code)" : wp.TaskCode;
    ReturnPercentText = progress.PercentComplete.ToString("0.#", CultureInfo.InvariantCulture) + "%";
    ReturnStatusText = progress.Status.ToString();
    ApplyProgressDates();

    foreach (var rung in BuildLadderRungs(rollup?.StateCounts, _weights))
    {
      // Each command gets its own rung to open and to test for CanOpen.
      var captured = rung;
      captured.OpenInSpreadsheetCommand = new CommandHandler(
        () => OpenRungInSpreadsheetAsync(captured),
        () => captured.CanOpenInSpreadsheet);
      LadderRungs.Add(captured);
    }
    HasLadder = LadderRungs.Count > 0;
    HasNoActivities = shownActivities == 0;
    LadderTotalText = "= " + progress.PercentComplete.ToString("0.0", CultureInfo.InvariantCulture) + "%";

    // These placeholders stay until EnsureLoadedAsync fills them, because the page is drawn before
    // the activities load.
    ActualFinishText = "loading…";
    LastSignedText = "loading…";
    EvidenceStatusText = "Loading…";
    MomentumStatusText = "";
  }

  // === Identity ===

  public int WorkPackageId { get; }
  public bool HasTaskCode { get; }
  public string KickerText { get; }
  public string TaskCodeText { get; }
  public string NameText { get; }
  public string FullNameTooltip { get; }
  public string PlannedRangeText { get; }
  /// <summary>Button caption with the activity count; corrected once the activities load.</summary>
  public string OpenButtonText { get; private set; }
  /// <summary>"118 of 632 activities are shown", or empty at full scope.</summary>
  public string ScopeNoteText { get; }

  // === Stage 2 return boundary ===

  /// <summary>
  /// The signed percent, measured from the activities' states and the project's progress weights.
  /// </summary>
  public string SignedPercentText { get; }

  public string P6ReportedText { get; }

  public string ReturnTaskCode { get; private set; } = "";

  public string ReturnPercentText { get; private set; } = "";

  public string ReturnStatusText { get; private set; } = "";

  private string _returnActualStartText = "";
  /// <summary>
  /// The package's actual start from the progress record, or "not yet" when nothing has started.
  /// </summary>
  public string ReturnActualStartText
  {
    get => _returnActualStartText;
    private set
    {
      _returnActualStartText = value;
      RaisePropertyChanged(nameof(ReturnActualStartText));
    }
  }

  private string _returnActualFinishText = "";
  /// <summary>
  /// The package's actual finish from the progress record, or "not yet" when it has not finished.
  /// </summary>
  public string ReturnActualFinishText
  {
    get => _returnActualFinishText;
    private set
    {
      _returnActualFinishText = value;
      RaisePropertyChanged(nameof(ReturnActualFinishText));
    }
  }

  // === Stage mix (the reconciling ladder) ===

  public ObservableCollection<LadderRung_VM> LadderRungs { get; } = new();
  public bool HasLadder { get; }
  public bool HasNoActivities { get; }
  public string LadderTotalText { get; private set; } = "";

  // === Evidence ===

  private string _evidenceKickerText = "FIELD ACTIVITIES · 0";
  /// <summary>
  /// Kicker line for the evidence block. Corrected once the activity load reports the real total row count.
  /// </summary>
  public string EvidenceKickerText
  {
    get => _evidenceKickerText;
    private set { _evidenceKickerText = value; RaisePropertyChanged(nameof(EvidenceKickerText)); }
  }

  public ObservableCollection<EvidenceBlock_VM> EvidenceBlocks { get; } = new();

  private string _evidenceStatusText = "";
  public string EvidenceStatusText
  {
    get => _evidenceStatusText;
    private set { _evidenceStatusText = value; RaisePropertyChanged(nameof(EvidenceStatusText)); }
  }

  private string _evidenceMoreText = "";
  public string EvidenceMoreText
  {
    get => _evidenceMoreText;
    private set { _evidenceMoreText = value; RaisePropertyChanged(nameof(EvidenceMoreText)); }
  }

  private string _actualStartText = "";
  public string ActualStartText
  {
    get => _actualStartText;
    private set { _actualStartText = value; RaisePropertyChanged(nameof(ActualStartText)); }
  }

  private string _actualStartVarianceText = "";
  public string ActualStartVarianceText
  {
    get => _actualStartVarianceText;
    private set { _actualStartVarianceText = value; RaisePropertyChanged(nameof(ActualStartVarianceText)); }
  }

  private bool _actualStartVarianceIsException;
  public bool ActualStartVarianceIsException
  {
    get => _actualStartVarianceIsException;
    private set { _actualStartVarianceIsException = value; RaisePropertyChanged(nameof(ActualStartVarianceIsException)); }
  }

  private string _actualFinishText = "";
  public string ActualFinishText
  {
    get => _actualFinishText;
    private set { _actualFinishText = value; RaisePropertyChanged(nameof(ActualFinishText)); }
  }

  private string _actualFinishVarianceText = "";
  public string ActualFinishVarianceText
  {
    get => _actualFinishVarianceText;
    private set { _actualFinishVarianceText = value; RaisePropertyChanged(nameof(ActualFinishVarianceText)); }
  }

  private bool _actualFinishVarianceIsException;
  public bool ActualFinishVarianceIsException
  {
    get => _actualFinishVarianceIsException;
    private set { _actualFinishVarianceIsException = value; RaisePropertyChanged(nameof(ActualFinishVarianceIsException)); }
  }

  private string _lastSignedText = "";
  public string LastSignedText
  {
    get => _lastSignedText;
    private set { _lastSignedText = value; RaisePropertyChanged(nameof(LastSignedText)); }
  }

  public ObservableCollection<SparkBar_VM> SparkBars { get; } = new();

  private string _momentumStatusText = "";
  public string MomentumStatusText
  {
    get => _momentumStatusText;
    private set { _momentumStatusText = value; RaisePropertyChanged(nameof(MomentumStatusText)); }
  }

  private string _forecastText = "";
  public string ForecastText
  {
    get => _forecastText;
    private set { _forecastText = value; RaisePropertyChanged(nameof(ForecastText)); }
  }

  private bool _forecastIsWarning;
  public bool ForecastIsWarning
  {
    get => _forecastIsWarning;
    private set { _forecastIsWarning = value; RaisePropertyChanged(nameof(ForecastIsWarning)); }
  }

  private bool _forecastIsGood;
  public bool ForecastIsGood
  {
    get => _forecastIsGood;
    private set { _forecastIsGood = value; RaisePropertyChanged(nameof(ForecastIsGood)); }
  }

  // === Loading (lazy - page renders first) ===

  private readonly Base.Objects.WorkPackage _wp;
  private readonly WbsWorkPackageRollup? _rollup;
  private readonly ProgressWeights _weights;
  private WorkPackageProgress _progress;
  private bool _loadStarted;
  private const int DefaultMaxRows = 200;
  private const int EvidenceBlockCount = 400;
  private const int SignedOffStateCode = 7;
  private const int NonPercentageStateCode = 16;

  /// <summary>
  /// Loads the package's activities (bounded) and builds the evidence + momentum views.
  /// Idempotent, so re-visiting doesn't load again.
  /// </summary>
  public async Task EnsureLoadedAsync()
  {
    // The flag is set before the first await, so a second call made while the load is in progress
    // returns at once. A load that fails is not retried.
    if (_loadStarted)
      return;
    _loadStarted = true;
    IsBusy = true;
    try
    {
      // The fetch is capped at DefaultMaxRows. TotalRows still reports the package's full size,
      // and that drives the choice between exact and sampled evidence.
      var expansion = await Tools.AE.GetWbsWorkPackageActivitiesAsync(_wp.id, DefaultMaxRows);
      if (expansion is null)
      {
        EvidenceStatusText = "Couldn't load the evidence for this package.";
        MomentumStatusText = "";
        return;
      }

      // Once the load reports the real total, this replaces the rollup-based caption set in the
      // constructor. It is raised by hand because the setter does not notify.
      OpenButtonText = expansion.TotalRows > 0
        ? $"Open the {expansion.TotalRows:N0} activities"
        : "Open the activities";
      RaisePropertyChanged(nameof(OpenButtonText));

      BuildEvidence(expansion);
      BuildDatesAndMomentum(expansion);
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>
  /// Opens a spreadsheet window scoped to the activities at one stage of the mix ladder.
  /// </summary>
  private async Task OpenRungInSpreadsheetAsync(LadderRung_VM rung)
  {
    // An empty rung cannot open anything. Its command's CanExecute comes from
    // CanOpenInSpreadsheet.
    if (rung.Count <= 0)
      return;

    IsBusy = true;
    try
    {
      var ids = await Tools.AE.GetWbsWorkPackageActivityIdsAsync(_wp.id, rung.States);
      // The ids are fetched again at click time, so activities may have left the state since the
      // ladder was built.
      if (ids.Count == 0)
      {
        Display.Notify("No activities", $"No activities remain at \"{rung.Label}\".", WpfInterop.Display2.Category.Error);
        return;
      }
      await OpenSpreadsheet.Go_FromSelectedActivities(ids);
    }
    catch (Exception ex)
    {
      Display.Notify("Error opening spreadsheet", ex.Message, WpfInterop.Display2.Category.Error);
    }
    finally
    {
      IsBusy = false;
    }
  }

  /// <summary>Builds the evidence blocks: exact when every activity was fetched, sampled otherwise.</summary>
  private void BuildEvidence(WbsWorkPackageActivities expansion)
  {
    EvidenceBlocks.Clear();
    if (expansion.Activities.Count == 0)
    {
      EvidenceKickerText = BuildEvidenceKickerText(expansion.TotalRows);
      EvidenceStatusText = "No field activities yet.";
      EvidenceMoreText = "";
      return;
    }

    EvidenceStatusText = "";

    // An exact view is possible only when the fetch returned every row.
    if (expansion.TotalRows <= expansion.MaxRows)
      BuildEvidenceExact(expansion);
    else
      BuildEvidenceSampled(expansion);
  }

  private string BuildEvidenceKickerText(int totalRows)
  {
    var kicker = $"FIELD ACTIVITIES · {totalRows:N0}";
    if (totalRows <= 0)
      return kicker;
    var stateCounts = _rollup?.StateCounts;
    // The signed-off count comes from the rollup, so it stays correct when the fetched rows are
    // capped.
    int approved = stateCounts?.GetValueOrDefault(SignedOffStateCode) ?? 0;
    return $"{kicker} · {approved:N0} SIGNED OFF";
  }

  /// <summary>Used when every activity fits within the fetch cap: one block per activity, ordered by weight.</summary>
  private void BuildEvidenceExact(WbsWorkPackageActivities expansion)
  {
    EvidenceKickerText = BuildEvidenceKickerText(expansion.TotalRows);
    // Weight-ascending order, so blocks of the same stage sit together.
    var orderedActivities = expansion.Activities
      .OrderBy(a => _weights.WeightFor((int)a.Activity.C));

    foreach (var a in orderedActivities)
    {
      var state = a.Activity.C;
      var brush = ProofCardStateColours.BrushFor((int)state);
      var label = ProofCardStateColours.LabelFor((int)state);
      var started = a.StartedTicks is { } ticks
        ? $" · started {new DateTime(ticks):d MMM}"
        : "";
      // Accepted-when keeps time-of-day precision here - this tooltip is one specific activity.
      var accepted = a.AcceptedTicks is { } acceptedAt
        ? $" · accepted {new DateTime(acceptedAt):d MMM HH:mm}"
        : "";
      var tooltip = $"{a.Activity.D} · {label}{started}{accepted}";
      EvidenceBlocks.Add(new()
      {
        Fill = brush,
        Tooltip = tooltip,
      });
    }
    EvidenceMoreText = "";
  }

  /// <summary>
  /// Sampled when the package is bigger than the fetch cap: the same stage mix as the ladder, scaled to
  /// the block count so the block proportions match the package's state distribution.
  /// </summary>
  private void BuildEvidenceSampled(WbsWorkPackageActivities expansion)
  {
    var total = expansion.TotalRows;
    var slots = EvidenceBlockCount;
    // This is the number of activities each block stands for, rounded half away from zero. For
    // example, 1,000 activities over 400 slots gives 2.5, shown as 3. It is at least 1 whatever
    // the ratio.
    var blocksPerActivity = slots > 0 ? Math.Max(1, (int)Math.Round((double)total / slots, MidpointRounding.AwayFromZero)) : 1;

    EvidenceKickerText = BuildEvidenceKickerText(total);

    // Without rungs there are no package-wide counts to scale, so the fetched page, at most the
    // fetch cap, is drawn one block per activity instead.
    if (LadderRungs.Count == 0)
    {
      // No per-rung distribution available - fall back to the fetched page.
      BuildEvidenceExact(expansion);
      EvidenceKickerText = BuildEvidenceKickerText(total);
      EvidenceMoreText = $"{total:N0} activities · package-wide mix unavailable, showing the returned page";
      return;
    }

    // Block counts follow the ladder's per-state counts rather than the fetched page, so the
    // proportions reflect the whole package.
    var blockCounts = AllocateByLargestRemainder(LadderRungs.Select(r => r.Count).ToList(), slots);
    for (var i = 0; i < LadderRungs.Count; i++)
    {
      var blockCount = blockCounts[i];
      if (blockCount <= 0) continue;
      var rung = LadderRungs[i];
      var tooltip = $"{rung.Label} · about {blocksPerActivity:N0} activities per block";
      for (var b = 0; b < blockCount; b++)
        EvidenceBlocks.Add(new EvidenceBlock_VM
        {
          Fill = rung.DotBrush,
          Tooltip = tooltip,
        });
    }
    EvidenceMoreText = $"{total:N0} activities shown as {slots:N0} blocks · each block ≈ {blocksPerActivity:N0} activities";
  }

  /// <summary>
  /// Largest-remainder split: each count gets a share proportional to its count, floored, with at least one
  /// slot for every non-empty count; spare slots go to the largest fractional remainders.
  /// Over-allocation (possible only when the non-empty count itself exceeds totalSlots) is trimmed
  /// back from the largest allocation, one at a time, never below one.
  /// </summary>
  private static List<int> AllocateByLargestRemainder(IReadOnlyList<int> counts, int totalSlots)
  {
    var result = new int[counts.Count];
    var grandTotal = counts.Sum(c => (long)c);
    if (grandTotal <= 0 || totalSlots <= 0)
      return result.ToList();

    var shares = new double[counts.Count];
    for (var i = 0; i < counts.Count; i++)
      shares[i] = counts[i] * (double)totalSlots / grandTotal;

    for (var i = 0; i < counts.Count; i++)
      result[i] = counts[i] > 0 ? Math.Max(1, (int)Math.Floor(shares[i])) : 0;

    // This can go negative only when the one-slot minimum lifted small shares. For example, five
    // counts of 1 with 3 slots floor to 0 each, are lifted to 1, and give a total of 5, which is 2
    // over.
    var remaining = totalSlots - result.Sum();

    if (remaining > 0)
    {
      var byFractional = Enumerable.Range(0, counts.Count)
        .Where(i => counts[i] > 0)
        .OrderByDescending(i => shares[i] - Math.Floor(shares[i]))
        .ToList();

      // Spare slots go round-robin in order of largest fractional part. The modulo lets the loop
      // wrap if there are more spare slots than non-empty counts.
      var slot = 0;
      while (remaining > 0 && byFractional.Count > 0)
      {
        result[byFractional[slot % byFractional.Count]]++;
        remaining--;
        slot++;
      }
    }
    else if (remaining < 0)
    {
      var byAllocation = Enumerable.Range(0, counts.Count)
        .Where(i => counts[i] > 0)
        .OrderByDescending(i => result[i])
        .ToList();

      var slot = 0;
      // Trimming never takes an allocation below one. When every allocation is already one, no
      // step can reduce the excess, so the guard is what stops the loop. The result can then sum
      // to more than totalSlots.
      var guard = 0;
      while (remaining < 0 && byAllocation.Count > 0 && guard++ < 100_000)
      {
        var i = byAllocation[slot % byAllocation.Count];
        if (result[i] > 1)
        {
          result[i]--;
          remaining++;
        }
        slot++;
      }
    }

    return result.ToList();
  }

  private void ApplyProgressDates()
  {
    // Stage 2 return boundary: the progress record's actual dates; unknown dates read "not yet".
    ReturnActualStartText = _progress.ActualStart is { } returnStart ? FormatDate(returnStart) : "not yet";
    // Both return dates follow _progress, so they are redrawn whenever the loaded activities
    // change it.
    ReturnActualFinishText = _progress.ActualFinish is { } returnFinish ? FormatDate(returnFinish) : "not yet";

    if (_progress.ActualStart is { } actualStart)
    {
      ActualStartText = FormatDate(actualStart);
      var plannedStart = _wp.StartDate_planned;
      if (plannedStart is { } ps)
      {
        // Only whole dates are compared, so the time of day never shifts the variance.
        var (text, isException) = DescribeVariance((actualStart.Date - ps.Date).TotalDays);
        ActualStartVarianceText = " · " + text;
        ActualStartVarianceIsException = isException;
      }
      else
      {
        ActualStartVarianceText = "";
        ActualStartVarianceIsException = false;
      }
    }
    else
    {
      ActualStartText = "not yet";
      ActualStartVarianceText = "";
      ActualStartVarianceIsException = false;
    }
  }

  /// <summary>Actual dates, momentum forecast and the weekly signature strip, all from the loaded activities.</summary>
  private void BuildDatesAndMomentum(WbsWorkPackageActivities expansion)
  {
    LastSignedText = expansion.LastSignedTicks is { } lt ? FormatDate(new DateTime(lt)) : "—";

    // The progress dates are refreshed only when the loaded activities' dates differ from the rollup's.
    var actualStart = expansion.StartedTicks is { } st ? new DateTime(st) : (DateTime?)null;
    var actualFinish = expansion.AcceptedTicks is { } ft ? new DateTime(ft) : (DateTime?)null;
    // Actual dates from the loaded activities override the rollup's. The variance lines are
    // redrawn only when the dates actually changed.
    if (_progress.ActualStart != actualStart || _progress.ActualFinish != actualFinish)
    {
      _progress = _progress with { ActualStart = actualStart, ActualFinish = actualFinish };
      ApplyProgressDates();
    }

    // Remaining is the loaded total minus the signed-off count from the rollup, clamped at zero.
    // It uses the rollup's counts, not the fetched rows, because the fetch is capped.
    var remaining = Math.Max(0, expansion.TotalRows - (_rollup?.StateCounts?.GetValueOrDefault(SignedOffStateCode) ?? 0));
    // The planned finish, falling back to the due date, is the comparison target.
    var plannedFinish = _wp.FinishDate_planned ?? _wp.DueDate_planned;
    // Once there is an actual finish, the forecast is skipped and the actual finish line set above
    // stays as it is.
    var finished = _progress.ActualFinish is not null;

    if (finished)
    {
      DateTime actual = _progress.ActualFinish!.Value;
      ActualFinishText = FormatDate(actual);
      if (plannedFinish is { } pf)
      {
        var (text, isException) = DescribeVariance((actual.Date - pf.Date).TotalDays);
        ActualFinishVarianceText = " · " + text;
        ActualFinishVarianceIsException = isException;
      }
      else
      {
        ActualFinishVarianceText = "";
        ActualFinishVarianceIsException = false;
      }
    }

    if (expansion.Signatures.Count == 0)
    {
      MomentumStatusText = "No signatures yet.";
      SparkBars.Clear();
      // An empty signature list always yields no forecast. This call still runs so that the finish
      // line and the "no pace yet" text get set.
      BuildMomentum(expansion.Signatures, remaining, DateTime.Today, plannedFinish, finished);
      return;
    }

    MomentumStatusText = "";
    BuildSparkline(expansion, remaining, plannedFinish, finished);
  }

  /// <summary>
  /// One bar per week from the weekly signature counts, plus ghost weeks up to the target finish.
  /// </summary>
  private void BuildSparkline(WbsWorkPackageActivities expansion, int remaining, DateTime? targetFinish, bool finished)
  {
    SparkBars.Clear();

    // Signatures are keyed by the Monday of their week. ToDictionary throws if two entries fall in
    // the same Monday week.
    var byWeek = expansion.Signatures.ToDictionary(s => MondayOf(s.WeekStart), s => s.Count);
    var orderedWeeks = byWeek.Keys.OrderBy(w => w).ToList();
    // The caller runs this only when there is at least one signature, so index 0 exists.
    var firstWeek = orderedWeeks[0];
    var lastSignedWeek = orderedWeeks[^1];

    // The far edge of the sparkline is the later of the week of the last signature and the week of the
    // target finish, so ghost bars show the weeks still to come up to that date.
    DateTime sparkEdge = lastSignedWeek;
    if (targetFinish is { } pf && MondayOf(pf) > sparkEdge)
      sparkEdge = MondayOf(pf);

    // Worked example: a target finish five weeks after the last signed week gives 5 ghost bars. A
    // target earlier than the last signed week gives none, and the count is capped at 12.
    var ghostRequired = (int)Math.Round((sparkEdge - lastSignedWeek).TotalDays / 7.0);
    var ghostCount = Math.Clamp(ghostRequired, 0, 12);

    var weeks = new List<(DateTime Week, int Count, bool Ghost)>();
    // Weeks with no signatures between the first and last signed week are filled in with zero
    // bars, so the strip keeps even spacing.
    for (var w = firstWeek; w <= lastSignedWeek; w = w.AddDays(7))
      weeks.Add((w, byWeek.GetValueOrDefault(w), false));
    for (var g = 1; g <= ghostCount; g++)
      weeks.Add((lastSignedWeek.AddDays(7 * g), 0, true));

    // Keep the last 16 weeks (signed + ghost) - enough to read the run-up without the bars collapsing
    // to slivers on a long package.
    const int maxBars = 16;
    if (weeks.Count > maxBars)
      weeks = weeks.Skip(weeks.Count - maxBars).ToList();

    // The tallest real week scales the bars. Ghost weeks are left out so they cannot affect the
    // scale.
    var maxCount = weeks.Where(w => !w.Ghost).Select(w => w.Count).DefaultIfEmpty(0).Max();
    foreach (var wk in weeks)
    {
      // Ghost bars sit at a fixed height; real weeks keep a small floor so a quiet week still shows.
      var height = wk.Ghost
        ? 0.35
        : maxCount > 0 ? Math.Max(0.06, (double)wk.Count / maxCount) : 0.06;
      var tooltip = wk.Ghost
        ? $"Week of {wk.Week:d MMM} — not yet reached"
        : $"Week of {wk.Week:d MMM} · {wk.Count:N0} signature{(wk.Count == 1 ? "" : "s")}";
      SparkBars.Add(new SparkBar_VM
      {
        BarHeight = Math.Max(2, height * 32),
        IsGhost = wk.Ghost,
        Tooltip = tooltip,
      });
    }

    BuildMomentum(expansion.Signatures, remaining, lastSignedWeek, targetFinish, finished);
  }

  /// <summary>Momentum → delivery outlook. Never writes the sheet.</summary>
  private void BuildMomentum(IReadOnlyList<WbsWeeklySignature> signatures, int remaining, DateTime lastRealWeek, DateTime? targetFinish, bool finished)
  {
    // A finished package never gets a forecast, so BuildMomentum leaves ActualFinishText as
    // BuildDatesAndMomentum set it.
    var forecast = finished ? null : ComputeMomentumForecast(signatures, remaining, lastRealWeek, targetFinish);

    if (!finished)
    {
      if (forecast is null)
      {
        ActualFinishText = "not yet";
        ActualFinishVarianceText = "";
        ActualFinishVarianceIsException = false;
      }
      else
      {
        ActualFinishText = "not yet · forecast " + FormatDate(forecast.ProjectedDate);
        ActualFinishVarianceText = string.IsNullOrEmpty(forecast.VarianceWords) ? "" : " · " + forecast.VarianceWords;
        ActualFinishVarianceIsException = forecast.VarianceIsException;
      }
    }

    // This is checked before the forecast result, because ComputeMomentumForecast returns null
    // both when nothing remains and when there is no pace.
    if (remaining <= 0)
    {
      ForecastText = "all signed";
      ForecastIsGood = true;
      ForecastIsWarning = false;
      return;
    }
    if (forecast is null)
    {
      ForecastText = $"{remaining:N0} remaining · no pace yet";
      ForecastIsGood = false;
      ForecastIsWarning = false;
      return;
    }
    if (targetFinish is null)
    {
      ForecastText = $"{remaining:N0} remaining · at this pace, last signature around {FormatDate(forecast.ProjectedDate)}";
      ForecastIsGood = false;
      ForecastIsWarning = false;
      return;
    }
    ForecastText = $"{remaining:N0} remaining · at this pace {forecast.VarianceWords}";
    ForecastIsGood = !forecast.VarianceIsException;
    ForecastIsWarning = forecast.VarianceIsException;
  }

  private sealed record MomentumForecast(
    DateTime ProjectedDate, double DeltaDays, string VarianceWords, bool VarianceIsException);

  private static MomentumForecast? ComputeMomentumForecast(
    IReadOnlyList<WbsWeeklySignature> signatures, int remaining, DateTime lastRealWeek, DateTime? targetFinish)
  {
    if (remaining <= 0)
      return null;
    // Recent weeks only - a package that started slowly then accelerated shouldn't be forecast off its
    // whole history; this is "what's the pace this week," not "what's the average since day one."
    const int recentWindowWeeks = 4;
    // The most recent weeks are chosen by WeekStart, whatever order the list arrives in. With
    // fewer than four weeks, the average uses only those weeks.
    var recent = signatures.OrderByDescending(s => s.WeekStart).Take(recentWindowWeeks).ToList();
    var avg = recent.Count > 0 ? recent.Average(s => (double)s.Count) : 0;
    // A zero average means no pace can be measured. Returning null here also keeps the division on
    // the next line away from zero.
    if (avg <= 0)
      return null;
    // Worked example: recent weekly counts of 10, 6, 8 and 4 average 7. With 30 remaining, that is
    // ceil(4.29) = 5 weeks, so the projection is 35 days after the last real week. Rounding up
    // means a partial week counts as a full week.
    var weeksNeeded = Math.Ceiling(remaining / avg);
    DateTime projected = lastRealWeek.AddDays(weeksNeeded * 7);

    // No planned finish on the record → still expose the raw projection, but no comparison/variance word
    // (caller shows the plain forecast line only).
    if (targetFinish is not { } target)
      return new MomentumForecast(ProjectedDate: projected, DeltaDays: 0, VarianceWords: "", VarianceIsException: false);

    var deltaDays = (projected.Date - target.Date).TotalDays;
    var (words, variance) = DescribeVariance(deltaDays);
    return new MomentumForecast(ProjectedDate: projected, DeltaDays: deltaDays, VarianceWords: words, VarianceIsException: variance);
  }

  private static (string Text, bool IsException) DescribeVariance(double deltaDays)
  {
    // Worked examples: 3 days reads "3 days after plan". 20 days rounds to 3 weeks. 100 days is 14
    // weeks, which is past the 10-week limit, so it reads round(100 / 30.4368) = 3 months. Only a
    // late result counts as an exception; an early one does not.
    var rounded = (int)Math.Round(deltaDays);
    if (rounded == 0)
      return ("on plan", false);
    var late = rounded > 0;
    var days = Math.Abs(rounded);
    string word;
    if (days < 14)
      word = $"{days} day{(days == 1 ? "" : "s")}";
    else
    {
      var weeks = (int)Math.Round(days / 7.0);
      if (weeks < 10)
        word = $"{weeks} week{(weeks == 1 ? "" : "s")}";
      else
      {
        var months = Math.Max(1, (int)Math.Round(days / 30.4368));
        word = $"{months} month{(months == 1 ? "" : "s")}";
      }
    }
    return (word + " " + (late ? "after plan" : "before plan"), late);
  }

  /// <summary>Invariant culture so the copy stays consistent.</summary>
  private static string FormatDate(DateTime d)
    => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

  private static DateTime MondayOf(DateTime d)
  {
    d = d.Date;
    // DayOfWeek.Monday == 1, Sunday == 0 → (dow - 1 + 7) % 7 == 0 for Monday, 6 for Sunday.
    var offset = ((int)d.DayOfWeek - 1 + 7) % 7;
    return d.AddDays(-offset);
  }

  // === Stage mix: the reconciling ladder ===

  /// <summary>
  /// The ladder, driven by <see cref="ProgressWeights"/>. Each rung's contribution is the count of activities
  /// at that state times the project's weight for the state, divided by the total activity count, so the
  /// rungs sum to the signed percent. The exception states are combined into one rung.
  /// </summary>
  private static List<LadderRung_VM> BuildLadderRungs(IReadOnlyDictionary<int, int>? stateCounts, ProgressWeights weights)
  {
    var rungs = new List<LadderRung_VM>();
    // No distribution - no rungs at all.
    if (stateCounts is null || stateCounts.Count == 0)
      return rungs;

    // Percentage states only, so the ladder sums to the signed percentage.
    long totalActivities = stateCounts
      .Where(kv => kv.Key != NonPercentageStateCode)
      .Sum(kv => (long)Math.Max(0, kv.Value));

    foreach (var rung in ProofCardStateColours.MainRungs)
    {
      var rungState = rung.States[0];
      var count = stateCounts.GetValueOrDefault(rungState);
      var weight = weights.WeightFor(rungState);
      // Worked example: 50 activities at weight 100 and 50 at weight 50, with 100 in total, give
      // 50.0 + 25.0 = 75.0 percentage points. Each rung reads only its first state.
      var percentContribution = totalActivities > 0 ? count * (double)weight / totalActivities : 0;
      rungs.Add(new LadderRung_VM
      {
        Label = rung.Label,
        Count = count,
        Weight = weight,
        CountsAsText = $"{weight}%",
        CountsAsTooltip =
          $"An activity at this stage counts as {weight}% complete in the signed percent. " +
          "The project's weight table, set under Configure Project.",
        ContributesText = percentContribution.ToString("0.0", CultureInfo.InvariantCulture),
        ContributesTooltip = count <= 0
          ? "0 activities at this stage — contributes nothing to the signed percent."
          : $"{count:N0} activities × {weight}% ÷ {totalActivities:N0} total activities = {percentContribution.ToString("0.0", CultureInfo.InvariantCulture)} percentage points of the signed percent.",
        DotBrush = ProofCardStateColours.BrushFor(rungState),
        States = new[] { rungState },
      });
    }

    // Combined exception rung: its states summed into one row.
    var exceptionRung = ProofCardStateColours.ExceptionRung;
    // The exception states are combined into one row. Its contribution is the sum of each state's
    // count times weight, and it is added only when at least one of those activities exists.
    var exceptionCount = exceptionRung.States.Sum(s => stateCounts.GetValueOrDefault(s));
    if (exceptionCount > 0)
    {
      var percentContribution = 0.0;
      var nameTooltips = new List<string>();
      var luggageLines = new List<string>();
      var mathTerms = new List<string>();
      foreach (var state in exceptionRung.States)
      {
        var count = stateCounts.GetValueOrDefault(state);
        if (count <= 0) continue;
        var weight = weights.WeightFor(state);
        // Every exception state must have an entry in ExceptionStateLabels; otherwise the indexer
        // throws.
        var label = ProofCardStateColours.ExceptionStateLabels[state];
        var term = totalActivities > 0 ? count * (double)weight / totalActivities : 0;
        percentContribution += term;
        nameTooltips.Add($"{count:N0} {label}");
        luggageLines.Add($"{label}: {weight}%");
        mathTerms.Add($"{count:N0} × {weight}%");
      }
      rungs.Add(new LadderRung_VM
      {
        Label = exceptionRung.Label,
        LabelTooltip = string.Join(" · ", nameTooltips),
        Count = exceptionCount,
        Weight = 0,
        CountsAsText = "mixed",
        CountsAsTooltip = string.Join(" · ", luggageLines),
        ContributesText = percentContribution.ToString("0.0", CultureInfo.InvariantCulture),
        ContributesTooltip = totalActivities <= 0
          ? "0 activities at this stage — contributes nothing to the signed percent."
          : $"({string.Join(" + ", mathTerms)}) ÷ {totalActivities:N0} total activities = {percentContribution.ToString("0.0", CultureInfo.InvariantCulture)} percentage points of the signed percent.",
        DotBrush = ProofCardStateColours.BrushFor(exceptionRung.States[0]),
        States = exceptionRung.States,
      });
    }

    return rungs;
  }

  /// <summary>
  /// Strips a leading P6 task code + separator, and a trailing parent folder name + separator, from the
  /// activity name so the bold title carries only the activity-specific words. Separators tried: " - " and
  /// " · "; each strip runs once, task code first, parent second.
  /// </summary>
  private static string StripDuplicateTitleParts(string rawName, string taskCode, string parentFolderName)
  {
    var name = rawName;

    // The task code must be a case-sensitive prefix of the name. After it is removed, only the
    // first matching separator is removed too, so "A100 - Pour slab" becomes "Pour slab". A name
    // that starts with the code but has no separator after it keeps the remainder as is.
    if (!string.IsNullOrEmpty(taskCode) && name.StartsWith(taskCode, StringComparison.Ordinal))
    {
      name = name[taskCode.Length..];
      foreach (var sep in TitleSeparators)
        if (name.StartsWith(sep, StringComparison.Ordinal))
        {
          name = name[sep.Length..];
          break;
        }
    }

    if (!string.IsNullOrEmpty(parentFolderName))
    {
      foreach (var sep in TitleSeparators)
      {
        // Only a trailing parent name that has a separator in front of it is removed. A name that
        // merely ends with the parent's words, with no " - " or " · " before them, is left whole.
        var tail = sep + parentFolderName;
        if (name.EndsWith(tail, StringComparison.Ordinal))
        {
          name = name[..^tail.Length];
          break;
        }
      }
    }

    return name;
  }

  private static readonly string[] TitleSeparators = { " - ", " · " };
}
