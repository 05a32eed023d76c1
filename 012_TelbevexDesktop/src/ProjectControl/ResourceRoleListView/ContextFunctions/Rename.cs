/*
 * Context menu action that opens a rename dialog for a selected folder or resource role and
 * refreshes the list when the rename is confirmed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class Rename : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public Rename(BaseMenu cm) : base(cm)
      {
         caption = "Rename";
         this.Icon = Telbevex.Base.Objects.AppIcon.Edit;
      }

      /// <summary>
      /// Reads the view model's _selected rather than menu.selected. Projects and teams are
      /// excluded; only folders and resource roles can be renamed here.
      /// </summary>
      public override async Task<bool> IsValidAsync()
      {
         if (menu.vm._selected == null)
            return false;

         var ot = menu.vm._selected.A;
         if (ot == ObjTypes.Folder || ot == ObjTypes.ResourceRole)
            return true;

         return false;
      }

      public override async Task GoAsync()
      {
         var dlg = new RenameObject();
         dlg.Init(menu.vm._selected);

         if (CustomChromeLibrary.ModalDialog.Show(dlg).GetValueOrDefault())
            menu.vm.RefreshClicked();
      }
   }
}
