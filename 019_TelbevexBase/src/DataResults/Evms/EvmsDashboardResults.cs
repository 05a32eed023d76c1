/*
 * Immutable records hold earned-value figures at project, folder and activity level, and compute
 * variances and ratios each time they are read rather than storing them. Each ratio checks that
 * its divisor is greater than zero, so a zero or negative divisor gives null, or 0 for PctEarned,
 * instead of infinity or NaN.
 */
namespace Telbevex.Base.DataResults.Evms
{
    /// <summary>Project-level EVMS KPIs.</summary>
    public sealed record EvmsDashboardKpis(
        // counts
        int TotalActivities,
        int WithLinesCount,
        int WithActualsCount,
        int AcceptedCount,
        double BacHours,
        double BacDollars,
        double BcwpHours,
        double BcwpDollars,
        double AcwpHours,
        double AcwpDollars)
    {
        /// <summary>
        /// Positive means more value was earned than spent; BCWP 120 against ACWP 100 gives 20.
        /// </summary>
        public double CvDollars => BcwpDollars - AcwpDollars;
        public double CvHours => BcwpHours - AcwpHours;

        /// <summary>CPI in dollars: EV / AC. Null when AC is zero.</summary>
        public double? Cpi => AcwpDollars > 0 ? BcwpDollars / AcwpDollars : null;
        /// <summary>
        /// Same guard as Cpi but on hours; 80 earned hours over 100 actual hours gives 0.8.
        /// </summary>
        public double? CpiHours => AcwpHours > 0 ? BcwpHours / AcwpHours : null;

        /// <summary>EAC: BAC × AC / EV. Null when EV is zero.</summary>
        public double? EacDollars => BcwpDollars > 0 ? BacDollars * AcwpDollars / BcwpDollars : null;
        /// <summary>
        /// Scales budget by actual over earned; BAC 1000 hours, ACWP 50, BCWP 40 gives 1250.
        /// </summary>
        public double? EacHours => BcwpHours > 0 ? BacHours * AcwpHours / BcwpHours : null;

        /// <summary>% of BAC earned: BCWP / BAC, 0 when BAC is zero.</summary>
        public double PctEarned => BacDollars > 0 ? BcwpDollars / BacDollars : 0;
    }

    /// <summary>One folder's EVMS roll-up.</summary>
    public sealed record EvmsDashboardFolder(
        string FolderLabel,
        int ActivityCount,
        int WithLinesCount,
        double BacHours,
        double BacDollars,
        double BcwpHours,
        double BcwpDollars,
        double AcwpHours,
        double AcwpDollars)
    {
        public double CvDollars => BcwpDollars - AcwpDollars;
        public double CvHours => BcwpHours - AcwpHours;
    }

    /// <summary>
    /// Per-activity EVMS values.
    /// </summary>
    public sealed record EvmsDashboardActivityRow(
        int ActivityId,
        string ActivityName,
        string FolderLabel,
        int ActivityState,
        int EvTechnique,
        int LineCount,
        double PctComplete,
        double BcwpFactor,
        double BcwsHours,
        double BcwsDollars,
        double BcwpHours,
        double BcwpDollars,
        double AcwpHours,
        double AcwpDollars)
    {
        public double CvDollars => BcwpDollars - AcwpDollars;
        /// <summary>
        /// Only the dollar CPI exists at activity level, with no hours counterpart.
        /// </summary>
        public double? Cpi => AcwpDollars > 0 ? BcwpDollars / AcwpDollars : null;
    }
}
