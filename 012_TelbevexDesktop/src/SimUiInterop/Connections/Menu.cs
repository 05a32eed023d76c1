/*
 * A context menu shared by the block and cable sheath controls. It keeps the clicked SimBase_VM
 * and adds a details-window action and a new-activity action, each given this menu. The controls
 * call PrepForPopupAsync before opening it.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base;

namespace Telbevex.Desktop.SimUiInterop.Connections
{
    public class Menu : BaseMenu
    {
        public SimBase_VM base_vm { get; private set; }

        public Menu(SimBase_VM base_vm)
        {
            // MENU
            this.base_vm = base_vm;

            // All the menu items we would ever need
            this.Items.Add(new BaseMenuItem(new OpenExternalDetailsWindow(this), ci));
            this.Items.Add(new BaseMenuItem(new RaiseNewActivity(this), ci));
        }
    }
}  // end namespace
