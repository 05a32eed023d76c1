namespace Telbevex.Base.Business
{
    /// <summary>
    /// The wording the Schedule Builder's scope line and the Schedule Outline share, so
    /// that the one that prints a report and the one that paints a chart describe a
    /// scope in the same sentences.
    /// </summary>
    public static class ScheduleScopeRules
    {
        /// <summary>
        /// The line the chart wears when no scope is applied - the same words the scope
        /// line has always worn to say the same thing, so a chart open without a filter
        /// reads as it always has.
        /// </summary>
        public const string WholeSchedule = "The work packages and their dates are the whole schedule.";

        /// <summary>
        /// The closing words the scope line adds: that the counts follow the scope (or
        /// that the scope holds no activities), and that the packages are whole.
        /// </summary>
        public static string Note(string scopeLine, int? activitiesInScope)
        {
            // An empty or blank scope line yields an empty string and no note at all, not even the
            // whole-schedule sentence.
            if (string.IsNullOrWhiteSpace(scopeLine)) return "";
            // The trailing period is trimmed so the line gets exactly one full stop after it is
            // joined. Only periods at the very end are removed, so "A scope.." becomes "A scope".
            var line = scopeLine.Trim().TrimEnd('.');
            // A null count, meaning unknown, takes the counts-follow branch; only an exact zero
            // reports an empty scope.
            return activitiesInScope == 0
                ? $"{line}. No activities in this scope. {WholeSchedule}"
                : $"{line}. The counts follow this scope. {WholeSchedule}";
        }

        /// <summary>
        /// The words a cleared chart puts in its empty space when nothing is loaded.
        /// Whether a scope is named depends only on whether an in-scope count is given.
        /// </summary>
        public static string NothingToShow(int? activitiesInScope) =>
            activitiesInScope.HasValue
                ? "No work package holds activities in this scope. Untick Hide empty work packages to see the whole schedule."
                : "No work package holds activities. Untick Hide empty work packages to see the whole schedule.";

        /// <summary>
        /// The sentence a package's note gains when the scope narrows inside the
        /// package - which it does exactly when the in-scope count is known and smaller
        /// than the package's whole, non-empty count.
        /// </summary>
        public static string CardNote(int? activitiesInScope, int activitiesInPackage)
            => activitiesInScope is { } inScope && activitiesInPackage > 0 && inScope < activitiesInPackage
                ? inScope != 0
                    ? $"This card is the whole work package. {inScope:N0} of its {activitiesInPackage:N0} activities are in your scope."
                    : $"This card is the whole work package. None of its {activitiesInPackage:N0} activities are in your scope."
                : "";
    }
}
