using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.ViewModels.Pivot
{
    // A folder's hover text: its relationship label, prefixed with the level
    // it sits at, followed by the classification's attributes:
    //
    //     Level 3: species
    //     name: description
    public static class PivotFolderToolTipRules
    {
        public sealed record AttributeText(string Name, string Description);

        /// <summary>
        /// Composed tooltip for one folder, or null when there is nothing to
        /// show.  The level and the owning relationship lead; each attribute
        /// follows, with its definition - name and description both
        /// non-empty, neither equal - and under the bare name otherwise
        /// (unless the relationship line already names it).
        /// </summary>
        public static string? Compose(
            int levelNumber,
            string? levelName,
            IEnumerable<AttributeText> attributes)
        {
            var lines = new List<string>();

            // A null or blank level leaves no leading line, and the level number is then dropped
            // as well.
            var level = (levelName ?? "").Trim();
            if (level.Length > 0)
                lines.Add(levelNumber > 0 ? "Level " + levelNumber + ": " + level : level);

            // The relationship line's comma-separated types - a bare attribute
            // name already among them is skipped.
            var relTypes = new HashSet<string>(
                level.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                StringComparer.OrdinalIgnoreCase);

            foreach (var attr in attributes ?? Enumerable.Empty<AttributeText>())
            {
                // A null attribute element would throw here; only null names and descriptions are
                // tolerated.
                var name = (attr.Name ?? "").Trim();
                var desc = (attr.Description ?? "").Trim();
                if (name.Length == 0 && desc.Length == 0) continue;

                if (name.Length == 0)
                {
                    lines.Add(desc);                 // an unnamed attribute's definition
                    continue;
                }

                // A name with no definition - or whose definition just restates
                // it - would read as "Name: Name", as would a type line already
                // naming it: show the name.
                if (desc.Length == 0 || string.Equals(desc, name, StringComparison.OrdinalIgnoreCase))
                {
                    if (!relTypes.Contains(name)) lines.Add(name);
                    continue;
                }

                lines.Add(name + ": " + desc);
            }

            // Lines are joined with the platform newline, and null rather than empty tells the
            // caller to show no tooltip.
            return lines.Count == 0 ? null : string.Join(Environment.NewLine, lines);
        }
    }
}
