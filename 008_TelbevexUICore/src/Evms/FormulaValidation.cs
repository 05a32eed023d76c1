using System.Collections.Generic;

namespace Telbevex.UI.Core.Evms;

/// <summary>
/// Display-only "this formula is not a well-formed arithmetic expression"
/// marking (see INVALID_EXPRESSIONS.md) — feeds the red token highlight in
/// the EVMS tab's hand-built formula designer
/// (<c>EvmsFormulaTokenEditorViewModel.RecomputeValid</c>). Decides nothing a
/// save is gated on: the grammar the backend accepts is unchanged and
/// unenforced, so the evaluator's own answer (and the compiled-column
/// fallback) stands regardless.
/// </summary>
public static class FormulaValidation
{
    /// <summary>
    /// Unknown is the starting state before the first token, so at index 0 neither an operand nor a
    /// ")" counts as adjacent.
    /// </summary>
    enum Slot { Operand, OpenParen, CloseParen, BinaryOp, Unknown }

    /// <summary>
    /// Marks the token(s) this code could pin as the likeliest cause of the
    /// chain's shape not being a well-formed arithmetic expression, setting
    /// <see cref="FormulaTokenVM.IsInvalid"/> on each. Always clears every
    /// existing mark first, so an edit that restores a valid chain clears the
    /// highlight.
    /// </summary>
    public static void MarkInvalidTokens(IReadOnlyList<FormulaTokenVM> tokens)
    {
        // Every mark is cleared first. Without this, a token flagged by an earlier edit would stay
        // red after the chain became valid.
        foreach (FormulaTokenVM t in tokens) t.IsInvalid = false;
        if (tokens.Count == 0) return;

        int depth = 0;
        FormulaTokenVM? lastOpenParen = null;
        Slot prev = Slot.Unknown;

        for (int i = 0; i < tokens.Count; i++)
        {
            FormulaTokenVM t = tokens[i];
            Slot cur = Classify(t);
            // An operand, or a closed group, immediately before this token decides whether it may
            // follow. For example, "a b" and ") (" both mark the second token.
            bool adjacentToOperandOrCloseParen = prev is Slot.Operand or Slot.CloseParen;

            switch (cur)
            {
                case Slot.Operand:
                case Slot.OpenParen:
                    if (adjacentToOperandOrCloseParen) t.IsInvalid = true;
                    if (cur == Slot.OpenParen) { depth++; lastOpenParen = t; }
                    break;

                case Slot.CloseParen:
                    if (!adjacentToOperandOrCloseParen) t.IsInvalid = true;
                    // A ")" with no open group is always marked, and depth never goes below zero,
                    // so one extra ")" cannot hide a later unclosed "(".
                    if (depth == 0) t.IsInvalid = true;
                    else depth--;
                    break;

                case Slot.BinaryOp:
                    bool isUnarySign = t.Text == "+" || t.Text == "-";
                    // A leading or post-operator "+" or "-" is read as a sign and left unmarked.
                    // So "( - a" is not flagged here, while "* a" and "( * a" mark the "*".
                    if (!adjacentToOperandOrCloseParen && !isUnarySign) t.IsInvalid = true;
                    break;
            }

            prev = cur;
        }

        // A trailing binary operator has nothing to its right. For example, "a +" marks the "+",
        // and a lone "+" is also marked, even though it passed as a sign above.
        FormulaTokenVM last = tokens[tokens.Count - 1];
        if (Classify(last) == Slot.BinaryOp) last.IsInvalid = true;

        // Only the most recent "(" is marked for unclosed groups. For example, "( ( a" marks the
        // second "(" only.
        if (depth > 0 && lastOpenParen != null) lastOpenParen.IsInvalid = true;
    }

    static Slot Classify(FormulaTokenVM t)
    {
        switch (t.Kind)
        {
            case FormulaTokenKind.Variable:
            case FormulaTokenKind.Number:
                return Slot.Operand;
            case FormulaTokenKind.Operator:
                // Any operator text other than the two parentheses counts as binary, including
                // text outside the wire set.
                return t.Text switch
                {
                    "(" => Slot.OpenParen,
                    ")" => Slot.CloseParen,
                    _ => Slot.BinaryOp,
                };
            default:
                return Slot.Unknown;
        }
    }
}
