using Telbevex.Base.Business;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// Per-role Activity Status grouping views for the spreadsheet technical attributes.
    ///
    /// The general data report builds two group views up front:
    ///
    /// - <see cref="Current"/> — <c>GetGroupedStatesForRole(role, AE, TL, Telbevex, projectScopeFallbackForNoAccess=true)</c>,
    ///   the status list as THIS user configured it ("as configured"). Backs the Activity
    ///   Status column.
    /// - <see cref="ExecutionTeam"/> — the Execution Team scope
    ///   (<see cref="ActivityStateForAppScope.GetStates_TL_AE"/>). Backs the Execution Team
    ///   Status column.
    ///
    /// Both are ORDERED: sorts on these columns read the group's <c>index</c> directly, so
    /// rows are ordered by group.
    ///
    /// Execution-team visibility (<see cref="OffersExecutionTeamStatus"/>): PC/PCA always;
    /// any other role only when it has team access and is in the signoff team.
    /// </summary>
    public sealed class SpreadsheetStatusViews
    {
        /// <summary>Role-visible "as configured" groups (per-app-scope order).</summary>
        public IReadOnlyList<ActivityStateForAppScope> Current { get; init; }

        /// <summary>
        /// Execution-team groups — Execution Team scope.
        /// </summary>
        public IReadOnlyList<ActivityStateForAppScope> ExecutionTeam { get; init; }

        /// <summary>
        /// Whether this query returns Execution Team status as a separate column at all.
        /// PC/PCA always; otherwise the role must have team access AND be in the signoff team.
        /// </summary>
        public static bool OffersExecutionTeamStatus(TelbevexConstants.TelbevexRoles role, bool isSignoffTeam)
        {
            // PC and PCA see the Execution Team column whatever isSignoffTeam says. Every other
            // role needs both team access and signoff-team membership.
            return role == TelbevexConstants.TelbevexRoles.PC
                || role == TelbevexConstants.TelbevexRoles.PCA
                || (TelbevexConstants.HasTeamAccess(role) && isSignoffTeam);
        }

        /// <summary>
        /// Compute both views for this user + scope (projTelbevex null-safe).
        /// </summary>
        /// <param name="executionTeamAE">
        /// The query's Execution Team filter scope. When null, roles with team access fall
        /// back to <paramref name="teamAE"/>; all other roles pass null.
        /// </param>
        public static SpreadsheetStatusViews For(
            TelbevexConstants.TelbevexRoles role,
            Project projAE,
            Team teamAE,
            Project? projTelbevex,
            Team? executionTeamAE = null)
        {
            // A null projTelbevex becomes an empty Project, so both status lookups below always
            // get a non-null project.
            Project projTelbevexSafe = projTelbevex ?? new Project();
            // The Execution Team scope uses the explicit filter team when given. Otherwise it
            // falls back to teamAE only for roles with team access, and passes null for the rest.
            return new SpreadsheetStatusViews
            {
                Current = AppScopeCore.GetGroupedStatesForRole(
                    role, projAE, teamAE, projTelbevexSafe, projectScopeFallbackForNoAccess: true),
                ExecutionTeam = ActivityStateForAppScope.GetStates_TL_AE(
                    executionTeamAE ?? (TelbevexConstants.HasTeamAccess(role) ? teamAE : null),
                    projTelbevexSafe,
                    false)
            };
        }

        /// <summary>
        /// The group list a column draws from: <see cref="Current"/> when no column type is
        /// given, or null for any column that is not a status column.
        /// </summary>
        public IReadOnlyList<ActivityStateForAppScope>? ViewFor(
            QueryColumn.GeneralDataAttributes? gd)
        {
            // A null column type means the Activity Status view. Any non-status column gets no
            // view, so name and sort lookups for it come out empty or null.
            return gd switch
            {
                null => Current,
                QueryColumn.GeneralDataAttributes.ActivityStatus => Current,
                QueryColumn.GeneralDataAttributes.ExecutionTeamStatus => ExecutionTeam,
                _ => null
            };
        }

        /// <summary>
        /// The single "state → which GROUP record" lookup over an order-preserving group
        /// list (stops at the first group containing the state).
        /// </summary>
        public static ActivityStateForAppScope? GroupFor(
            IReadOnlyList<ActivityStateForAppScope>? view,
            ActivityInstance.State state)
        {
            // A missing view resolves no group, so callers fall through to "" or a null sort key.
            if (view == null)
                return null;

            // included_states holds raw int state values, so the enum is compared by its number.
            int stateValue = (int)state;

            // The first matching group wins. If a state sits in two groups, the earlier group
            // decides both its name and its sort key.
            foreach (ActivityStateForAppScope group in view)
            {
                // A group with null included_states is skipped rather than treated as containing
                // nothing that would throw.
                if (group.included_states != null && group.included_states.Contains(stateValue))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Group <c>short_name</c> for a state under the column's chosen status type,
        /// or <c>""</c> when the column is not a status column or the state has no group.
        /// </summary>
        public string NameFor(QueryColumn.GeneralDataAttributes? gd, ActivityInstance.State state)
        {
            // An unresolved group gives "", never null, so cells always get a string.
            return GroupFor(ViewFor(gd), state)?.short_name ?? "";
        }

        /// <summary>
        /// Sort key for a state under the column's chosen status type: its group's own index.
        /// Null is returned only when the state's group cannot be resolved in the column's
        /// group list, never for key 0.
        /// </summary>
        public object? SortKeyFor(QueryColumn.GeneralDataAttributes? gd, ActivityInstance.State state)
        {
            // Name and sort key use the same view and lookup, so a cell's label and its sort
            // position always agree.
            ActivityStateForAppScope? group = GroupFor(ViewFor(gd), state);
            // The index is boxed, so an index of 0 is still a non-null key. Null only means no
            // group was found.
            return group != null ? (object)group.index : null;
        }
    }
}
