namespace Telbevex.Base.Business;

/// <summary>
/// Form and parse a pick-list value. A pick list is one attribute whose data type is PickList
/// and the choices held together in a single string. One parse, one rule.
/// </summary>
public static class PickListFormat
{
    /// <summary>What the classic clients write; '|' is also accepted on read.</summary>
    public const char Separator = ';';

    /// <summary>Choices to the stored form.</summary>
    public static string Join(IEnumerable<string> choices)
    {
        // Always writes ';', so a value read with '|' and joined again comes back with ';'. A null
        // or empty choice is kept as an empty slot, which SplitChoices later drops.
        return string.Join(Separator, choices);
    }

    /// <summary>The stored form to choices: ';' and '|', empties dropped.</summary>
    public static string[] SplitChoices(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return Array.Empty<string>();
        // "a;;b|" splits to ["a","b"]; whitespace-only pieces are kept.
        return raw.Split(new[] { Separator, '|' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
