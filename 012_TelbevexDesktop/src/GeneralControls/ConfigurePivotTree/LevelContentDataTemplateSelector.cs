/*
 * Chooses the WPF data template for a pivot-tree level by its category, looking up a keyed
 * resource from the container element so that the lookup starts where the item is displayed.
 */
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    public class LevelContentDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Without a FrameworkElement there is nowhere to look up resources, so the base
            // selector's result is used instead.
            if (item is null || container is null || container is not FrameworkElement element)
                return base.SelectTemplate(item, container);

            // Any other non-null item type throws InvalidCastException here.
            var model = (Level_VM)item;

            // Every key below must be reachable from the element, because FindResource throws when
            // a key is missing.
            switch (model.Level.B)
            {
                case PivotTreeLevel.Category.AE_Ruleset: //Activity Types
                    return (DataTemplate)element.FindResource("ActivityTypesLevel");
                case PivotTreeLevel.Category.AE_Date: //Dates
                    return (DataTemplate)element.FindResource("DatesLevel");
                case PivotTreeLevel.Category.World_AttributeValue:
                    return (DataTemplate)element.FindResource("World_AttributeValue");
                case PivotTreeLevel.Category.World_ViewHierarchy: //Progress Types
                    // Reads the global flag on every selection to choose between the two hierarchy
                    // templates.
                    if (!GeneralContext.SupportsKedgeOperations)
                        return (DataTemplate)element.FindResource("SIM_Hierarchy");
                    else
                        return (DataTemplate)element.FindResource("Kedge_Hierarchy");
                case PivotTreeLevel.Category.AE_AssignedTeamMembers: //Team Members
                    return (DataTemplate)element.FindResource("AssignedTeamMembersLevel");
                case PivotTreeLevel.Category.AE_AttributeValue:
                    return (DataTemplate)element.FindResource("AE_Attribute");
                default:
                    // Categories not listed above share the generic template.
                    return (DataTemplate)element.FindResource("DefaultLevel");
            }
        }
    }
}
