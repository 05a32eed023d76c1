/*
 * Context menu action that runs the shared resequence workflow over the children of a selected
 * project, folder or team node. It uses the resource role view-folder relation and refreshes the
 * list when the workflow reports a change.
 */
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop;
using Telbevex.WpfInterop.Tree;
using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class Resequence : BaseFunction
   {
      private Menu menu => (Menu)cm;

      public Resequence(BaseMenu cm) : base(cm)
      {
         caption = "Resequence";
         this.Icon = Telbevex.Base.Objects.AppIcon.Resequence;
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

      public override async Task GoAsync()
      {
         // The view model is cast to BaseWithTree_VM for the workflow, and the list is refreshed
         // only when Go returns true.
         if (await Telbevex.Desktop.AppWorkflows.Resequence.Go((BaseWithTree_VM)menu.vm, cm.Dispatcher, Telbevex.Base.Rel.RelTypes.ResourceRoleViewFolders))
            menu.vm.RefreshClicked();
      }
   }
}
