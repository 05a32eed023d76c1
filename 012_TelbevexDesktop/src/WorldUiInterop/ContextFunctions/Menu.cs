/*
 * Builds a context menu with two items, one opening world details and one raising a new activity.
 */
using Telbevex.Desktop.ContextFunctions;


namespace Telbevex.Desktop.WorldUiInterop.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public Menu() : base()
        {
            Items.Add(new BaseMenuItem(new OpenWorldDetailsWindow(this), ci));
            Items.Add(new BaseMenuItem(new RaiseNewActivity(this), ci));
        }
    }
}
