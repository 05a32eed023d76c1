using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Input for Operations Center KPI dashboard.
/// <para>
/// <see cref="TempTableRef"/> names a temp table already populated by the caller.
/// </para>
/// </summary>
public sealed record LoadOperationsDashboardInput(
    string TempTableRef,
    int    ProjectId,
    Obj    ProjectOrTeam);
