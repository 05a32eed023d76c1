/*
 * Picks the same ValidTemplate for every item, whatever the item or container; it returns null
 * when ValidTemplate is unset.
 */
namespace Telbevex.Desktop.Styles;

using System.Windows;
using System.Windows.Controls;

public class ListViewTemplateSelector : DataTemplateSelector
{
    public DataTemplate? ValidTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        return ValidTemplate;
    }

}
