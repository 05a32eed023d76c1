/*
 * Copies a link to a single selected activity to the Windows clipboard and confirms it with a
 * notice. The function applies only when exactly one object is selected and that object is an
 * activity instance. The link is built from the current project id and the activity id.
 */
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class CopyActivityLinkToClipboard : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public CopyActivityLinkToClipboard(BaseMenu cm) : base(cm) { caption = "Copy Activity link to clipboard"; Icon = AppIcon.Hyperlink; }

        public override async Task<bool> IsValidAsync()
        {
            // Single activity instance only (not relation objects or other object kinds)
            if (menu.Selected_Objs == null || menu.Selected_Objs.Count == 0 || menu.Selected_Objs.Count > 1)
                return false;

            // AllOfA gives the common object type of the selection, compared here against
            // ActivityInstance.
            if (WpfInterop.Extensions.AllOfA(menu.Selected_Objs) == (int)ObjTypes.ActivityInstance)
                return true;

            return false;
        }

        public override async Task GoAsync()
        {
            // The cast relies on IsValidAsync having allowed only a single activity instance.
            var ai = (ActivityInstance)menu.Selected_Objs[0];
            var link = AELink.GetURL(App.CurrentScopeContainer.cap.project.id, ai.id);
            System.Windows.Clipboard.SetDataObject(link);
            Display.Notify("Copied", "The activity link has successfully been copied to the Windows clipboard.", Telbevex.WpfInterop.Display2.Category.Info);
        }
    }
}
