namespace Telbevex.UI.Core.Features
{
    /// <summary>
    /// The feature-flag catalog. The numeric values are stable keys.
    /// </summary>
    public enum AppFeature
    {
        /// <summary>
        /// These values are persisted keys, so never renumber them and add new ones at the end.
        /// </summary>
        ResourceRoles = 1,
        Evms = 2,
        ActualHours = 3,
        DependencyMaps = 4,
        EarnedValue = 5,
        Operations = 6,
        WbsScheduling = 7,
        TempTableDiagnostics = 8,
        ModelWindow = 9,
        ConfigProblems = 10,
        RequirementsWorkflow = 11
    }
}
