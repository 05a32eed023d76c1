namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// Maps the server-advertised icon names on rollup rows to a semantic
/// <see cref="DadIconKind"/>. Any name that isn't known maps to
/// <see cref="DadIconKind.Default"/>.
/// </summary>
public static class DadIcons
{
    public static DadIconKind KindFor(string? iconName)
    {
        // Matching is exact and case-sensitive; a null name or any variant spelling falls to
        // Default.
        return iconName switch
        {
            "ic_folder_red.png" => DadIconKind.FolderRed,
            "ic_folder_gold.png" => DadIconKind.FolderGold,
            "ic_folder_green.png" => DadIconKind.FolderGreen,
            "ic_folder_blue.png" => DadIconKind.FolderBlue,
            "ic_cable_blue.png" => DadIconKind.Cable,
            "ic_tagged_blue.png" => DadIconKind.Tagged,
            "ic_tree_black.png" => DadIconKind.TreeBlack,
            "ic_tree_blue.png" => DadIconKind.TreeBlue,
            "ic_attribute_blue.png" => DadIconKind.Attribute,
            "ic_filter_blue.png" => DadIconKind.Filter,
            _ => DadIconKind.Default
        };
    }

    /// <summary>True for the folder icon kinds.</summary>
    public static bool IsFolder(DadIconKind kind)
    {
        // Only the four coloured folder kinds count; TreeBlack, TreeBlue and Default do not.
        return kind switch
        {
            DadIconKind.FolderRed or DadIconKind.FolderGold
                or DadIconKind.FolderGreen or DadIconKind.FolderBlue => true,
            _ => false
        };
    }
}
