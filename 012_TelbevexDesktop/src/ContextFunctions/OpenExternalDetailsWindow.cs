/*
 * A context-menu function that opens the details window for the current selection, offered only
 * when the project has dad enabled. IsValidAsync shows the entry when any XObjs or any activities
 * and team relations are selected. GoAsync prefers the first selected XObj and otherwise opens the
 * details for the selected activities.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.ClientSpecificSpecials.JalnoVik;
using System;
using System.Threading.Tasks;
using Desktop = Telbevex.Desktop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class OpenExternalDetailsWindow : BaseFunction
    {
        /// <summary>
        /// Casts cm to BaseMenu on every access, which holds because the constructor only accepts a
        /// BaseMenu.
        /// </summary>
        BaseMenu menu { get { return (BaseMenu)cm; } }
        public OpenExternalDetailsWindow(BaseMenu cm)
           : base(cm)
        {
            caption = "Open dad Object Details";
            icon_string = "ic_hyperlink_darkred.png";

        }


        public override async Task<bool> IsValidAsync()
        {

            // Hidden entirely when the project has dad disabled.
            if (GeneralContext.proj.IsDadEnabled() == false)
                return false;

            if (menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0)
                return true;

            if (menu.Selected_XObjs != null && menu.Selected_XObjs.Count > 0)
                return true;

            return false;
        }

        public override async Task GoAsync()
        {
            // The checks run in the opposite order to IsValidAsync. When both kinds are selected,
            // the XObjs win and only the first one is opened.
            if (menu.Selected_XObjs != null && menu.Selected_XObjs.Count > 0)
            {
                BaseFunction.go_OpenSimDetailsWindow(this.menu.Selected_XObjs[0]);
            }
            else if (menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0)
            {
                BaseFunction.go_OpenSimDetailsWindow(menu.Selected_Activities());
            }
        }
    }
}
