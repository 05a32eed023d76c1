using System;
using System.ComponentModel;

namespace Telbevex.UI.Core.Evms;

/// <summary>
/// Kind of one element of an EVMS calculated-value formula token chain.
/// </summary>
public enum FormulaTokenKind
{
    /// <summary>An attribute reference — backend grammar <c>{a:ID}</c>, never serialised from its display name.</summary>
    Variable,
    /// <summary>An operator or parenthesis (<c>* / + -</c> are evaluated in SQL; <c>()</c> group implicitly ordered terms).</summary>
    Operator,
    /// <summary>A numeric literal inserted by the designer (e.g. a unit-conversion factor); the QC fixture uses none.</summary>
    Number,
}

/// <summary>
/// One element of an EVMS calculated-value formula's token chain —
/// <see cref="Emit"/> is the inverse of the backend grammar
/// (EVMSEvaluator_AMT.Sum/Diff/Product/Quot's <c>(\{a:(\d+)\}|[()*/+-])</c>),
/// s.t. joining the palette with spaces yields exactly that grammar's input;
/// <see cref="Display"/> is the human face used in the EVMS tab's formula line,
/// mode badge and result box. Observable for the Avalonia/MAUI two-way bind in
/// <c>FormulaTokenEditorDesigner</c> (src/Telbevex.UI.Core/Evms/EvmsFormulaTokenEditorViewModel.cs).
///
/// A token is deliberately NOT on <see cref="System.ComponentModel.IEditableObject"/>:
/// the chain is edited by add/remove/reorder only — there is no begin/commit/
/// cancel-edit flow to protect. A designer that changes nothing still round-trips
/// byte-for-byte (QC invariant: Evaluator_Note unchanged on no-op save).
/// </summary>
public class FormulaTokenVM : INotifyPropertyChanged
{
    #region NotifyPropertyChanged
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Changed fires only from the Text setter. A Name change, which is display-only, and an
    /// IsInvalid change do not dirty the designer.
    /// </summary>
    public event Action? Changed;   // fires on any user edit (drives the designer's Dirty / Save button)
    void Raise(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    #endregion

    // ------------------------------------------------------------ identity ---
    /// <summary>Token kind (variable / operator / number). Immutable.</summary>
    public FormulaTokenKind Kind { get; }

    /// <summary>Attribute id for a Variable token; 0 for Operator/Number. Immutable.</summary>
    public int AttId { get; }

    string _text = string.Empty;
    /// <summary>Operator/paren/number characters (e.g. <c>*</c>, <c>(</c>, <c>1.05</c>) — emitted verbatim. Variable tokens carry text in <see cref="AttId"/>/<see cref="Name"/>.</summary>
    public string Text { get => _text; set { _text = value ?? string.Empty; Raise(nameof(Text)); Raise(nameof(Display)); Changed?.Invoke(); } }

    string _name = string.Empty;
    /// <summary>Attribute display name for a Variable token (falls back to the id when empty) — display-only; the serialised formula is always <c>{a:AttId}</c>.</summary>
    public string Name { get => _name; set { _name = value ?? string.Empty; Raise(nameof(Name)); Raise(nameof(Display)); } }

    FormulaTokenVM(FormulaTokenKind kind, int attId, string text, string name)
    {
        Kind = kind;
        AttId = attId;
        // Null arguments are normalised to empty strings, so Emit and Display never return null.
        _text = text ?? string.Empty;
        _name = name ?? string.Empty;
    }

    /// <summary>Build a variable token for attribute <paramref name="attId"/> / <paramref name="name"/> (display). Serialises to <c>{a:attId}</c>.</summary>
    public static FormulaTokenVM Variable(int attId, string name) => new FormulaTokenVM(FormulaTokenKind.Variable, attId, string.Empty, name);

    /// <summary>Build an operator/paren token. <paramref name="op"/> must be one of <c>* / + - ( )</c> (backend grammar).</summary>
    public static FormulaTokenVM Operator(string op) => new FormulaTokenVM(FormulaTokenKind.Operator, 0, op, string.Empty);

    /// <summary>Build a numeric literal token (unit-conversion factor). Serialises verbatim — valid per the backend regex but unused by the v1 QC fixture.</summary>
    public static FormulaTokenVM Number(string literal) => new FormulaTokenVM(FormulaTokenKind.Number, 0, literal, string.Empty);

    /// <summary>The exact backend token — <c>{a:AttId}</c> for a variable, verbatim <see cref="Text"/> otherwise.</summary>
    public string Emit => Kind == FormulaTokenKind.Variable ? $"{{a:{AttId}}}" : Text;

    /// <summary>The human display — the attribute <see cref="Name"/> for a variable, <c>×</c>/<c>÷</c> for <c>*</c>//, verbatim otherwise.</summary>
    public string Display => Kind switch
    {
        FormulaTokenKind.Variable => string.IsNullOrEmpty(Name) ? $"col {AttId}" : Name,
        FormulaTokenKind.Operator => Text switch { "*" => "×", "/" => "÷", _ => Text },
        _ => Text,
    };

    /// <summary>True for an <see cref="FormulaTokenKind.Variable"/> token — a dragged palette instance resolved from the editor's catalogue rather than constructed raw from XAML.</summary>
    public bool IsVariable => Kind == FormulaTokenKind.Variable;
    /// <summary>True for a <see cref="FormulaTokenKind.Number"/> token — the wire form carries no numeric literal, so the editor drops one before the override line is saved.</summary>
    public bool IsNumber => Kind == FormulaTokenKind.Number;
    /// <summary>True for an <see cref="FormulaTokenKind.Operator"/> token (operator or parenthesis).</summary>
    public bool IsOperator => Kind == FormulaTokenKind.Operator;

    // ---------------------------------------------- designer-side validity ---
    // Display-only invalid-expression markers (see INVALID_EXPRESSIONS.md) —
    // written by FormulaValidation.MarkInvalidTokens, never read back into any
    // serialised chain or persisted anywhere.
    bool _isInvalid;
    /// <summary>True when this token is one of the culprits, as far as
    /// <see cref="FormulaValidation"/> can see, that make the whole formula
    /// invalid. Drives the token's red highlight in the designer. Not
    /// persisted.
    /// </summary>
    public bool IsInvalid
    {
        get => _isInvalid;
        // This raises only on an actual change, because MarkInvalidTokens clears and resets every
        // token on each pass.
        set { if (_isInvalid != value) { _isInvalid = value; Raise(nameof(IsInvalid)); } }
    }
}
