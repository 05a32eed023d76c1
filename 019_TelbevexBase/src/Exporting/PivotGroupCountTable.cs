namespace Telbevex.Base.Exporting;

/// <summary>
/// One node of a pivot tree being counted: its name, its per-state activity totals (one per
/// state id, 1-based) and its child nodes.
/// </summary>
public sealed record GroupCountNode(string Name, IReadOnlyList<int> StateCounts, IReadOnlyList<GroupCountNode> Children);

/// <summary>
/// One state column of a group count table: its heading and the state ids it folds together.
/// </summary>
public sealed record GroupCountState(string Name, IReadOnlyList<int> IncludedStates);

/// <summary>
/// One row of a group count table: its label per path column (deepest node last), the
/// total activities under it, and one count per requested state column. <paramref
/// name="IsTotal"/> marks the grand-total row.
/// </summary>
/// <param name="Path">Row labels in column order (shallower ancestors first, then the node's
/// own name); rows that end early are padded with empty labels to the table's width.</param>
/// <param name="Quantity">The node's total activity count, all states together.</param>
/// <param name="Counts">One count per column of <see cref="GroupCountTable.Header"/> after
/// the path columns and the quantity, in the same order.</param>
/// <param name="IsTotal">True on the total row.</param>
public sealed record GroupCountRow(IReadOnlyList<string> Path, int Quantity, IReadOnlyList<int> Counts, bool IsTotal);

/// <summary>
/// The counting shape shared by the spreadsheet and PDF exports so the two agree: the
/// up-to-N deep table of activities under a node, one column per state, with a Total row.
/// </summary>
/// <param name="Header">One label per column: "Scoped folder" when more than one node is
/// scoped, a "Level k" heading for each level, then "Quantity", then the state names.</param>
/// <param name="PathColumns">How many leading <see cref="GroupCountRow.Path"/> labels are
/// the path columns.</param>
/// <param name="Rows">Data rows in tree order, followed by the total row.</param>
public sealed record GroupCountTable(IReadOnlyList<string> Header, int PathColumns, IReadOnlyList<GroupCountRow> Rows);

/// <summary>
/// The rules behind the group count tables: the depth choices, the level headings, the state
/// columns and counts, the table itself, and the titles and names its exports use.
/// </summary>
public static class PivotGroupCountRules
{
    /// <summary>
    /// Also the stem of every export file name when no scope is named.
    /// </summary>
    public const string Title = "Group counts";

    public const string QuantityHeader = "Quantity";

    public const string TotalLabel = "Total";

    public const string ScopedFolderHeader = "Scoped folder";

    /// <summary>
    /// Shown in place of a table when the scope holds activities rather than folders.
    /// </summary>
    public const string NoFoldersNote = "This scope is a list of activities (picked, searched or from an object), not pivot folders, so it has no groups to count.";

    /// <summary>
    /// Past this many characters of joined scope names the file name gives a scope count instead.
    /// </summary>
    public const int MaxScopePartLength = 100;

    /// <summary>
    /// The three depth choices the counts screen offers, deepest last. Depth counts tree
    /// levels beneath the scoped level.
    /// </summary>
    public static readonly IReadOnlyList<string> Levels = ["1 level down", "2 levels down", "3 levels down"];

    /// <summary>
    /// Depths 1 to 3 take the screen's wording; any other depth, zero or negative included, reads
    /// as "&lt;n&gt; levels down". A blank caption adds nothing, so depth 2 with "Room" gives "2
    /// levels down: Room".
    /// </summary>
    public static string LevelChoice(int depth, string caption) =>
        (depth >= 1 && depth <= Levels.Count ? Levels[depth - 1] : depth + " levels down")
        + (string.IsNullOrWhiteSpace(caption) ? "" : ": " + caption.Trim());

    /// <summary>
    /// The scoped level's number, read from the first field (ahead of ",.,.,") of the first
    /// "!|!|!"-separated sibling node string.
    /// </summary>
    /// <param name="siblingNodes">One value of the scoped sibling picker.</param>
    /// <returns>The scoped level; 0 for an empty value; null when the first field is not a
    /// non-negative number.</returns>
    public static int? ScopedLevelFromNodeString(string siblingNodes) =>
        string.IsNullOrWhiteSpace(siblingNodes) ? 0
        : (int.TryParse(siblingNodes.Split("!|!|!", StringSplitOptions.RemoveEmptyEntries)[0].Split(",.,.,", StringSplitOptions.None)[0], out int index) && index >= 0
            ? index : null);

    /// <summary>
    /// The count table's level captions: for each level k from 1 to <paramref name="depth"/>,
    /// the project's caption at index <c>scopedLevel + k - 1</c>, or null where there is none.
    /// </summary>
    /// <param name="treeLevelCaptions">The project's captions, one per tree level, top level
    /// first; null or short where deeper levels have none.</param>
    /// <param name="scopedLevel">The scoped level's number, 0 for the top level.</param>
    /// <param name="depth">How many levels deep the counts reach.</param>
    /// <returns>Exactly <paramref name="depth"/> entries, null past the caption list.</returns>
    public static IReadOnlyList<string> CaptionsBelow(IReadOnlyList<string> treeLevelCaptions, int scopedLevel, int depth)
    {
        // Always exactly depth entries, so level k can be looked up at k-1 even where captions run
        // out.
        var levels = new List<string>();
        for (int level = 1; level <= depth; level++)
        {
            // Level 1 below the scoped level uses caption index scopedLevel, since captions are
            // 0-based and the top level is 0; scoped level 2 at depth 2 reads indexes 2 and 3.
            int index = scopedLevel + level - 1;
            levels.Add(treeLevelCaptions != null && index >= 0 && index < treeLevelCaptions.Count ? treeLevelCaptions[index] : null);
        }

        return levels;
    }

    /// <summary>
    /// The state columns a count covers: the chosen states, or every state when the choice is
    /// empty.
    /// </summary>
    public static IReadOnlyList<GroupCountState> StateColumns(IReadOnlyList<GroupCountState> groups, IReadOnlyList<int> visibleStates)
    {
        // A null list gives no columns; a null or empty visible set keeps every column.
        if (groups == null) return Array.Empty<GroupCountState>();
        // A column stays when any one of its folded states is visible, not only when all are.
        return visibleStates == null || visibleStates.Count == 0 ? groups.ToList()
            : groups.Where(g => g.IncludedStates.Any(visibleStates.Contains)).ToList();
    }

    /// <summary>
    /// A node's count under each column: the sum, over the column's states, of the per-state
    /// totals (one per state id, 1-based).
    /// </summary>
    public static IReadOnlyList<int> CountsFor(IReadOnlyList<int> stateCounts, IReadOnlyList<GroupCountState> columns)
    {
        // Always one slot per column, all zero when there are no per-state totals.
        var counts = new int[columns.Count];
        if (stateCounts == null) return counts;
        // State ids are 1-based; ids outside 1..stateCounts.Count add nothing, and a state listed
        // twice in one column is counted twice.
        for (int c = 0; c < columns.Count; c++)
            foreach (int state in columns[c].IncludedStates ?? Array.Empty<int>())
                if (state >= 1 && state <= stateCounts.Count)
                    counts[c] += stateCounts[state - 1];

        return counts;
    }

    /// <summary>
    /// A node's quantity: the sum of its per-state totals.
    /// </summary>
    public static int Quantity(IReadOnlyList<int> stateCounts) => stateCounts == null ? 0 : stateCounts.Sum();

    /// <summary>The table's "Level k" heading for level k, carrying the project's caption
    /// when it has one.</summary>
    public static string LevelHeader(IReadOnlyList<string> levelCaptionsBelowScope, int k)
    {
        // A missing, null or blank caption falls back to the bare "Level k" heading.
        string caption = levelCaptionsBelowScope != null && k >= 1 && k <= levelCaptionsBelowScope.Count ? levelCaptionsBelowScope[k - 1] : null;
        return string.IsNullOrWhiteSpace(caption) ? "Level " + k : "Level " + k + ": " + caption.Trim();
    }

    /// <summary>
    /// The shared table: the groups up to <paramref name="depth"/> levels under each scoped
    /// node, one label per column (shallower ancestors first, then the node's own name; a
    /// branch that ends early is padded with empty labels), a count row per group, and a
    /// Total row last. More than one scoped node leads each row with the scoped node's name.
    /// </summary>
    /// <param name="scoped">The scoped nodes in visible order; null or empty for no groups.</param>
    /// <param name="depth">How many levels deep to count beneath each node; clamped to 1-3 (the
    /// screen's choices). The path columns are depth long, one more when the scope has more
    /// than one node.</param>
    /// <param name="columns">The state columns, chosen or every state.</param>
    /// <param name="levelCaptionsBelowScope">Optional captions for the level columns:
    /// entry k-1 names level k.</param>
    public static GroupCountTable Build(IReadOnlyList<GroupCountNode> scoped, int depth, IReadOnlyList<GroupCountState> columns, IReadOnlyList<string> levelCaptionsBelowScope)
    {
        // Out-of-range depths are pulled into the screen's 1-3 rather than rejected.
        depth = Math.Clamp(depth, 1, Levels.Count);
        scoped ??= Array.Empty<GroupCountNode>();
        bool leadByScope = scoped.Count > 1;
        // Every row's path, the header's level part and the total row share this width.
        int pathColumns = depth + (leadByScope ? 1 : 0);

        var header = new List<string>();
        if (leadByScope)
            header.Add(ScopedFolderHeader);
        for (int k = 1; k <= depth; k++)
            header.Add(LevelHeader(levelCaptionsBelowScope, k));

        header.Add(QuantityHeader);
        // State headings follow Quantity in column order, matching the order of each row's Counts.
        header.AddRange(columns.Select(c => c.Name ?? ""));

        var rows = new List<GroupCountRow>();

        foreach (var node in scoped)
        {
            // With more than one scoped node, each node's name leads its rows; a lone scoped
            // node with nothing beneath it takes its own name as its label.
            var leadPath = new List<string> { };
            if (leadByScope) leadPath.Add(node.Name ?? "");
            // A childless scoped node still gets a row so its activities reach the total; with
            // several nodes its name already leads, so the level columns stay blank.
            if (node.Children == null || node.Children.Count == 0)
            {
                if (!leadByScope) leadPath.Add(node.Name ?? "");

                rows.Add(Row(node, leadPath, pathColumns, columns));
            }
            else
            {
                // Children fill level 1, so the walk below has depth-1 levels left.
                foreach (var child in node.Children)
                    Walk(child, leadPath.Concat(new[] { child.Name ?? "" }).ToList(), depth - 1, pathColumns, columns, rows);
            }
        }

        // Totals add the rows, not the scoped nodes, so they cover only the counted groups;
        // activities held directly by a node with children are not counted.
        var totals = new int[columns.Count];
        foreach (var r in rows)
            for (int c = 0; c < totals.Length; c++) totals[c] += r.Counts[c];

        // Builds pathColumns empty labels and puts "Total" in the first.
        var totalPath = new[] { string.Empty }.Concat(Enumerable.Repeat(string.Empty, pathColumns - 1)).ToArray();
        totalPath[0] = TotalLabel;
        rows.Add(new GroupCountRow(totalPath, rows.Sum(r => r.Quantity), totals, true));

        return new GroupCountTable(header, pathColumns, rows);
    }

    /// <summary>
    /// Recurses to the requested depth; each row is a leaf or a node at that depth, so no activity
    /// is counted twice.
    /// </summary>
    private static void Walk(GroupCountNode node, List<string> path, int remaining, int pathColumns, IReadOnlyList<GroupCountState> columns, List<GroupCountRow> rows)
    {
        // A node with nothing beneath it counts here, whatever depth reached it, as does
        // every node at the requested depth.
        if (remaining <= 0 || node.Children == null || node.Children.Count == 0)
        {
            // A branch that ends above the requested depth is padded to width by Row.
            rows.Add(Row(node, path, pathColumns, columns));
            return;
        }

        foreach (var child in node.Children)
            Walk(child, path.Concat(new[] { child.Name ?? "" }).ToList(), remaining - 1, pathColumns, columns, rows);
    }

    /// <summary>
    /// The label is cut or padded to exactly pathColumns entries so every row lines up under the
    /// header.
    /// </summary>
    private static GroupCountRow Row(GroupCountNode node, List<string> path, int pathColumns, IReadOnlyList<GroupCountState> columns)
    {
        var label = path.Take(pathColumns).ToList();
        while (label.Count < pathColumns) label.Add(string.Empty);

        return new GroupCountRow(label, Quantity(node.StateCounts), CountsFor(node.StateCounts, columns), false);
    }

    public static IReadOnlyList<string> TitleLines(string projectName, string pivotTreeName, string scopeName, string level, DateTime generated)
    {
        // The shared title lines, with the level inserted ahead of the last line.
        var lines = new List<string>(ExcelLayoutRules.TitleLines(projectName, pivotTreeName, scopeName, generated));
        // Only inserted when a level is given; otherwise the shared lines stand as they are.
        if (!string.IsNullOrWhiteSpace(level))
            lines.Insert(lines.Count - 1, "Level: " + level.Trim());
        return lines;
    }

    /// <summary>
    /// A worksheet name for one sheet of a tree's comparison book: the scope's own
    /// name, clean of the characters Excel refuses in a name (: \ / ? * [ ]) and cut
    /// to the 31 Excel allows, with " (2)", " (3)"... appended on a clash so two scopes
    /// that differ only beyond the 31 stay distinct tabs.
    /// </summary>
    public static string SheetName(string scope, ISet<string> used)
    {
        // Blank scopes become "Scope" so a sheet name is never empty.
        string name = string.IsNullOrWhiteSpace(scope) ? "Scope" : scope.Trim();
        foreach (char bad in new[] { ':', '\\', '/', '?', '*', '[', ']' })
            name = name.Replace(bad, ' ');
        // Cut before the clash check so two long names sharing their first 31 characters collide
        // and get numbered.
        if (name.Length > 31) name = name.Substring(0, 31);
        string candidate = name;
        // The set is mutated: the chosen name is added so later calls see it, and numbering rises
        // until a free name is found.
        for (int n = 2; !used.Add(candidate); n++)
        {
            string suffix = " (" + n + ")";
            // The name is shortened to fit the suffix, so "…(2)" stays within 31 characters.
            candidate = (name.Length + suffix.Length > 31 ? name.Substring(0, 31 - suffix.Length) : name) + suffix;
        }
        return candidate;
    }

    /// <summary>
    /// The stem both exports share for their save dialogs: the title alone when there is no
    /// scope, otherwise the title followed by the scopes' distinct names joined, or by their
    /// count when the joined names run past <see cref="MaxScopePartLength"/>.
    /// </summary>
    public static string FileBaseName(IEnumerable<string> scopeNames)
    {
        // Blank names become "Scope" and duplicates are dropped ignoring case, so "A" and "a"
        // appear once.
        var names = (scopeNames ?? Array.Empty<string>())
            .Select(n => string.IsNullOrWhiteSpace(n) ? "Scope" : n.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // No scopes at all gives the title alone.
        if (names.Count == 0) return Title;

        string joined = string.Join(", ", names);

        // Two scopes "North" and "South" give "Group counts - North, South"; a join over 100
        // characters with 7 names gives "Group counts - 7 scopes".
        return Title + " - " + (joined.Length > MaxScopePartLength ? names.Count + " scopes" : joined);
    }
}
