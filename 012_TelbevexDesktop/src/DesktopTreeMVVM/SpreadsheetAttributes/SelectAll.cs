/*
 * Counterpart of DeSelectAll with the same context-menu command shape, except that it calls
 * CheckAll(true) to tick every checkbox under the right-clicked attribute node.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;
using System.Threading.Tasks;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    public class SelectAll : BaseFunction
    {
        private SSAttribsContextMenu menu => (SSAttribsContextMenu)cm;
        /// <summary>
        /// Constructor
        /// </summary>
        public SelectAll(BaseMenu cm) : base(cm)
        {
            caption = "Select All";
            Icon = AppIcon.CheckboxChecked;
        }

        public override async Task<bool> IsValidAsync() => menu.node != null;

        public override async Task GoAsync()
        {
            // The type test is repeated here because IsValidAsync accepts any non-null node; other
            // node kinds are ignored.
            if (menu.node == null
                || !(menu.node is SSAttribsNode_VM))
                return;

            ((SSAttribsNode_VM)menu.node).CheckAll(true);
        }
    }
}
