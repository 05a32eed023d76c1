/*
 * Context menu for the resource role list. It builds the action items and records the clicked node
 * and the multi-selection. Each action reads these by casting cm back to this menu, and it reaches
 * the view model through vm to refresh the list or open dialogs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.ResourceRoles;
using Telbevex.Desktop.ProjectControl.ResourceRoleListView;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView.ContextFunctions
{
   public class Menu : Telbevex.Desktop.ContextFunctions.BaseMenu
   {
      public ListViewControl control { get; set; }
      public ResourceRoles_VM vm { get; private set; }

      public Obj selected { get; private set; }
      public List<Obj> selecteds { get; private set; }
      public Menu(ResourceRoles_VM vm)
      {
         this.vm = vm;

         // Items appear in the order they are added here. Each action gets this menu so its menu
         // property can reach selected and vm.
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddRole(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddFolder(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new EditRole(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new Rename(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new Resequence(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new ExportToJson(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new ImportFromJson(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new Refresh(this), ci));
         this.Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new Delete(this), ci));
      }

      /// <summary>
      /// The selection is stored before the base call, so any validity check that the base call
      /// runs sees the node just clicked rather than the previous one.
      /// </summary>
      public async Task<bool> PrepForPopupAsync(Obj selected, List<Obj> selecteds)
      {
         this.selected = selected;
         this.selecteds = selecteds;

         return await base.PrepForPopupAsync(selecteds);
      }
   }
}
