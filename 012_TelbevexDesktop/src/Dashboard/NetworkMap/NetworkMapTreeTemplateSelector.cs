using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.ViewModels;

using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>
/// Picks the per-item DataTemplate for the Network Map tree: placeholder nodes get the
/// loading template, every other item the node template. Templates are resolved by x:Key
/// string via the visual container's <see cref="FrameworkElement.FindResource"/>.
/// </summary>
public sealed class NetworkMapTreeTemplateSelector : DataTemplateSelector
{
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        // Throws InvalidCastException if the container is not a FrameworkElement.
        var fe = (FrameworkElement)container;
        // Only Placeholder nodes get the loading template. Any other item, including non-node
        // objects, gets the node template.
        if (item is MapTreeNode_VM { Kind: MapNodeKind.Placeholder })
            return (DataTemplate)fe.FindResource("NetworkMapLoadingTemplate");
        return (DataTemplate)fe.FindResource("NetworkMapNodeTemplate");
    }
}
