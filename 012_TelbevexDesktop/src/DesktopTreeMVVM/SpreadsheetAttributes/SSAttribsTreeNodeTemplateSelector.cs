/*
 * Chooses the data template for each spreadsheet-attribute tree item by name from the container's
 * resources. Checkable attributes get SSAttribute and sections get SSSection. Every other item,
 * including items that are not SSAttribsNode_VM, gets SSHeader.
 */
using Telbevex.WpfInterop.Tree;
using System.Windows;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    public class SSAttribsTreeNodeTemplateSelector : TreeNodeTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement el = (FrameworkElement)container;

            if (item is SSAttribsNode_VM)
            {
                SSAttribsNode_VM ga = (SSAttribsNode_VM)item;

                // This test runs first, so a node that is both checkable and a section gets the
                // attribute template.
                if (ga.IsCheckableAttribute())
                {
                    return (DataTemplate)el.FindResource("SSAttribute");
                }
                else if (ga.IsSection)
                {
                    return (DataTemplate)el.FindResource("SSSection");
                }
            }

            return (DataTemplate)el.FindResource("SSHeader");
        }
    }
}
