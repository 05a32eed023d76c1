using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

/// <summary>
/// Timeline item template dispatch: attachment-only items first, then entries authored by the
/// system, else the user-driven template.
/// </summary>
public class HistoryTemplateSelector : DataTemplateSelector
{
    public override DataTemplate? SelectTemplate(object? item, DependencyObject container)
    {
        // The cast assumes the container is a FrameworkElement; resources are looked up from it
        // upward, so the three template keys must be reachable from there.
        var owner = (FrameworkElement)container;
        if (item is not HistoryItemViewModel model) return null;
        // A missing ude also routes here, so the system and user templates below can rely on ude
        // being set.
        if (model.ShowAttachmentsOnly || model.ude is null)
            return (DataTemplate)owner.FindResource("AttachmentsOnlyHistoryItem");
        return HistoryIcons.IsSystemAuthor(model.UserTelbevex_id)
            ? (DataTemplate)owner.FindResource("SystemDrivenHistoryItem")
            : (DataTemplate)owner.FindResource("UserDrivenHistoryItem");
    }
}
