namespace Telbevex.Base.Business.Evms
{
    /// <summary>
    /// Result of evaluating an EVMS EAC formula.
    /// Mirrors the frontend's <c>EvaluateFormula()</c> contract: when <see cref="Complete"/> is
    /// <c>false</c>, the formula referenced a variable that had no usable value — the caller must
    /// then persist <c>Eac* = NULL</c> rather than the partial sum (spec \u00a72 invariant).
    /// </summary>
    public readonly record struct FormulaResult(double Value, bool Complete, string? Error)
    {
        /// <summary>
        /// Complete results never carry an error.
        /// </summary>
        public static FormulaResult Ok(double value) => new(value, true, null);
        /// <summary>
        /// Value is 0 for incomplete results; callers must check Complete rather than reading the
        /// value.
        /// </summary>
        public static FormulaResult Incomplete(string reason) => new(0, false, reason);
    }

    /// <summary>
    /// Per-ISO-week delta read from <c>dbo.X05_EVMS_ACTIVITY_WEEK</c> for one activity, for the
    /// rolling import's view of what it is about to replace:
    /// the hours/dollars that the current import batch contributed for that week. Summed across
    /// activities and grouped by <see cref="WeekStart"/> (see <see cref="V1EvmsRollingImport"/>),
    /// this is the portion of the EVM curve the current batch holds — exactly what the import
    /// must roll back before adding the new batch, and exactly what a cutoff discards. Owned by
    /// the import, not the evaluator: curve sums and EAC variables don't need weeks at all.
    /// </summary>
    public readonly record struct EvmsWeeklyDelta(DateOnly WeekStart, double HoursDelta, double DollarsDelta);

    /// <summary>
    /// An activity's <c>X05_EVMS_WBS_LINK</c> budget at one WBS revision
    /// (see <see cref="V1EvmsBcwsSource.AnchorsAtRevisionAsync"/>).
    /// </summary>
    public sealed record EvmsBcwsAnchor(
        int ActivityId,
        double BcwsHours,
        double BcwsDollars,
        DateOnly? WindowStart,
        DateOnly? WindowFinish,
        double? WindowDurationDays,
        DateOnly? DueDate);

    /// <summary>
    /// In-memory copy of one week of <c>dbo.X05_EVMS_ACTIVITY_WEEK</c>, summed across the import's
    /// activities (hours and dollars series per week). A week with no data for a category reads
    /// as <c>0</c> on that axis.
    /// </summary>
    public readonly record struct EvmsTimePoint(
        DateOnly WeekStart,
        double BcwsHours,
        double BcwsDollars,
        double BcwpHours,
        double BcwpDollars,
        double AcwpHours,
        double AcwpDollars)
    {
        /// <summary>Cost performance index \u2014 BCWP \u00f7 ACWP; null when ACWP is not positive.</summary>
        public double? Cpi => AcwpDollars > 0 ? BcwpDollars / AcwpDollars : null;

        /// <summary>Schedule performance index \u2014 BCWP \u00f7 BCWS; null when BCWS is not positive.</summary>
        public double? Spi => BcwsDollars > 0 ? BcwpDollars / BcwsDollars : null;
    }
}
