/*
 * Context menu action for the resource role list. For a selected project, folder or team node, it
 * opens a create-object dialog limited to one folder category. It then links each new object under
 * that node with a view-folder relation, reports the count and refreshes the view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.WorkPackageTypeDesign;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class AddFolder : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public AddFolder(BaseMenu cm) : base(cm)
      {
         caption = "Add New Folder(s)...";
         this.Icon = Telbevex.Base.Objects.AppIcon.FolderOpen;
      }

      /// <summary>
      /// Reads menu.selected, which the menu sets in PrepForPopupAsync. With no selection, or any
      /// other object type, the action is hidden.
      /// </summary>
      public override async Task<bool> IsValidAsync()
      {
         if (menu.selected == null)
            return false;

         var ot = menu.selected.A;
         return ot == ObjTypes.Project || ot == ObjTypes.Folder || ot == ObjTypes.Team;
      }

      public override async Task GoAsync()
      {
         if (menu.selected == null) return;

         // The new folder is created as a resource role folder, then linked to the selected node
         // with a resource role folder relation below.
         var coa = new List<System.Tuple<ObjTypes, int>>
         {
            new System.Tuple<ObjTypes, int>(ObjTypes.Folder, (int)Folder.Category.ProjectControl_ResourceRole)
         };

         var dlg = new CreateNewObj();
         dlg.Init(coa);
         dlg.PlaceName = menu.selected.D;

         // A cancelled or closed dialog gives false or null, and both end here without creating
         // any relation.
         if (CustomChromeLibrary.ModalDialog.Show(dlg).GetValueOrDefault() == false)
            return;

         // One relation object is reused: idP stays the selected node while idC is swapped for
         // each new id and created in turn. With three ids the notice reads "3 added
         // successfully."
         var rel = new Rel_ResourceRoleViewFolders { idP = menu.selected.id };
         foreach (var id in dlg.result_ids)
         {
            rel.idC = id;
            await Tools.AE.CreateRelAsync(rel);
         }

         Display.Notify("Success", $"{dlg.result_ids.Count.ToString()} added successfully.", Telbevex.WpfInterop.Display2.Category.Success);
         menu.vm.RefreshClicked();
      }
   }
}
