using System.Globalization;

namespace Telbevex.Base.Business.Evms;

/// <summary>
/// The single canonical evaluator for EVMS EAC formulas.
///
/// Formula grammar is the frontend's <c>ProgressFormulaInput.formula</c>: arithmetic over numeric
/// literals and variable tokens of the shape <c>{a:&lt;int id&gt;}</c>, with the four binary
/// operators <c>+ - * /</c> plus unary minus and parenthesisation. Everything else is rejected.
///
/// Variables resolve from a dictionary keyed by <see cref="SummaryVariableCatalog"/> id.
/// Division is real C# double division, so a zero denominator yields <c>Infinity</c> / <c>NaN</c>,
/// which the caller persists as NULL. Unbound variables mark the result incomplete
/// and substitute 0 for the rest of the walk.
/// </summary>
public static class EvmsFormulaEvaluator
{
    private static readonly IReadOnlyDictionary<int, double> Empty = new Dictionary<int, double>();

    /// <summary>
    /// Evaluate <paramref name="formula"/> against the variable <paramref name="variables"/>.
    /// Returns <c>Complete = false</c> with a reason when a referenced variable has no usable
    /// value, or when the formula fails to parse (still a valid, non-throwing outcome).
    /// A missing/null/empty formula evaluates to <c>Complete = false</c> (no formula = no EAC).
    /// </summary>
    public static FormulaResult Evaluate(string? formula, IReadOnlyDictionary<int, double>? variables)
    {
        // A null dictionary is treated like one with no entries, so every referenced variable
        // reports incomplete rather than throwing.
        variables ??= Empty;
        bool incomplete = false;
        string? incompleteReason = null;

        // Local function so the parser can flag incompleteness; it keeps walking with 0 so later
        // syntax errors still surface instead of stopping at the first unbound id.
        double Resolve(int id)
        {
            // A stored NaN or Infinity counts as unbound, not as a value to propagate.
            if (variables.TryGetValue(id, out double v) && double.IsFinite(v))
                return v;
            incomplete = true;
            // Only the first unbound variable is reported; later ones keep the original reason.
            incompleteReason ??= $"No usable value for variable {{a:{id}}}.";
            return 0;
        }

        try
        {
            double result = new Parser(formula, Resolve, null).ParseToEnd();
            // Incompleteness wins over a non-finite result, so a missing variable is reported even
            // if the zero substitution also caused division by zero.
            if (incomplete)
                return FormulaResult.Incomplete(incompleteReason!);
            // Example: "1/0" gives Infinity and "0/0" gives NaN; both come back incomplete rather
            // than as a value.
            if (!double.IsFinite(result))
                return FormulaResult.Incomplete("Formula produced a non-finite result (e.g. division by zero).");
            return FormulaResult.Ok(result);
        }
        catch (FormulaParseException ex)
        {
            // Parse failures come back as a result rather than an exception; the message carries
            // the position.
            return FormulaResult.Incomplete(ex.Message);
        }
    }

    /// <summary>
    /// Parse-only check used by the formula editor's real-time validation: checks syntax and
    /// collects the distinct variable ids referenced, without needing their values (every lookup
    /// resolves to 1). Returns <see cref="IsValid"/> plus the referenced ids and, on failure, an
    /// <see cref="Error"/> message.
    /// </summary>
    public static (bool IsValid, IReadOnlyList<int> ReferencedIds, string? Error) Validate(string? formula)
    {
        var ids = new List<int>();
        try
        {
            // Resolving every id to 1 still allows division by a variable, so validation only
            // reports syntax; a "{a:3}-{a:3}" denominator passes here but can divide by zero in
            // Evaluate.
            double _ = new Parser(formula, _ => 1, ids).ParseToEnd();
            return (true, Distinct(ids), null);
        }
        catch (FormulaParseException ex)
        {
            // Ids collected before the failure point are still returned, so a partly typed formula
            // lists what it has so far.
            return (false, Distinct(ids), ex.Message);
        }
    }

    /// <summary>
    /// Keeps first-seen order while dropping repeats, e.g. 5, 2, 5 becomes 5, 2.
    /// </summary>
    private static IReadOnlyList<int> Distinct(List<int> ids)
    {
        var seen = new HashSet<int>();
        var list = new List<int>(ids.Count);
        foreach (int id in ids)
            if (seen.Add(id)) list.Add(id);
        return list;
    }

    private sealed class FormulaParseException : Exception
    {
        public FormulaParseException(string message) : base(message) { }
    }

    /// <summary>
    /// Recursive-descent parser over the formula string:
    ///   expr   := term   (('+'|'-') term)*
    ///   term   := factor (('*'|'/') factor)*
    ///   factor := number | variable | '(' expr ')' | ('-'|'+') factor
    ///   variable := '{a:' digits '}'
    /// </summary>
    private sealed class Parser
    {
        private readonly string _s;
        private readonly Func<int, double> _resolve;
        private readonly List<int>? _collected;
        private int _pos;

        public Parser(string? formula, Func<int, double> resolve, List<int>? collectedIds)
        {
            // A null formula becomes empty and fails with "Formula is empty" in ParseToEnd.
            _s = formula ?? string.Empty;
            _resolve = resolve;
            _collected = collectedIds;
            _pos = 0;
        }

        public double ParseToEnd()
        {
            SkipWhitespace();
            if (_pos >= _s.Length)
                throw new FormulaParseException("Formula is empty.");
            double value = ParseExpr();
            SkipWhitespace();
            // Trailing input means the grammar stopped early, e.g. "2 3" or an unmatched ')'.
            if (_pos < _s.Length)
                throw new FormulaParseException($"Unexpected '{_s[_pos]}' at position {_pos}.");
            return value;
        }

        private double ParseExpr()
        {
            double left = ParseTerm();
            while (true)
            {
                SkipWhitespace();
                char c = Peek();
                // Left-associative loop: "8-2-1" evaluates as (8-2)-1 = 5.
                if (c == '+') { _pos++; left += ParseTerm(); }
                else if (c == '-') { _pos++; left -= ParseTerm(); }
                else break;
            }
            return left;
        }

        private double ParseTerm()
        {
            double left = ParseFactor();
            while (true)
            {
                SkipWhitespace();
                char c = Peek();
                if (c == '*') { _pos++; left *= ParseFactor(); }
                else if (c == '/') { _pos++; left /= ParseFactor(); }
                else break;
            }
            return left;
        }

        private double ParseFactor()
        {
            SkipWhitespace();
            char c = Peek();
            // Unary signs recurse into factor, so they bind tighter than * and /: "-2*3" is
            // (-2)*3, and "--2" is 2.
            if (c == '-') { _pos++; return -ParseFactor(); }
            if (c == '+') { _pos++; return ParseFactor(); }
            if (c == '(')
            {
                _pos++;
                double inner = ParseExpr();
                SkipWhitespace();
                if (Peek() != ')') throw new FormulaParseException($"Missing ')' at position {_pos}.");
                _pos++;
                return inner;
            }
            if (c == '{') return ParseVariable();
            if (char.IsDigit(c) || c == '.') return ParseNumber();
            // Peek returns '\0' past the end, so this is the end-of-input case, e.g. "3+".
            if (c == '\0') throw new FormulaParseException("Unexpected end of formula — expected a number, variable or '('.");
            throw new FormulaParseException($"Unexpected '{c}' at position {_pos}.");
        }

        private double ParseNumber()
        {
            int start = _pos;
            bool seenDot = false;
            while (_pos < _s.Length)
            {
                char c = _s[_pos];
                if (char.IsDigit(c)) { _pos++; continue; }
                // A second dot stops the number, so "1.2.3" leaves ".3" and fails as unexpected
                // input in the caller.
                if (c == '.' && !seenDot) { seenDot = true; _pos++; continue; }
                break;
            }
            // A lone "." reaches here as text "." and fails TryParse. No exponent or sign is
            // consumed, so "1e3" stops at 'e'.
            string text = _s.Substring(start, _pos - start);
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                throw new FormulaParseException($"Invalid number '{text}' at position {start}.");
            return v;
        }

        private double ParseVariable()
        {
            int start = _pos;
            _pos++; // '{'
            if (!Match('a') || !Match(':'))
                throw new FormulaParseException($"Malformed variable token at position {start} — expected {{a:<id>}}.");
            int numStart = _pos;
            while (_pos < _s.Length && char.IsDigit(_s[_pos])) _pos++;
            if (_pos == numStart)
                throw new FormulaParseException($"Variable token at position {start} has no id — expected {{a:<id>}}.");
            string digits = _s.Substring(numStart, _pos - numStart);
            // The closing brace is checked before the range check, so position errors are reported
            // first.
            if (Peek() != '}')
                throw new FormulaParseException($"Missing '}}' on variable token at position {start}.");
            _pos++; // '}'
            // Digits alone can exceed int range, e.g. {a:99999999999}, which is rejected here.
            if (!int.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
                throw new FormulaParseException($"Variable id '{digits}' at position {start} is out of range.");
            // Ids are recorded only after the token is fully parsed, so a malformed token adds
            // nothing.
            _collected?.Add(id);
            return _resolve(id);
        }

        private bool Match(char expected)
        {
            if (_pos < _s.Length && _s[_pos] == expected) { _pos++; return true; }
            return false;
        }

        /// <summary>
        /// '\0' stands for end of input; a literal NUL in the formula is read the same way.
        /// </summary>
        private char Peek() => _pos < _s.Length ? _s[_pos] : '\0';

        private void SkipWhitespace()
        {
            while (_pos < _s.Length && char.IsWhiteSpace(_s[_pos])) _pos++;
        }
    }
}
