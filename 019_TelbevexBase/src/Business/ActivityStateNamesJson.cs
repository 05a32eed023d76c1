using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telbevex.Base.Business;

/// <summary>
/// The wire format for activity-state names, used to export them and to import the same document back.
///
/// One document <c>kind</c> is the discriminator, so a reader can tell states from something else rather
/// than guessing, and text that is not this document is reported as such.
/// </summary>
public static class ActivityStateNamesJson
{
    public const string Kind = "ActivityExchange.ActivityStateNames";
    public const int Version = 1;

    /// <summary>Render states as the document described on <see cref="ActivityStateNamesJson"/>, indented.</summary>
    public static string Serialise(IEnumerable<ActivityStateName> states) => new JObject
    {
        ["kind"]    = Kind,
        ["version"] = Version,
        ["states"]  = new JArray(states.Select(s => new JObject
        {
            ["index"]       = s.Index,
            ["name"]        = s.Name        ?? "",
            ["description"] = s.Description ?? "",
        })),
    }.ToString(Formatting.Indented);

    /// <summary>
    /// States from an exported document, or <see langword="null"/> when the text is not one of ours —
    /// nothing at all, JSON that is not a JSON object, a JSON object that is not this document, or a
    /// document with no usable state. Blank names and descriptions come back empty.
    /// </summary>
    public static IReadOnlyList<ActivityStateName>? Parse(string? text)
    {
        // Blank or whitespace-only text is treated as "not our document" rather than as a parse
        // error, so callers get null for both.
        if (string.IsNullOrWhiteSpace(text))
            return null;
        JObject root;
        try
        {
            // JObject.Parse throws for a JSON array or scalar at the top level as well as for
            // malformed text; both end up as null below.
            root = JObject.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
        // Ordinal comparison: a kind differing only by case is another document. Version is
        // written but never checked on read.
        if (!string.Equals((string?)root["kind"], Kind, System.StringComparison.Ordinal))
            return null;
        // A missing "states" key, or one holding an object or string instead of an array, rejects
        // the whole document.
        if (root["states"] is not JArray list)
            return null;

        var result = new List<ActivityStateName>();
        var seen   = new HashSet<int>();
        foreach (var token in list)
        {
            if (token is not JObject item)
                continue;
            // Json.NET reads integers as long, so an index written as 3.0 or "3" is skipped rather
            // than coerced.
            if (item["index"] is not JValue index || index.Value is not long number)
                continue;
            // Indexes start at 1; 0, negatives and anything past int range are dropped so the cast
            // below cannot overflow.
            if (number is < 1 or > int.MaxValue)
                continue;
            // On a repeated index the first entry wins and later ones are dropped.
            if (!seen.Add((int)number))
                continue;
            result.Add(new ActivityStateName((int)number, Text(item["name"]), Text(item["description"])));
        }
        // A document whose every entry was skipped counts as unusable, so callers never see an
        // empty list.
        return result.Count == 0 ? null : result;
    }

    /// <summary>
    /// A JSON null reads as empty; numbers or booleans come back as their text, e.g. 5 becomes "5".
    /// </summary>
    internal static string Text(JToken? token)
        => token is null || token.Type == JTokenType.Null ? "" : token.ToString().Trim();
}
