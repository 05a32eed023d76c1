namespace Telbevex.L4.Toolbox.AE.Tools.Search;

using System.Collections.Generic;

// Input for SearchActivitiesTool.
public sealed record SearchActivitiesInput(
        int ProjOrTeamAE_id,
        IReadOnlyList<int> VisibleActivityStates,
        string? SearchText,
        int MaxResults);
