/*
 * Context-menu command that creates one or more folders under the selected folder, team or
 * project. GoAsync runs Go1, which collects new ids from a CreateNewObj dialog and links each one
 * to the selection through a Rel_RulesetViewFolders relation. Only when Go1 returns true does
 * GoAsync resync the rulesets pivot table and refresh the view.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class AddFolder : BaseFunction
    {
        Menu menu => (Menu)cm;

        public AddFolder(BaseMenu cm) : base(cm)
        {
            caption = "Add New Folder(s)...";
            Icon = AppIcon.Folder;
        }

        /// <summary>
        /// Enabled only when the stored selection's A value is Folder, Team or Project; a null
        /// selection disables it.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            if (menu.selected is null) return false;
            if (menu.selected.A== ObjTypes.Folder || menu.selected.A == ObjTypes.Team) return true;
            if (menu.selected.A == ObjTypes.Project) return true;
            return false;
        }

        public override async Task GoAsync()
        {
            if (await Go1())
            {
                await Tools.AE.ResyncRulesetsPivotTableAsync();
                menu.vm.RefreshClicked();
            }
        }

        /// <summary>
        /// Returns false for a null selection or a dialog that was not accepted, so the caller
        /// skips the resync and refresh. It returns true once every returned id has been linked.
        /// </summary>
        async Task<bool> Go1()
        {
            if (menu.selected is null) return false;
            List<Tuple<ObjTypes, int>> filters = new List<Tuple<ObjTypes, int>>();
            // Only project control admins and project engineers get the folder type filter. Other roles pass an empty filter
            // list.
            if (App.CurrentRole == TelbevexConstants.TelbevexRoles.PCA || App.CurrentRole == TelbevexConstants.TelbevexRoles.PE)
            {
                filters.Add(new Tuple<ObjTypes, int>(ObjTypes.Folder, 9));
            }

            CreateNewObj diag = new();
            diag.Init(filters);
            diag.PlaceName = menu.selected.D;
            bool? result = ModalDialog.Show(diag);
            if (result != true) return false;

            // idP stays the selection's id, and idC is set to each returned id before its awaited
            // CreateRelAsync call, so the links are made one at a time in the dialog's order.
            Rel_RulesetViewFolders rel = new() { idP = menu.selected.id };

            foreach (int idC in diag.result_ids)
            {
                rel.idC = idC;
                await Tools.AE.CreateRelAsync(rel);
            }
            // The count comes from result_ids, so an accepted dialog with no ids reports "0 added
            // successfully" and still returns true.
            Display.Notify("Success", $"{diag.result_ids.Count} added successfully.", Display2.Category.Success);
            return true;
        }
    }
}
