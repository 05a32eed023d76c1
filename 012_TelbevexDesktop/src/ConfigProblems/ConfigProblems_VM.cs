using Telbevex.Base.Business;
using Material.Icons;
using System.Windows;

namespace Telbevex.Desktop.ConfigProblems;

/// <summary>One row: a thing that does not behave as set up.</summary>
public sealed class ConfigProblemRow_VM
{
    public ConfigProblemRow_VM(ConfigProblemRow row, ActivityTypePlace place, ScopeOwner? owner = null)
    {
        Row = row;
        Place = place;
        Owner = owner;
    }

    /// <summary>The infocenter team that owns a saved scope, resolved only for scope rows and null for everything else.</summary>
    /// <remarks>
    /// A scope listed here that is not shown belongs to another team.
    /// </remarks>
    public ScopeOwner? Owner { get; }

    /// <summary>The row, which carries the plain name and the finding line.</summary>
    public ConfigProblemRow Row { get; }
    /// <summary>Where the thing sits in the Activity Types tree, or the fact that it is not filed.</summary>
    public ActivityTypePlace Place { get; }

    /// <summary>
    /// Id, type and kind pass straight through from the row, so sorting and the Show routing see
    /// the same values as the list built them.
    /// </summary>
    public int ObjId => Row.ObjId;
    public int ObjType => Row.ObjType;
    public string Kind => Row.Kind;

    /// <summary>What is being shown: the tree's own name, or the one from the row when the tree is not read.</summary>
    public string Name => Place?.DisplayName ?? Row.Name;

    /// <summary>The finding lines, in display form.</summary>
    public string Problems => Row.Problems;

    /// <summary>
    /// Whether Show will do anything.
    /// </summary>
    /// <remarks>
    /// A type that is not filed has no place to show, and a saved scope in another team's tree is
    /// listed with that team's name instead of a Show.
    /// </remarks>
    public bool CanShow => (Place == null || Place.IsFiled) && (Owner == null || Owner.InMyTree);

    /// <summary>Show, when the thing has a place; otherwise the button is replaced by the team's name or by nothing.</summary>
    public Visibility ShowVisibility => CanShow ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The team's own name in place of Show, for a saved scope filed under another team.
    /// Empty when there is nothing to name.
    /// </summary>
    public string InsteadOfShow =>
        CanShow || Owner == null ? "" : Owner.Name;

    /// <summary>
    /// Keyed on the text length, so the label is hidden both when Show is available and when no
    /// owner name was found.
    /// </summary>
    public Visibility InsteadOfShowVisibility =>
        InsteadOfShow.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Why the name stands in for the missing button.</summary>
    public string InsteadOfShowToolTip =>
        Owner == null
            ? ""
            : $"This saved scope belongs to {Owner.Name}. It is in that team's Scopes tree, not yours.";

    /// <summary>
    /// The tooltip for a row that cannot be shown always reads as not filed, including a scope
    /// owned by another team, whose button is collapsed anyway.
    /// </summary>
    public string ShowToolTip =>
        !CanShow ? NotFiledToolTip
        : ObjType switch
        {
            (int)Telbevex.Base.Objects.ObjTypes.ActivityRuleset => "Go to this Activity Type in Types of Activities",
            (int)Telbevex.Base.Objects.ObjTypes.PivotTree => "Go to this pivot tree in Pivot Trees",
            (int)Telbevex.Base.Objects.ObjTypes.PivotTreeSavedScope => "Go to this saved scope in Scopes & Reporting",
            _   => "Go to this item"
        };

    /// <summary>What a screen reader announces, instead of the bare button text "Show".</summary>
    public string ShowAutomationName => $"Show {Name}";

    /// <summary>The row as kind and name.</summary>
    public override string ToString() => $"{Kind}, {Name}";

    /// <summary>
    /// Shared so the wording for an unfiled type stays the same wherever it is used.
    /// </summary>
    public const string NotFiledToolTip =
        "It is not in the Activity Types tree, so there is nowhere to show it.";
}

/// <summary>The infocenter team whose tree owns a saved scope, with whether that tree is this staff member's own.</summary>
public sealed record ScopeOwner(int Id, string Name, bool InMyTree);

/// <summary>The whole page, in the form that is laid out.</summary>
public sealed class ConfigProblems_VM
{
    /// <summary>
    /// True when the list could not be read and nothing is shown.
    /// </summary>
    public bool Failed { get; init; }

    /// <summary>
    /// The summary always names the nightly schedule; when the read failed or found nothing, the
    /// empty text and icon carry the rest.
    /// </summary>
    public string Header => "Platform Health";

    /// <summary>
    /// What the check does, shown even when it found nothing, because "Nothing needs attention."
    /// on its own does not say how often it looks.
    /// </summary>
    public string Summary
    {
        get
        {
            if (Failed || Rows.Count == 0)
            {
                return "Checked every night. This is what the last check found.";
            }
            // Nothing here blocks, and the list clears itself after a fix, so the summary says those two
            // things rather than leaving them to be discovered.
            return $"Checked every night. The last check found {Rows.Count} " +
                $"{(Rows.Count == 1 ? "item that needs" : "items that need")} attention. Nothing is blocked. " +
                "Fix an item and it leaves this list after the next check.";
        }
    }

    /// <summary>
    /// Starts as an empty array, so the counts used by the visibility properties never meet a null
    /// list.
    /// </summary>
    public IReadOnlyList<ConfigProblemRow_VM> Rows { get; init; } = Array.Empty<ConfigProblemRow_VM>();
    public string EmptyText { get; init; } = "";

    /// <summary>
    /// The list is hidden when there are no rows, and the empty text shows instead.
    /// </summary>
    public Visibility ListVisibility => Rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>A check mark when nothing was found, an alert when the read failed.</summary>
    public MaterialIconKind EmptyIcon =>
        Failed
            ? MaterialIconKind.AlertCircleOutline
            : MaterialIconKind.CheckCircleOutline;

    /// <summary>
    /// The empty panel and the list are each other's opposites, so exactly one of them is visible.
    /// </summary>
    public Visibility EmptyVisibility => Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
}
