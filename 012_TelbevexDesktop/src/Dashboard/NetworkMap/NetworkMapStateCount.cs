using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Formats and parses per-state object counts as a comma-separated string: the bare integers in
/// status key order, no spaces ("1,3,3,1").
/// </summary>
public static class NetworkMapStateCount
{
    /// <summary>Joins counts with commas in key order ("1,3,3,1"); empty for no counts.</summary>
    public static string Format(IEnumerable<int> stateCount)
        => string.Join(",", stateCount ?? Enumerable.Empty<int>());

    /// <summary>Parses "1,3,3,1" back into a count list; empty list for null/blank/unparseable input.</summary>
    public static List<int> Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return new List<int>();
        var parts = s.Split(',');
        var result = new List<int>(parts.Length);
        foreach (var part in parts)
        {
            // All or nothing: one bad part such as "1,,3" or "1,x" yields an empty list, not a
            // partial one.
            if (!int.TryParse(part.Trim(), out int n)) return new List<int>();
            result.Add(n);
        }
        return result;
    }
}
