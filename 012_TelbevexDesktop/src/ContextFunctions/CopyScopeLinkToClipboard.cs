/*
 * Copies a link to a saved pivot-tree scope to the Windows clipboard. The function applies only
 * when exactly one object is selected, it is a saved scope, and its id is positive. The link comes
 * from the same AELink.GetURL used for activities.
 */
using Telbevex.Base.Objects;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class CopyScopeLinkToClipboard : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public CopyScopeLinkToClipboard(BaseMenu cm) : base(cm)
        {
            caption = "Copy Scope link to clipboard";
            Icon = AppIcon.Hyperlink;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.Selected_Objs == null || menu.Selected_Objs.Count != 1)
                return false;
            var o = menu.Selected_Objs[0];
            // A null object or an id of 0 or less makes the function unavailable.
            return o != null && o.A == ObjTypes.PivotTreeSavedScope && o.id > 0;
        }

        public override async Task GoAsync()
        {
            var target = menu.Selected_Objs[0];
            // The scope id takes the place of the activity id in the project-scoped URL.
            var link = AELink.GetURL(App.CurrentScopeContainer.cap.project.id, target.id);
            System.Windows.Clipboard.SetDataObject(link);
            Display.Notify("Copied", $"The link to the scope '{target.D}' has been copied to the Windows clipboard.", Telbevex.WpfInterop.Display2.Category.Info);
        }
    }
}
