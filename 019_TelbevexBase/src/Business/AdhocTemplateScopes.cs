namespace Telbevex.Base.Business;

using static TelbevexConstants;

/// <summary>
/// What an ad-hoc request for a template may ask for: the whole project's catalogue, one team's, or nothing at all.
/// </summary>
public static class AdhocTemplateScopes
{
    public static AdhocTemplateScope Resolve(TelbevexRoles role, int teamTelbevexId)
    {
        // Project access wins even with no team id; team access counts only with a positive team
        // id, e.g. a team role with id 0 gets None.
        if (HasProjectAccess(role)) return AdhocTemplateScope.Project;
        if (HasTeamAccess(role) && teamTelbevexId > 0) return AdhocTemplateScope.Team;
        return AdhocTemplateScope.None;
    }
}
