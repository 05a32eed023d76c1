namespace Telbevex.Base.DataResults
{
    /// <summary>
    /// One user on the project or team users report. <c>d</c> is the display name and
    /// <c>Team</c> the team they are in.
    /// </summary>
    public class spProjectUserReport_Row
    {
        /// <summary>How many columns a user row has, so that a table of users knows its width.</summary>
        public const int ColsToDisplay = 8;

        /// <summary>
        /// The eight properties from here to AppInfo match ColsToDisplay. Adding or dropping one
        /// means changing that count too.
        /// </summary>
        public string d { get; set; }
        /// <summary>
        /// Nullable, so a row can carry no sign-in time at all.
        /// </summary>
        public System.DateTime? LastLoggedIn { get; set; }
        public string Team { get; set; }
        public string Status { get; set; }
        public string Role { get; set; }
        public string Email { get; set; }
        public string Version { get; set; }
        public string AppInfo { get; set; }
    }

    /// <summary>One pivot tree, with who owns it. For the project users report.</summary>
    public class PivotTreeReportRow
    {
        public string OwnerName { get; set; }
        public string OwnerType { get; set; }
        public string PivotTreeName { get; set; }
    }

    /// <summary>
    /// Everything the Project users report needs: the project and team users, the pivot
    /// trees for each, and the activity types.
    /// </summary>
    public class ProjectUserReportData
    {
        /// <summary>
        /// Every list starts empty rather than null, so a report with no rows in a section can
        /// still be looped over without checks.
        /// </summary>
        public System.Collections.Generic.List<spProjectUserReport_Row> ProjectUsers { get; set; } = new();
        public System.Collections.Generic.List<spProjectUserReport_Row> TeamUsers { get; set; } = new();
        /// <summary>
        /// Project and team pivot trees are kept apart, split the same way as the project and team
        /// users above.
        /// </summary>
        public System.Collections.Generic.List<PivotTreeReportRow> ProjectPivotTrees { get; set; } = new();
        public System.Collections.Generic.List<PivotTreeReportRow> TeamPivotTrees { get; set; } = new();
        public System.Collections.Generic.List<ActivityTypeReportRow> ActivityTypes { get; set; } = new();
    }

    /// <summary>
    /// One activity type on the project users report, with the path of the folder it sits in
    /// and its category.
    /// </summary>
    public class ActivityTypeReportRow
    {
        public string FolderPath { get; set; }
        public string ActivityTypeName { get; set; }
        public string Category { get; set; }
    }
}
