/*
 * Fills a node of the DAD tree on demand: a child placeholder is created first, and on expansion
 * the node's rows are fetched through GetTreeRowsTool for its own Obj.id and turned into child
 * nodes with icons. LoadChildren moves the whole load onto the WPF dispatcher.
 * LoadChildren_Dispatched clears the existing children before it queries, so a reload replaces the
 * children rather than appending to them.
 */
using Telbevex.Base.DataResults;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.L4.Toolbox.Dad.Tools.Tree;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.UI.Core;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.Desktop.DesktopTreeMVVM.DAD
{
    public class DADNode_VM : Telbevex.WpfInterop.Tree.ObjNode_VM
    {
        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            return new DADNode_VM() { Description = "Loading...", ParentNode = this };
        }
        public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            // The cast throws if a core of another type is passed.
            var dadCore = (DADCore_VM)core;
            await ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() => LoadChildren_Dispatched(dadCore, dispatcher));
        }

        private async Task LoadChildren_Dispatched(DADCore_VM core, object dispatcher)
        {
            Children.Clear();

            var result = await GeneralContext.Tools.Execute(
                new GetTreeRowsTool(),
                new GetTreeRowsInput(core.context, core.layer_id, Obj.id));

            // A failed tool result is handled like an empty list: nothing is added, and the node
            // is left with no children after the earlier clear.
            var list = result.Success ? result.Value : null;
            if (list != null)
            {
                foreach (var row in list)
                {
                    var cn = (DADNode_VM)NewChildNode(core);
                    cn.InitObjAndChildren(core, row, row.HasChildren);

                    // The icon style is looked up from the row's B and C values under the DAD_v14
                    // category.
                    var style = Telbevex.WpfInterop.Icons.IconCatalog.ForXObj(
    Telbevex.Base.Objects.DbConnInfo.Category.DAD_v14,
    cn.Obj.B,
    cn.Obj.C);
                    cn.IconKind = style.Kind;
                    cn.IconBrushKey = style.BrushKey;
                    cn.IconColour = style.Colour;

                    ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(() =>
                    {
                        Children.Add(cn);
                    });
                }
            }
        }
    }
}
