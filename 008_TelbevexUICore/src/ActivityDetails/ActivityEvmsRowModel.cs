using System.Collections.Generic;

namespace Telbevex.UI.Core.ActivityDetails {
    /// <summary>UI-neutral snapshot of one EVM line for an Activity.</summary>
    public sealed record ActivityEvmsRowModel(
        string RoleName, double Rate, string Formula,
        IReadOnlyList<ActivityEvmsVarModel> Variables,
        double? ExplicitHours = null,
        int RelId = 0,
        int AssignmentId = 0,
        double? ActualHours = null);
}
