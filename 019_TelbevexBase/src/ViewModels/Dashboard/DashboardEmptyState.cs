namespace Telbevex.Base.ViewModels.Dashboard
{
    /// <summary>
    /// What the Dashboard page and the portal Home say where a work or subject list is empty,
    /// the same words wherever they are shown.
    ///
    /// A TM's own list only ever holds what is assigned to them, so it reads "Nothing is
    /// assigned to you yet"; every other role reads "No activities in this scope". The body
    /// names what to do next, offering Raise only where the person can raise.
    /// </summary>
    public static class DashboardEmptyState
    {
        public const string NothingAssignedTitle = "Nothing is assigned to you yet";

        public const string NoActivitiesTitle = "No activities in this scope";

        /// <summary>The outcome only ever holds what is assigned to the person asking.</summary>
        public static bool IsAssignedOnly(TelbevexConstants.TelbevexRoles role)
            => role == TelbevexConstants.TelbevexRoles.TM;

        /// <summary>
        /// Decided by role rather than by the scope's BrowseMine.
        /// </summary>
        public static string Title(TelbevexConstants.TelbevexRoles role)
            => IsAssignedOnly(role) ? NothingAssignedTitle : NoActivitiesTitle;

        public static string Body(TelbevexConstants.TelbevexRoles role, bool canRaise)
        {
            // The first sentence depends only on role; canRaise changes only the second.
            var whose = IsAssignedOnly(role) ? "Activities assigned to you will show here." : "Pick another scope, or check back when activities are added.";
            var paths = canRaise
                ? "Use Search on the left to find any activity in the project, or Raise to add a new one."
                : "Use Search on the left to find any activity in the project.";
            return whose + " " + paths;
        }
    }
}
