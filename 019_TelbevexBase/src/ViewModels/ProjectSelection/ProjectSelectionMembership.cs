namespace Telbevex.Base.ViewModels.ProjectSelection
{
    /// <summary>
    /// One row from the server's joined "my teams with their clients and projects" listing
    /// (<c>ListClientAssetProjectTeams_NE_C</c>). Property names mirror the wire fields
    /// (<c>ClientId</c>, <c>ClientName</c>, <c>AssetId</c>, <c>AssetName</c>, <c>ProjectId</c>, <c>ProjectName</c>,
    /// <c>ProjectState</c>, <c>TeamId</c>, <c>TeamName</c>, <c>TeamRole</c>, <c>PendingAccessRequests</c>).
    /// </summary>
    public sealed record ProjectSelectionMembership(
        int ClientId,
        string? ClientName,
        int AssetId,
        string? AssetName,
        int ProjectId,
        string? ProjectName,
        int ProjectState,
        int TeamId,
        string? TeamName,
        int TeamRole,
        int PendingAccessRequests);
}
