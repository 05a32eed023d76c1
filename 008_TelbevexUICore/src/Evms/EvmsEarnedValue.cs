using System;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Business.Evms
{
    /// <summary>
    /// One activity's earned-value figures in hours. The indices and the estimate at completion
    /// are null when their divisor is zero.
    /// </summary>
    public sealed record EvmsEarnedValueResult(
        double Bcws,
        double Bcwp,
        double Acwp,
        double PercentComplete,
        EvTechnique TechniqueApplied,
        string Note)
    {
        public double CostVariance => Bcwp - Acwp;
        public double ScheduleVariance => Bcwp - Bcws;
        public double? CostPerformanceIndex => Acwp > 0 ? Bcwp / Acwp : null;
        public double? SchedulePerformanceIndex => Bcws > 0 ? Bcwp / Bcws : null;
        /// <summary>Budget at completion (the planned hours) over CPI.</summary>
        public double? EstimateAtCompletion => CostPerformanceIndex is double cpi && cpi > 0 ? Bcws / cpi : null;
    }

    /// <summary>
    /// Earned value of one activity from its planned hours, booked hours, technique and state.
    /// Progress comes from the sign-off state, never from a reported figure.
    /// </summary>
    public static class EvmsEarnedValue
    {
        public static EvmsEarnedValueResult Compute(double plannedHours, double actualHours, EvTechnique technique, ActivityInstance.State state)
        {
            string note = "";
            EvTechnique applied = technique;
            double pct;
            switch (technique)
            {
                case EvTechnique.FiftyFifty:
                    pct = state == ActivityInstance.State.PC_Accepted ? 1
                        : state is ActivityInstance.State.None or ActivityInstance.State.PC_Created ? 0 : 0.5;
                    break;
                case EvTechnique.PercentComplete:
                    pct = ProgressWeights.Default.WeightFor((int)state) / 100.0;
                    break;
                case EvTechnique.LOE:
                    pct = plannedHours > 0 ? 1 : 0;
                    note = "Level of effort earns to plan, so it shows no schedule variance.";
                    break;
                case EvTechnique.ZeroHundred:
                    pct = state == ActivityInstance.State.PC_Accepted ? 1 : 0;
                    break;
                default:
                    // No technique, or one that is not computed per activity: earned on acceptance.
                    applied = EvTechnique.ZeroHundred;
                    pct = state == ActivityInstance.State.PC_Accepted ? 1 : 0;
                    note = technique == EvTechnique.Unset
                        ? "No earned-value technique is set; 0 / 100 is applied."
                        : $"{technique} is not computed per activity; 0 / 100 is applied.";
                    break;
            }
            double bcws = Math.Max(plannedHours, 0);
            return new EvmsEarnedValueResult(bcws, bcws * pct, Math.Max(actualHours, 0), pct, applied, note);
        }
    }
}
