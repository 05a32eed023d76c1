/*
 * Context-menu command that clears every checkbox under the right-clicked attribute node by
 * calling CheckAll(false) on it.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;
using System.Threading.Tasks;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    public class DeSelectAll : BaseFunction
    {
        private SSAttribsContextMenu menu => (SSAttribsContextMenu)cm;
        /// <summary>
        /// Constructor
        /// </summary>
        public DeSelectAll(BaseMenu cm) : base(cm)
        {
            caption = "Deselect All";
            Icon = AppIcon.CheckboxBlank;
        }

        /// <summary>
        /// Validity needs only a target node, so the item can appear for a node that is not an
        /// SSAttribsNode_VM; GoAsync then returns without doing anything.
        /// </summary>
        public override async Task<bool> IsValidAsync() => menu.node != null;

        public override async Task GoAsync()
        {
            if (menu.node == null
                || !(menu.node is SSAttribsNode_VM))
                return;

            ((SSAttribsNode_VM)menu.node).CheckAll(false);
        }
    }
}
