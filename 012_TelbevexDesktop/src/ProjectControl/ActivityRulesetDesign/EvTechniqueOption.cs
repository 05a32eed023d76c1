using System.Collections.Generic;
using Telbevex.Base.Business.Evms;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>One row of the EVMS panel's technique picklist — an offered earn technique plus the copy shown to the authoring user.</summary>
    /// <remarks>
    /// <see cref="Value"/> is the resulting earn technique; <see cref="Label"/> is the short
    /// caption and <see cref="Description"/> the longer explanation.
    /// </remarks>
    public sealed record EvTechniqueOption(EvTechnique Value, string Label, string Description)
    {
        /// <summary>The techniques a user can author, in picklist order.</summary>
        public static IReadOnlyList<EvTechniqueOption> Authorable { get; } = new[]
        {
            new EvTechniqueOption(EvTechnique.ZeroHundred, "0 / 100 — earn on acceptance",
                "Earns nothing while the work is in progress, then the full budget the moment the activity is accepted — accepted meaning PC-accepted (final sign-off), not merely submitted. The most conservative technique: choose it when partial progress should never be claimable and only completed, signed-off work should earn value (e.g. discrete deliverables, milestones)."),
            new EvTechniqueOption(EvTechnique.FiftyFifty, "50 / 50 — half on start, half on accept",
                "Earns half the budget as soon as the work starts (the activity moves out of its initial state), and the remaining half once it is accepted. A middle ground that recognises work-in-progress without crediting it in full — choose it where 'started' is a meaningful, verifiable point and the activity is short enough that two steps are enough."),
            new EvTechniqueOption(EvTechnique.PercentComplete, "% Complete — audited sign-off progress",
                "Earns the audited %-complete of the budget, where the percentage is driven by the activity's sign-off state — team-member done → in checking → awaiting final approval → accepted — not a self-reported guess. This is the moat: progress is evidenced by the workflow itself, so earned value can't be inflated. Choose it for substantial activities where graduated, audit-backed credit matters."),
            new EvTechniqueOption(EvTechnique.LOE, "Level of Effort — earns to plan",
                "Earns exactly the planned value at every point in time, regardless of progress, so the technique itself never produces a schedule or cost variance. Choose it for support, supervision and management work whose value accrues steadily with time rather than through discrete deliverables (note: LOE can mask real performance, so keep it off measurable work)."),
        };
    }
}
