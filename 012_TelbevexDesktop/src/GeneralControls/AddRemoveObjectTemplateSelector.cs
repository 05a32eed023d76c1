/*
 * Picks the list item template by type: XObj items get AddRemoveItem_XObj and all others get
 * AddRemoveItem_Obj.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.External;

namespace Telbevex.Desktop.GeneralControls
{
    public class AddRemoveObjectTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item or a container that is not a FrameworkElement gets no template.
            if (item == null || container is not FrameworkElement fe) return null;
            return item is XObj
                ? (DataTemplate)fe.FindResource("AddRemoveItem_XObj")
                : (DataTemplate)fe.FindResource("AddRemoveItem_Obj");
        }
    }
}
