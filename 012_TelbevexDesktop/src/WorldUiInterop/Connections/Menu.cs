/*
 * Context menu tied to one DadBase_VM, kept in base_vm, that offers two items,
 * OpenWorldDetailsWindow and RaiseNewActivity, each built with this menu.
 */
using Telbevex.Desktop.ContextFunctions;



using Telbevex.Base.ViewModels.DadConnections;

namespace Telbevex.Desktop.WorldUiInterop.Connections
{
    public class Menu : BaseMenu
    {
        public DadBase_VM base_vm { get; private set; }
        public Menu(DadBase_VM base_vm) : base()
        {
            this.base_vm = base_vm;
            this.Items.Add(new BaseMenuItem(new OpenWorldDetailsWindow(this), ci));
            this.Items.Add(new BaseMenuItem(new RaiseNewActivity(this), ci));
        }
    }
}
