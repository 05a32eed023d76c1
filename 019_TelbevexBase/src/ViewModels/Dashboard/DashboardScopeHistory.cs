using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.ViewModels.Dashboard
{
    /// <summary>
    /// One selected location in a pivot tree: several folders, or no folders at all for the whole
    /// tree. This is the unit of navigation — the back/forward stack holds these, never
    /// individual clicks, so back always lands on a completed view.
    ///
    /// Immutable, with value equality, so the history can ask "is this point new" rather than
    /// trusting the caller to remember which point it is on. <see cref="PivotTreeName"/> rides
    /// along for display only and is not part of identity: renaming a tree must not split the
    /// history into two points it cannot tell apart.
    /// </summary>
    public sealed class DashboardScope : IEquatable<DashboardScope>
    {
        /// <summary>
        /// How many named folders a scope can be described by before the description collapses
        /// to its count ("4 folders").
        /// </summary>
        public const int MaxNamedFolders = 3;

        public int PivotTreeId { get; }
        public string PivotTreeName { get; }
        public IReadOnlyList<DashboardScopeFolder> Folders { get; }
        public bool BrowseMine { get; }

        public DashboardScope(int pivotTreeId, string? pivotTreeName,
            IReadOnlyList<DashboardScopeFolder>? folders, bool browseMine)
        {
            // The id alone identifies the tree; the name is kept only for display.
            PivotTreeId = pivotTreeId;
            PivotTreeName = pivotTreeName ?? string.Empty;
            // Folders with no values carry nothing and are dropped.
            Folders = folders?.Where(f => f.Values.Count > 0).ToList() ?? new List<DashboardScopeFolder>();
            BrowseMine = browseMine;
        }

        /// <summary>
        /// No folders is the whole tree.
        /// </summary>
        public bool IsWholeTree => Folders.Count == 0;

        /// <summary>
        /// The scope's location on its own, without the pivot tree it applies to or who it
        /// starts from.
        /// </summary>
        public string Where(bool isTeam)
        {
            if (IsWholeTree)
                return isTeam ? "Entire team" : "Entire project";

            // More than three named folders states the count instead.
            if (Folders.Count > MaxNamedFolders)
                return $"{Folders.Count} folders";

            // With three folders or fewer each one is named by its path, in the order given,
            // though order plays no part in equality.
            return string.Join(", ", Folders.Select(f => f.Path));
        }

        /// <summary>
        /// What a history point needs to say about itself: where it leads and, where the tree
        /// changed, which tree that is in. <paramref name="from"/> is the point this one is being
        /// written down against; null means there is no earlier point to compare with.
        /// </summary>
        /// <remarks>
        /// Where the person changed, the point names it: "Assigned To Me" or "Entire Team". For
        /// the whole tree of a team it names the person and nothing else.
        /// </remarks>
        public string Describe(DashboardScope? from, bool isTeam, bool canToggleBrowse)
        {
            // With no earlier point, whoever is selected is named, as long as the person can
            // toggle.
            var whoChanged = canToggleBrowse && (from == null || from.BrowseMine != BrowseMine);
            string label = BrowseMine ? "Assigned To Me" : "Entire Team";

            // For a team's whole tree the person label stands in place of "Entire team" rather
            // than following it.
            string line = (whoChanged && IsWholeTree && isTeam)
                ? label
                : Where(isTeam);

            // The tree is named only when it differs from the point before, and never when its
            // name is empty.
            if (from != null && from.PivotTreeId != PivotTreeId && PivotTreeName.Length > 0)
                line += " in " + PivotTreeName;

            // Adds the person label, unless it has already replaced the whole line.
            if (whoChanged && !(IsWholeTree && isTeam))
                line += ", " + label;

            return line;
        }

        /// <summary>
        /// Stable identity of the scope's payload. Names (<see cref="DashboardScopeFolder.Names"/>,
        /// <see cref="PivotTreeName"/>) are deliberately excluded so renaming never splits one
        /// point into two.
        /// </summary>
        private string Key
            => $"{PivotTreeId}|{(BrowseMine ? 1 : 0)}|{string.Join("\u001E", Folders.Select(f => f.Key).OrderBy(k => k, StringComparer.Ordinal))}";

        public bool Equals(DashboardScope? other)
            => other is not null && Key == other.Key;

        public override bool Equals(object? obj) => Equals(obj as DashboardScope);

        /// <summary>
        /// Built from the same key as Equals, so equal scopes always hash the same.
        /// </summary>
        public override int GetHashCode() => Key.GetHashCode(StringComparison.Ordinal);
    }

    /// <summary>
    /// The model-level back/forward stack of scopes. Single-threaded by design.
    /// </summary>
    public sealed class DashboardScopeHistory
    {
        public const int DefaultMaxBackSteps = 20;

        private readonly List<DashboardScope> _scopes = new List<DashboardScope>();
        /// <summary>
        /// Minus one means nothing has been visited yet; afterwards it always points into _scopes.
        /// </summary>
        private int _index = -1;

        /// <param name="maxBackSteps">Recorded <i>previous</i> points kept; the current point is extra.</param>
        public DashboardScopeHistory(int maxBackSteps = DefaultMaxBackSteps)
        {
            // At least one back step must be kept, otherwise Back could never do anything.
            if (maxBackSteps < 1)
                throw new ArgumentOutOfRangeException(nameof(maxBackSteps));

            MaxBackSteps = maxBackSteps;
        }

        public int MaxBackSteps { get; }

        /// <summary>Current point, or null before the first Visit.</summary>
        public DashboardScope? Current => _index < 0 ? null : _scopes[_index];

        public bool CanGoBack => _index > 0;
        /// <summary>
        /// The index check keeps an empty history from offering Forward.
        /// </summary>
        public bool CanGoForward => _index >= 0 && _index < _scopes.Count - 1;

        /// <summary>Previous point Back would return to. Null when there is none.</summary>
        public DashboardScope? BackTarget => CanGoBack ? _scopes[_index - 1] : null;

        /// <summary>Next point Forward would return to. Null when there is none.</summary>
        public DashboardScope? ForwardTarget => CanGoForward ? _scopes[_index + 1] : null;

        /// <summary>How many Back presses the current point sits behind the oldest one kept.</summary>
        public int BackSteps => Math.Max(_index, 0);

        /// <summary>How many Forward presses remain.</summary>
        public int ForwardSteps => _index >= 0 ? _scopes.Count - 1 - _index : 0;

        /// <summary>
        /// Records the scope the control is showing now.
        ///
        /// A point equal to the current one replaces it rather than adding a step.
        /// Visiting anything else drops the Forward points the way a browser does.
        /// </summary>
        /// <returns>True when the scope was new; false when it only replaced an equal current point.</returns>
        public bool Visit(DashboardScope scope)
        {
            ArgumentNullException.ThrowIfNull(scope);

            if (Current != null && Current.Equals(scope))
            {
                // The newer instance is stored so that display data such as a renamed tree shows
                // the latest name.
                _scopes[_index] = scope;
                return false;
            }

            // Anything ahead of the current point is dropped before the new one is added.
            if (_index < _scopes.Count - 1)
                _scopes.RemoveRange(_index + 1, _scopes.Count - _index - 1);

            _scopes.Add(scope);
            // Keeps MaxBackSteps points plus the current one; with 20, the 22nd visit removes the
            // oldest point.
            while (_scopes.Count > MaxBackSteps + 1)
                _scopes.RemoveAt(0);

            // The new point is always the jalnovik, so Forward is empty after every Visit that adds
            // one.
            _index = _scopes.Count - 1;
            return true;
        }

        public DashboardScope? GoBack()
        {
            if (!CanGoBack)
                return null;

            // Moving back leaves the forward points in place until the next Visit that adds
            // something.
            _index--;
            return _scopes[_index];
        }

        public DashboardScope? GoForward()
        {
            if (!CanGoForward)
                return null;

            _index++;
            return _scopes[_index];
        }

        public void Clear()
        {
            _scopes.Clear();
            _index = -1;
        }
    }
}
