/*
 * Context-menu command that renames the selected folder or activity type through a RenameObject
 * dialog. When the dialog is accepted it refreshes the view. For folders it first resyncs the
 * rulesets pivot table, as AddFolder and Paste do after folder changes.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.Rulesets;
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Rename : BaseFunction
    {
        Menu menu => (Menu)cm;

        public Rename(BaseMenu cm) : base(cm)
        {
            caption = "Rename";
            Icon = Telbevex.Base.Objects.AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Uses vm._selected, like EditRuleset, rather than the menu's stored selection.
            if (menu.vm._selected == null) return false;

            if (menu.vm._selected.A == Telbevex.Base.Objects.ObjTypes.Folder ||
                menu.vm._selected.A == Telbevex.Base.Objects.ObjTypes.ActivityRuleset) return true;
            
            return false;
        }

        public override async Task GoAsync()
        {
            RenameObject diag = new();
            diag.Init(menu.vm._selected);
            var result = ModalDialog.Show(diag);
            if (result == true)
            {
                // Only a folder rename triggers the pivot table resync; an activity type rename
                // goes straight to the refresh.
                if (menu.vm._selected.A == Telbevex.Base.Objects.ObjTypes.Folder)
                {
                    await Tools.AE.ResyncRulesetsPivotTableAsync();
                }
                menu.vm.RefreshClicked();
            }
        }
    }
}
