/*
 * A read-only picker row built from a template: its computed visibilities hide the verb and
 * description lines when they are blank, and Matches decides which rows the search box keeps.
 */
using System.Windows;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.RaiseActivityPicker {
    /// <summary>One choice in the activity picker — an available activity template.</summary>
    public class RaiseActivityOptionRow {
        public int TemplateId { get; init; }
        public int RulesetId { get; init; }
        public string Name { get; init; } = "";
        public ActivityTemplate? Template { get; init; }
        public string? Verb { get; init; }
        public string? Description { get; init; }
        public Visibility VerbVisibility => string.IsNullOrWhiteSpace(Verb) ? Visibility.Collapsed : Visibility.Visible;
        public Visibility DescriptionVisibility => string.IsNullOrWhiteSpace(Description) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// A blank search matches every row; otherwise the trimmed text is tested as a
        /// case-insensitive substring of Name, Verb or Description, so "  rev " matches a Name of
        /// "Review".
        /// </summary>
        public bool Matches (string? search) {
            if (string.IsNullOrWhiteSpace(search)) return true;
            var s = search.Trim();
            return Name.Contains(s, StringComparison.OrdinalIgnoreCase)
                || (Verb?.Contains(s, StringComparison.OrdinalIgnoreCase) ?? false)
                || (Description?.Contains(s, StringComparison.OrdinalIgnoreCase) ?? false);
        }
    }
}
