using Telbevex.Desktop.DesktopTreeMVVM.DAD;
using Telbevex.Desktop.WorldUiInterop.Relationships;
using Telbevex.WpfInterop.Tree;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Tree;
    public class TreeNodeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {




            // Type 503 nodes with an object get the team-user template; a node whose Obj is null
            // falls through to the general template.
            if (item is ObjNode_VM && ((ObjNode_VM)item).Obj != null && ((ObjNode_VM)item).Obj.A == (Telbevex.Base.Objects.ObjTypes)503)  // if type team node
            {
                return (DataTemplate)((FrameworkElement)container).FindResource("TelbevexTier1TeamUserNodeTemplate");
            }


            // Relationship nodes and DAD nodes deliberately share the same template.
            if (item is RelsNode_VM) { return (DataTemplate)((FrameworkElement)container).FindResource("DADNodeTemplate"); }

            if (item is DADNode_VM) { return (DataTemplate)((FrameworkElement)container).FindResource("DADNodeTemplate"); }

            // Pivot rows carry their own icon, alert badge and state roll-up.
            if (item is Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.PivotNodeWPF_VM) { return (DataTemplate)((FrameworkElement)container).FindResource("PivotNodeTemplate"); }

            // FindResource throws when a key is missing, so all five template keys must be
            // reachable from the container.
            return (DataTemplate)((FrameworkElement)container).FindResource("TelbevexNodeTemplate");
        }
    }
