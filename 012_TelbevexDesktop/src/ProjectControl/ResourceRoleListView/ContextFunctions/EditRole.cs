/*
 * Context menu action that opens the resource role editor on the selected role and refreshes the
 * list after a confirmed save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop;
using Telbevex.Desktop.ProjectControl.ResourceRoleDesign;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class EditRole : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public EditRole(BaseMenu cm) : base(cm)
      {
         caption = "Edit";
         this.Icon = Telbevex.Base.Objects.AppIcon.Edit;
      }

      public override async Task<bool> IsValidAsync()
      {
         return menu.vm._selected != null && menu.vm._selected.A == Telbevex.Base.Objects.ObjTypes.ResourceRole;
      }

      public override async Task GoAsync()
      {
         // The type pattern both checks and casts, so null or any object that is not a
         // ResourceRole leaves without opening a dialog.
         if (!(menu.vm._selected is ResourceRole rr))
            return;

         var dlg = new EditResourceRole();
         // Awaited so the editor's setup finishes before the dialog is shown.
         await dlg.InitEditAsync(rr);

         if (CustomChromeLibrary.ModalDialog.Show(dlg).GetValueOrDefault())
            menu.vm.RefreshClicked();
      }
   }
}
