namespace Telbevex.Base.Business.Xer;

/// <summary>
/// A single validation observation found while parsing an XER file.
/// </summary>
public sealed record XerFinding(XerFindingSeverity Severity, string Code, string Message, string Context);

/// <summary>
/// Per-state weights (0–100) used for count-weighted progress.
/// </summary>
public sealed class ProgressWeights
{
    private readonly IReadOnlyDictionary<int, int> _weights;

    public IReadOnlyDictionary<int, int> Weights => _weights;

    public ProgressWeights(IReadOnlyDictionary<int, int> weights)
    {
        ArgumentNullException.ThrowIfNull(weights);

        foreach (var kv in weights)
            if (kv.Value is < 0 or > 100)
                throw new ArgumentOutOfRangeException(nameof(weights), $"Weight for state {kv.Key} must be 0-100, was {kv.Value}.");

        // Copied so later changes to the caller's dictionary cannot bypass the range check.
        _weights = new Dictionary<int, int>(weights);
    }

    /// <summary>Weight for a state; 0 (not earned) for states absent from the scheme.</summary>
    public int WeightFor(int state) => _weights.TryGetValue(state, out int w) ? w : 0;

    /// <summary>
    /// Count-weighted percent complete: Σ(weight × count) / Σ(count) over the supplied per-state
    /// activity counts (state 16 excluded; 0 when no eligible activities).
    /// Rounded to 1 dp.
    /// </summary>
    public double PercentFor(IReadOnlyDictionary<int, int> stateCounts)
    {
        ArgumentNullException.ThrowIfNull(stateCounts);

        long weightedSum = 0;
        long total = 0;
        foreach (var (state, count) in stateCounts)
        {
            // State 16 adds to neither sum, and zero or negative counts are skipped, so they never
            // pull the result down.
            if (state == 16 || count <= 0)
                continue;
            // Widened to long so weight times count cannot overflow int; with weight at most 100,
            // the sum stays well inside long.
            weightedSum += (long)WeightFor(state) * count;
            total += count;
        }

        // Example: 3 activities in state 7 (100) and 1 in state 3 (60) give (300 + 60) / 4 = 90.0.
        return total <= 0 ? 0d : Math.Round((double)weightedSum / total, 1);
    }

    /// <summary>JSON object keyed by ascending state code, e.g. {"1":0,...,"7":100}.</summary>
    public string ToJson()
    {
        var sb = new System.Text.StringBuilder("{");
        bool first = true;
        // Sorted by key so the output is stable whatever order the dictionary enumerates in.
        foreach (var kv in _weights.OrderBy(static kv => kv.Key))
        {
            if (!first) sb.Append(',');
            // Invariant culture keeps negative state codes free of culture-specific signs, so
            // FromJson can read them back.
            sb.Append('"').Append(kv.Key.ToString(System.Globalization.CultureInfo.InvariantCulture))
              .Append("\":").Append(kv.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            first = false;
        }
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// Parses <see cref="ToJson"/> output. Null on malformed JSON or invalid values.
    /// </summary>
    public static ProgressWeights? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object)
                return null;

            var weights = new Dictionary<int, int>();
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                // Names must parse as integers, else the whole input is rejected rather than
                // partly loaded.
                if (!int.TryParse(prop.Name, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int state))
                    return null;
                // Non-integer or out-of-int-range numbers reject the input; fractional weights are
                // not rounded.
                if (prop.Value.ValueKind != System.Text.Json.JsonValueKind.Number || !prop.Value.TryGetInt32(out int w))
                    return null;

                // A repeated key keeps its last value.
                weights[state] = w;
            }

            // Ctor validates range; ArgumentOutOfRangeException from it is caught below.
            return new ProgressWeights(weights);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Default per-state weights; states not listed weigh 0.
    /// </summary>
    public static ProgressWeights Default { get; } = new(new Dictionary<int, int>
    {
        [1] = 0,
        [10] = 0,
        [2] = 5,
        [9] = 5,
        [4] = 5,
        [5] = 5,
        [3] = 60,
        [8] = 60,
        [15] = 60,
        [11] = 75,
        [6] = 95,
        [7] = 100
    });

    /// <summary>
    /// Count-based variant of <see cref="Default"/>: only state 7 earns credit.
    /// </summary>
    public static ProgressWeights CountBased { get; } = new(
        Default.Weights.ToDictionary(static kv => kv.Key, static kv => kv.Key == 7 ? 100 : 0));
}

/// <summary>
/// Computed progress for one WBS branch (work package).
/// </summary>
/// <param name="StateCounts">Activity count per state; state 16 is excluded from the
/// denominator.</param>
/// <param name="PercentOverride">Verbatim percent used only when <paramref name="StateCounts"/>
/// is null or empty.</param>
public sealed record WorkPackageProgress(
    string TaskCode,
    int TotalActivities,
    int ApprovedActivities,
    int StartedActivities,
    DateTime? ActualStart = null,
    DateTime? ActualFinish = null,
    string? Name = null,
    IReadOnlyDictionary<int, int>? StateCounts = null,
    ProgressWeights? Weights = null,
    double? PercentOverride = null)
{
    /// <summary>
    /// Percent complete. Precedence: (1) <see cref="StateCounts"/> → count-weighted via
    /// <see cref="Weights"/> (defaults to <see cref="ProgressWeights.Default"/>); (2)
    /// <see cref="PercentOverride"/>; (3) fallback → <see cref="ApprovedActivities"/> /
    /// <see cref="TotalActivities"/> (0 when no activities). Round to 1 dp.
    /// </summary>
    public double PercentComplete
    {
        get
        {
            // An empty dictionary counts as absent, so the override or the approved ratio applies
            // instead of a 0 result.
            if (StateCounts is { Count: > 0 } counts)
                return (Weights ?? ProgressWeights.Default).PercentFor(counts);
            if (PercentOverride is { } verbatim)
                return Math.Round(verbatim, 1);
            // Guards against division by zero; a non-positive total reads as 0 percent.
            if (TotalActivities <= 0)
                return 0d;
            return Math.Round(100d * ApprovedActivities / TotalActivities, 1);
        }
    }

    /// <summary>Complete when every activity is approved, Active when any have started, else NotStarted.</summary>
    public WorkPackageStatus Status
    {
        get
        {
            // Requiring a positive total stops an empty package from reading as Complete.
            if (TotalActivities > 0 && ApprovedActivities == TotalActivities)
                return WorkPackageStatus.Complete;
            // Any non-zero started count, negative included, marks the package Active.
            if (StartedActivities != 0)
                return WorkPackageStatus.Active;
            return WorkPackageStatus.NotStarted;
        }
    }
}

/// <summary>
/// Options for progress computation.
/// </summary>
public sealed record XerProgressOptions(bool CaseInsensitiveTaskCode = false);
