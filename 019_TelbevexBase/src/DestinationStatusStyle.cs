using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base;

/// Lightweight (non-singleton) styling record for a destination-status action tile.
/// Decouples the button's visuals from the state-machine data in `DestinationStatus_Base`.
public sealed record DestinationStatusStyle(string IconKey,string TileBgKey,string TileFgKey,DestinationStatusRank Rank)
{
    /// The `+ Raise` tile.
    public static DestinationStatusStyle Raise { get; } = new("IconPlus","InfoBg","Blue",DestinationStatusRank.Primary);
    /// <summary>
    /// Rank comes from the style, not the row, so a context with no case in For (e.g. PCFlag)
    /// counts as Neutral here and in Order. These two flags are the only rank tests on a style;
    /// adding a DestinationStatusRank member needs its own check.
    /// </summary>
    public bool IsPrimary => Rank == DestinationStatusRank.Primary;
    /// <summary>
    /// Destructive covers both the reject contexts and PCDelete, since all four map to the red
    /// ErrorBg tiles in For. Moving a context to another rank in For changes this flag and its
    /// place in Order together.
    /// </summary>
    public bool IsDestructive => Rank == DestinationStatusRank.Destructive;

    /// Icon + tile styling for each destination kind; anything else falls back to a neutral tile.
    public static DestinationStatusStyle For(DestinationStatus_Base.enContext c) => c switch
    {
        // Success (✔).
        DestinationStatus_Base.enContext.TMComplete            => new("IconCheck","SuccessBg",   "Success",     DestinationStatusRank.Primary),
        DestinationStatus_Base.enContext.TLApprove             => new("IconCheck","SuccessBg",   "Success",     DestinationStatusRank.Primary),
        DestinationStatus_Base.enContext.PCApprove             => new("IconCheck","SuccessBg",   "Success",     DestinationStatusRank.Primary),
        // Neutral — amber flag/escalate, blue save, assign, undo-flag and reopen.
        DestinationStatus_Base.enContext.TMFlag2               => new("IconFlag", "WarningBg",   "WarningText", DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TLFlagToPC            => new("IconFlag", "WarningBg",   "WarningText", DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TMAddAdditionalInfo   => new("IconSave", "InfoBg",      "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TLAddAdditionalInfo   => new("IconSave", "InfoBg",      "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.PCAddAdditionalInfo   => new("IconSave", "InfoBg",      "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TLAssign              => new("IconPeople","InfoBg",     "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TMAssignToMe          => new("IconPeople","InfoBg",     "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.PCAssignToTeam        => new("IconPeople","InfoBg",     "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.TLUndoFlagged         => new("IconHistory","InfoBg",    "Blue",        DestinationStatusRank.Neutral),
        DestinationStatus_Base.enContext.PCReopen              => new("IconHistory","InfoBg",    "Blue",        DestinationStatusRank.Neutral),
        // Destructive (✖) — red.
        DestinationStatus_Base.enContext.TLRejectToTeamMembers => new("IconUndo", "ErrorBg",     "Error",       DestinationStatusRank.Destructive),
        DestinationStatus_Base.enContext.TLRejectToExecution   => new("IconUndo", "ErrorBg",     "Error",       DestinationStatusRank.Destructive),
        DestinationStatus_Base.enContext.PCReject              => new("IconUndo", "ErrorBg",     "Error",       DestinationStatusRank.Destructive),
        DestinationStatus_Base.enContext.PCDelete              => new("IconTrash","ErrorBg",     "Error",       DestinationStatusRank.Destructive),
        // Fallback — generic neutral.
        _ => new DestinationStatusStyle("IconClipboard","InfoBg","Blue",DestinationStatusRank.Neutral),
    };

    /// Orders actions for display by the rank derived from each row's context via `For`;
    /// the relative order within a rank is preserved (stable).
    public static List<DestinationStatus_Base> Order(IEnumerable<DestinationStatus_Base> actions) => actions
        .OrderBy(a => (int) For(a.context).Rank)
        .ToList();

    /// Strips the "(...)" decoration from a row's `h2` parenthetical (e.g. "(for Project Control)"
    /// → "for Project Control"). Rows without an `h2` yield an empty string.
    public static string SecondaryText(DestinationStatus_Base action) => (action.h2 ?? string.Empty).Trim('(', ')', ' ');
}
