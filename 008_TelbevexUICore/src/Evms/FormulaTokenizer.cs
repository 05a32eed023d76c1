using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Telbevex.UI.Core.Evms;

/// <summary>
/// The pure text form of an EVMS calculated-value formula: join an ordered
/// <see cref="FormulaTokenVM"/> palette into the backend's wire string, split the
/// string back into tokens, and render either to a human-readable line.
///
/// The wire grammar (normative — EVMS_FIELD_MAPPING.md), handed to
/// EVMSEvaluator_AMT.Sum/Diff/Product/Quot, regex <c>\{a:(\d+)\}|[()*/+-]</c>:
/// tokens are space-separated exactly; a <c>{a:N}</c> block is an attribute
/// reference by attribute <b>id</b> (never an opaque <c>att_N</c> name);
/// <c>* / + -</c> and the two parentheses are evaluated in SQL; there is NO
/// unary minus and NO numeric literal — a constant must come from an
/// <b>attribute</b> column (a column that always holds the constant).
///
/// Every method here is deterministic and UI-thread free: the Avalonia and
/// MAUI designers compose a formula by adding/removing/reordering tokens in an
/// <see cref="EvmsFormulaTokenEditorViewModel"/>, and the formula line updates
/// as the single join of the palette. <see cref="Parse"/> is the inverse, used
/// to load an existing stored formula back into the palette.
/// </summary>
public static class FormulaTokenizer
{
    /// <summary>
    /// Join <paramref name="tokens"/> (in palette order) into the wire formula:
    /// variables → <c>{a:ID}</c>, operators/parentheses verbatim, numbers as
    /// their literal, all separated by single spaces. An empty palette yields
    /// an empty string.
    /// </summary>
    public static string ToFormula(IEnumerable<FormulaTokenVM> tokens)
    {
        // Tokens are joined with exactly one space and no leading or trailing space, so a no-op
        // load and save reproduces the stored string byte for byte. For example, a variable 12,
        // then "*", then variable 7 gives "{a:12} * {a:7}".
        StringBuilder sb = new StringBuilder();
        foreach (FormulaTokenVM t in tokens)
        {
            // A separator goes in only after the first token, so an empty palette yields "" rather
            // than a lone space.
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(t.Emit);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Render <paramref name="tokens"/> for a designer: variables show their
    /// attribute <see cref="FormulaTokenVM.Name"/> (falling back to the id);
    /// <c>*</c>/<c>/</c> show as <c>×</c>/<c>÷</c>; everything else verbatim.
    /// This is the line the editor's result box displays.
    /// </summary>
    public static string ToDisplay(IEnumerable<FormulaTokenVM> tokens)
    {
        // This uses the same single-space join as ToFormula, so display tokens line up one-for-one
        // with wire tokens.
        StringBuilder sb = new StringBuilder();
        foreach (FormulaTokenVM t in tokens)
        {
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(t.Display);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Split a stored wire <paramref name="formula"/> into palette tokens — the
    /// inverse of <see cref="ToFormula"/>, used to load an existing EVMS row.
    ///
    /// The wire grammar tokenises on any whitespace; this walks <c>{a:N}</c>
    /// blocks as variables (looking up <paramref name="nameById"/> for the
    /// display name, defaulting to "" when the attribute is unknown), operator/
    /// paren characters as operators, and digit runs as numbers, so a
    /// hand-written formula without every space still loads. Malformed input
    /// yields the tokens recognised so far — the override line is the
    /// authoritative formula regardless and the QC fixture vocabulary is closed.
    /// </summary>
    public static List<FormulaTokenVM> Parse(string? formula, IReadOnlyDictionary<int, string> nameById)
    {
        List<FormulaTokenVM> tokens = new List<FormulaTokenVM>();
        // A null, empty or whitespace-only formula yields an empty list, never null.
        if (string.IsNullOrWhiteSpace(formula)) return tokens;

        int i = 0;
        // The null-forgiving operator is sound here because the IsNullOrWhiteSpace check above has
        // already returned on null.
        int n = formula!.Length;
        while (i < n)
        {
            char c = formula[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }

            if (c == '{')
            {
                // The search finds the first '}' after the brace. If none exists, parsing stops
                // and keeps the tokens found so far, rather than throwing.
                int close = formula.IndexOf('}', i);
                if (close < 0) break;   // unterminated block — keep what we have
                string body = formula.Substring(i + 1, close - i - 1).Trim();
                // A block whose body is not "a:" followed by an integer (for example "{x}" or
                // "{a:}") adds no token, but it is still skipped in full. The prefix match ignores
                // case, so "{A:5}" loads as attribute 5.
                if (body.StartsWith("a:", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(body.Substring(2), NumberStyles.Integer, CultureInfo.InvariantCulture, out int attId))
                {
                    // An id missing from nameById gives an empty Name, and Display then shows "col
                    // N" instead.
                    string name = nameById.TryGetValue(attId, out string? nm) ? nm : string.Empty;
                    tokens.Add(FormulaTokenVM.Variable(attId, name));
                }
                i = close + 1;
                continue;
            }

            // Each operator or parenthesis character becomes its own token, so "(a" and "( a"
            // parse the same way.
            if (c == '(' || c == ')' || c == '*' || c == '+' || c == '-' || c == '/')
            {
                tokens.Add(FormulaTokenVM.Operator(c.ToString(CultureInfo.InvariantCulture)));
                i++;
                continue;
            }

            if (char.IsDigit(c) || c == '.')
            {
                int start = i;
                bool dot = false;
                // At most one '.' is taken per run. For example, "1.2.3" yields the numbers "1.2"
                // and ".3", and a lone "." becomes a Number token with text ".".
                while (i < n && (char.IsDigit(formula[i]) || (formula[i] == '.' && !dot)))
                {
                    if (formula[i] == '.') dot = true;
                    i++;
                }
                tokens.Add(FormulaTokenVM.Number(formula.Substring(start, i - start)));
                continue;
            }

            // Unrecognised character (a bare att name, a stray letter) — step
            // past it rather than stalling; parse stays best-effort.
            i++;
        }
        return tokens;
    }
}
