/*
 * Opens a details window for a world object when the project has this feature enabled. The object
 * is either a selected world object, or an object resolved from selected activities. When both
 * kinds are selected, world objects take precedence.
 */
using System.Threading.Tasks;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class OpenWorldDetailsWindow : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public OpenWorldDetailsWindow(BaseMenu cm) : base(cm)
        {
            // The caption uses the configurable world-object noun rather than a fixed word.
            this.caption = "Open " + GeneralContext.WorldObjectNoun + " Details";
            icon_string = "DADIcon.png";
        }

        public override async Task<bool> IsValidAsync()
        {
            // With the feature disabled, the function is hidden whatever is selected.
            if (!GeneralContext.proj.IsDadEnabled())
                return false;

            if (menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0)
                return true;

            if (menu.Selected_XObjs != null && menu.Selected_XObjs.Count > 0)
                return true;

            return false;
        }

        public override async Task GoAsync()
        {
            // Only the first selected XObj is opened, but every selected activity is resolved and
            // opened. For example, two linked activities give two windows. Neither call is
            // awaited.
            if (menu.Selected_XObjs != null &&  menu.Selected_XObjs.Count > 0)
                go_OpenSimDetailsWindow(menu.Selected_XObjs[0]);
            else if (menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0)
                go_OpenSimDetailsWindow(menu.Selected_Activities());
        }
    }
}
