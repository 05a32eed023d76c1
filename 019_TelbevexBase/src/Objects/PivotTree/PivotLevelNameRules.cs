using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Objects.PivotTree;

/// <summary>
/// The governing rules for what a pivot level is <em>called</em>. A small static surface —
/// no dependency on the pivot graph.
/// </summary>
public static class PivotLevelNameRules
{
    /// <summary>
    /// The name actually used for a pivot level — the single source of truth, shared
    /// with export column headers. Governed by the level's category and the
    /// <paramref name="depths"/> its filter names, rather than a user-typed name that can
    /// drift out of step with the filter.
    /// </summary>
    public static string Name(PivotTreeLevel.Category category, string depths, string caption,
        IReadOnlyList<string> scopeNames, bool dad = false)
    {
        // Blank names are dropped, the rest trimmed and de-duplicated: [" A", "A", ""] becomes
        // "A".
        string scope = JoinNames(scopeNames);
        var tokens = Tokens(depths);
        // Each branch checks its tokens in order, so the first marker matched wins. Depths "-3,2"
        // gives "Activity Type name" and no depth text.
        switch (category)
        {
            case PivotTreeLevel.Category.AE_Ruleset:
                if (tokens.Contains("-3")) return "Activity Type name";
                if (tokens.Contains("-4")) return "Pivot Tag";
                return WithDepth(caption, tokens);
            case PivotTreeLevel.Category.World_ViewHierarchy:
                if (dad)
                {
                    // With no scope names there is nothing to prefix, so the caption is used as
                    // is.
                    if (scope.Length == 0) return caption;
                    if (tokens.Contains("-1")) return scope + ", layer name";
                    if (tokens.Contains("-2")) return scope + ", view name";
                    if (tokens.Contains("-3")) return scope + ", object name";
                    // A top-level component has no certain key, so the unresolved
                    // top-level marker names this level rather than a cross-product.
                    if (tokens.Contains("-5")) return scope + ", top-level component name";
                    return WithDepth(scope, tokens);
                }
                else
                {
                    if (scope.Length == 0) return caption;
                    if (tokens.Contains("-1")) return scope + ", folder name";
                    if (tokens.Contains("-3")) return scope + ", object name";
                    return WithDepth(scope, tokens);
                }
            case PivotTreeLevel.Category.World_AttributeValue:
            case PivotTreeLevel.Category.AE_AttributeValue:
                return scope.Length != 0 ? scope : caption;
            default:
                return caption;
        }
    }

    /// <summary>
    /// The display name used by the UI when there's horizontal space — abridged to a
    /// name alone. Export column headers stay on <see cref="Name"/> (the full name plus
    /// the example).
    /// </summary>
    public static string ShortName(PivotTreeLevel.Category category, string caption, IReadOnlyList<string> scopeNames)
    {
        string scope = JoinNames(scopeNames);
        bool abridgesToScope = category == PivotTreeLevel.Category.World_ViewHierarchy
            || category == PivotTreeLevel.Category.World_AttributeValue
            || category == PivotTreeLevel.Category.AE_AttributeValue;
        return abridgesToScope && scope.Length > 0 ? scope : caption;
    }

    /// <summary>Appends a resolved example value to a level name: <c>name (e.g. example)</c>.</summary>
    public static string WithExample(string name, string example) =>
        string.IsNullOrWhiteSpace(example) ? name : name + " (e.g. " + example.Trim() + ")";

    /// <summary>
    /// The resolved example for a level — but only when that level resolved to exactly one
    /// depth, because only then is "the example" unambiguous. When its depths span more than
    /// one level no example is offered rather than a partial one.
    /// </summary>
    public static string ExampleAtDepth(IReadOnlyList<string> chain, string depths)
    {
        var tokens = Tokens(depths);
        // The range check depth < chain.Count stops out-of-range access. Depth 0 and negative
        // markers never yield an example. For chain [root, a, b], depths "2" gives b.
        return chain != null && tokens.Count == 1 && int.TryParse(tokens[0], out int depth) && depth >= 1 && depth < chain.Count
            ? chain[depth]
            : null;
    }

    private static string WithDepth(string name, List<string> tokens)
    {
        // Negative markers and non-numeric tokens are left out: "-1,2,3" gives "name, depths 2,
        // 3".
        var positive = tokens.Where(t => int.TryParse(t, out int d) && d >= 1).ToList();
        return positive.Count switch
        {
            0 => name,
            1 => name + ", depth " + positive[0],
            _ => name + ", depths " + string.Join(", ", positive),
        };
    }

    /// <summary>
    /// A null depths string gives an empty list, so callers need no null check.
    /// </summary>
    private static List<string> Tokens(string depths) =>
        (depths ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

    private static string JoinNames(IReadOnlyList<string> names) =>
        names is null ? "" : string.Join(", ", names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).Distinct());
}
