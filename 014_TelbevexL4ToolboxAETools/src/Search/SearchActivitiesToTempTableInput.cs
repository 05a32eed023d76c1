namespace Telbevex.L4.Toolbox.AE.Tools.Search;

using System.Collections.Generic;

// Input for searching activities into a temp table. Same fields as SearchActivitiesInput
// without MaxResults.
public sealed record SearchActivitiesToTempTableInput(
        int ProjOrTeamAE_id,
        IReadOnlyList<int> VisibleActivityStates,
        string? SearchText);
