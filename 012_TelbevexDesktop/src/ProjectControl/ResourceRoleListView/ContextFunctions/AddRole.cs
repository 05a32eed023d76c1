/*
 * Context menu action that opens the resource role editor in add mode for a selected project,
 * folder or team node, and refreshes the list when the dialog is confirmed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop;
using Telbevex.Desktop.ProjectControl.ResourceRoleDesign;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class AddRole : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public AddRole(BaseMenu cm) : base(cm)
      {
         caption = "Add New Resource Role...";
         this.Icon = Telbevex.Base.Objects.AppIcon.Add;
      }

      public override async Task<bool> IsValidAsync()
      {
         if (menu.selected == null)
            return false;

         var ot = menu.selected.A;
         if (ot == ObjTypes.Project || ot == ObjTypes.Folder || ot == ObjTypes.Team)
            return true;

         return false;
      }

      /// <summary>
      /// The availability check reads menu.selected, but the editor receives the view model's
      /// project or team and its _selected object as the place to add.
      /// </summary>
      public override async Task GoAsync()
      {
         EditResourceRole dlg = new EditResourceRole();
         dlg.InitAdd(menu.vm.proj_or_team, menu.vm._selected);

         if (CustomChromeLibrary.ModalDialog.Show(dlg).GetValueOrDefault())
            menu.vm.RefreshClicked();
      }
   }
}
