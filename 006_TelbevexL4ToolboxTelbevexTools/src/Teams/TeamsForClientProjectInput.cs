namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams;

/// <summary>Selects the teams of a client's project.</summary>
public sealed record TeamsForClientProjectInput(int ClientId, int ProjectId, bool ApprovedOnly);
