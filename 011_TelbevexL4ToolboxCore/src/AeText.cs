namespace Telbevex.L4.Toolbox.Core;

using System.Linq;

/// <summary>
/// Classifies .NET chars against AE's NVARCHAR -> SQL_Latin1_General_CP1_CI_AS collation.
/// Storable: every BMP <see cref="char"/> at U+0000-U+00FF (same bytes as Windows-1252) plus a
/// handful of CP1252-specific chars at U+0100+ (€ ‚ ƒ „ … † ‡ ˆ ‰ Š ‹ Œ Ž ‘ ’ “ ” • – — ˜ ™ š › œ ž Ÿ).
/// Unstorable: U+0100+ chars outside cp1252 (Polish, Cyrillic, CJK, emoji, astral surrogates).
/// </summary>
public static class AeText
{
    /// <summary>
    /// U+0080-U+009F are already covered by the 0xFF check, so only the cp1252 characters whose
    /// Unicode value lies above U+00FF need listing here.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<char> Cp1252Extras = new()
    {
        '€', '‚', 'ƒ', '„', '…', '†', '‡', 'ˆ', '‰', 'Š', '‹', 'Œ', 'Ž',
        '‘', '’', '“', '”', '•', '–', '—', '˜', '™', 'š', '›', 'œ', 'ž', 'Ÿ'
    };

    /// <summary>
    /// Surrogate halves are above 0xFF and not in the set, so each half of an astral character
    /// counts as unstorable on its own.
    /// </summary>
    public static bool IsStorable(char ch) => ch <= 0xFF || Cp1252Extras.Contains(ch);

    public static bool IsStorable(string? value)
        => string.IsNullOrEmpty(value) || value.All(IsStorable);

    /// <summary>
    /// Distinct keeps first-seen order and drops repeats, so "ĄĄę" yields two entries. Null or
    /// empty gives an empty list.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<char> Unstorable(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return new System.Collections.Generic.List<char>();
        return value.Where(ch => !IsStorable(ch)).Distinct().ToList();
    }

    public static string DescribeUnstorable(string? value)
        => string.Join(" ", Unstorable(value)
            .Select(ch => $"'{ch}' (U+{(int)ch:X4})"));

    /// <summary>
    /// Each unstorable char becomes one replacement string, so an astral char (two surrogates)
    /// becomes "??". Null returns "".
    /// </summary>
    public static string ToStorable(string? value, string replacement = "?")
    {
        if (string.IsNullOrEmpty(value))
            return value ?? "";
        return string.Concat(value.Select(ch => IsStorable(ch) ? ch.ToString() : replacement));
    }
}
