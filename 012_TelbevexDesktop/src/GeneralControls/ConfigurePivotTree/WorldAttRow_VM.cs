using System.Windows;
using System.Windows.Media;
using Telbevex.Base.Objects;
using Material.Icons;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree;

/// <summary>
/// List-box view model for one world attribute: the icon-annotated attribute with its friendly
/// name as short description, the source object's type name as category, and the data type in
/// the usage-count column.
/// </summary>
public sealed class WorldAttRow_VM
{
    public SelectKedgeAttributes.AttDefRow Row { get; }
    public MaterialIconKind IconKind { get; }
    public Brush IconBrush { get; }

    /// <summary>Friendly name — bound to the list box's short-description column.</summary>
    public string ShortDescription { get; }

    /// <summary>The source object's type name.</summary>
    public string CategoryDescription { get; }

    public string UsageCount { get; }

    /// <summary>
    /// Settable, unlike the other members, so the list box can write back a check state.
    /// </summary>
    public bool? IsChecked { get; set; }

    // The long-description and external columns and the checkboxes are suppressed via
    // visibility bindings.
    public bool IsCheckboxVisible => false;
    public string FilterText { get; }
    public string TypeName { get; }
    public string LongDescription => string.Empty;
    public Visibility ShortDescriptionVisibility => Visibility.Visible;
    public Visibility LongDescriptionVisibility => Visibility.Collapsed;
    public Visibility CategoryVisibility => Visibility.Visible;
    public Visibility UsageCountVisibility => Visibility.Visible;
    public Visibility ExternalVisibility => Visibility.Collapsed;

    public WorldAttRow_VM(
        SelectKedgeAttributes.AttDefRow row,
        MaterialIconKind iconKind,
        Brush iconBrush,
        string friendlyName,
        string typeName,
        DataAtt.DataTypes dataType)
    {
        Row = row;
        IconKind = iconKind;
        IconBrush = iconBrush;
        ShortDescription = friendlyName;
        TypeName = typeName;
        CategoryDescription = typeName;
        // The data type's enum name is shown in the usage-count column, not a count.
        UsageCount = dataType.ToString();
        // One lower-cased string over name, type and data type, so a filter can match any of them
        // with one case-insensitive search.
        FilterText = $"{friendlyName} {typeName} {dataType}".ToLowerInvariant();
    }
}
