/*
 * ResequenceItem is the record bound as the DataContext of each ResequenceItemControl. Its desc is
 * the sort key, and tag carries any caller object.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Material.Icons;

namespace Telbevex.WpfInterop.ResequenceItems;

public class ResequenceItem
{
    public string? desc { get; set; }

    public MaterialIconKind IconKind { get; set; }
    public Brush? IconBrush { get; set; }

    public object? tag { get; set; }
}

/// <summary>
/// Interaction logic for ResequenceItemControl.xaml
/// </summary>
public partial class ResequenceItemControl : UserControl
{
    public ResequenceItemControl() => InitializeComponent();
}
