using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.Business;

/// <summary>
/// What a "(no value)" folder is telling the user about its BelongingLevel, worded for the role.
/// </summary>
public static class PivotNoValueHintRules
{
    /// <summary>The label a level's no-value folder carries. Not localised.</summary>
    public const string NoValueLabel = "(no value)";

    /// <summary>
    /// Worded for PCA, who can run the rebuild; PC gets CoordinatorHint, which sends them to an
    /// administrator.
    /// </summary>
    public const string AdminHint =
        "Rebuild Pivot Trees may place some of these: Configure Project, Pivot Trees tab, Menu.";

    public const string CoordinatorHint =
        "A project administrator can run Rebuild Pivot Trees (Configure Project, Pivot Trees tab), " +
        "which may place some of these.";

    public static bool IsExternalLevel(PivotTreeLevel.Category category) =>
        category == PivotTreeLevel.Category.World_ViewHierarchy || category == PivotTreeLevel.Category.World_AttributeValue;

    /// <summary>
    /// The note to show with a (no value) folder, or <c>null</c> when none is right.
    /// </summary>
    public static string HintFor(string folderLabel, PivotTreeLevel.Category levelCategory, TelbevexConstants.TelbevexRoles role)
    {
        // Trimmed and matched without regard to case, so " (No Value) " also gets a hint.
        if (!string.Equals(folderLabel?.Trim(), NoValueLabel, StringComparison.OrdinalIgnoreCase)) return null;
        // The hint appears only for world hierarchy and world attribute levels.
        if (!IsExternalLevel(levelCategory)) return null;

        // Every other role gets no hint at all.
        return role switch
        {
            TelbevexConstants.TelbevexRoles.PC => CoordinatorHint,
            TelbevexConstants.TelbevexRoles.PCA => AdminHint,
            _ => null
        };
    }
}
