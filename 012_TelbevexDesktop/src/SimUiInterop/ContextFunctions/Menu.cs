/*
 * Context menu that fills itself at construction with two items, each wrapping a command built
 * with this menu and a cached image from Resources.
 */
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.SimUiInterop.ContextFunctions {
    public class Menu : BaseMenu {
        public Menu() {
            Items.Add(new BaseMenuItem(new OpenExternalDetailsWindow(this), Resources.attributeImport.ci));
            Items.Add(new BaseMenuItem(new RaiseNewActivity(this), Resources.arrow_right_same.ci));
        }
    }
}
