using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.ViewModels.Dashboard
{
    /// <summary>
    /// One folder of a pivot tree scope: the leaf values that lead to it, in order, and the
    /// names shown for them. Without names the values are shown.
    /// </summary>
    public sealed class DashboardScopeFolder
    {
        public IReadOnlyList<string> Values { get; }
        public IReadOnlyList<string> Names { get; }

        public DashboardScopeFolder(IReadOnlyList<string>? values, IReadOnlyList<string>? names = null)
        {
            // Values are copied, so a later change to the caller's list leaves identity unchanged.
            Values = values?.ToList() ?? new List<string>();
            // An empty or null names list falls back to the values, so Path always has something
            // to show.
            Names = names is { Count: > 0 } ? names.ToList() : Values;
        }

        /// <summary>The non-empty names joined as a path ("A > B > C").</summary>
        public string Path => string.Join(" > ",
            Names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()));

        /// <summary>Order of values is part of identity; names are not, since a rename must not split history.</summary>
        internal string Key => string.Join("\u001F", Values);
    }
}
