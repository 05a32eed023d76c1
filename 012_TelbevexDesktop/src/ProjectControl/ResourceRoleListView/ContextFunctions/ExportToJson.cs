/*
 * Context menu action that passes the selected project or folder node to
 * ExportResourceRolesToFile, which writes the roles beneath it to a JSON file.
 */
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class ExportToJson : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public ExportToJson(BaseMenu cm) : base(cm)
      {
         caption = "Export To Json";
         this.Icon = Telbevex.Base.Objects.AppIcon.ExportExcel;
      }

      public override async Task<bool> IsValidAsync()
      {
         var selected = menu.vm._selected;
         return selected != null && (selected.A == ObjTypes.Project || selected.A == ObjTypes.Folder);
      }

      public override async Task GoAsync()
      {
         // Falls back to the view model's project or team when nothing is selected. The node's
         // display name also feeds the file name and the export notes.
         var selected = menu.vm._selected ?? menu.vm.proj_or_team;
         if (selected == null)
            return;

         await ExportResourceRolesToFile.Go(
            parent_vm: menu.vm,
            root: selected,
            rootDisplayName: selected.D);
      }
   }
}
