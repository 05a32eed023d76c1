/*
 * Exports the resource roles under a chosen node to a JSON file. After a save dialog, it walks the
 * folder relation tree depth first and turns each role into a flat item with its name, rate, unit
 * and backslash-joined folder path. The bundle is then serialised with indentation. Busy status is
 * shown during the walk, and errors appear as a notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView
{
   public static class ExportResourceRolesToFile
   {
      public static async Task Go(Base_VM parent_vm, Obj? root, string? rootDisplayName)
      {
         if (root == null)
            return;

         // The finally block clears the busy status on every exit, including when the save dialog
         // is cancelled before any busy status was set.
         try
         {
            var dlg = new SaveFileDialog
            {
               Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
               FileName = Telbevex.Base.Helpers.GetValidFileName($"ResourceRoles_{rootDisplayName}") + ".json",
            };
            if (dlg.ShowDialog() != true)
               return;

            parent_vm.Update_Busy_Status(true, "Preparing export...");

            var bundle = new ResourceRoleBundle
            {
               source = rootDisplayName,
               notes = $"ResourceRole export from '{rootDisplayName}' on {DateTime.UtcNow:yyyy-MM-dd}.",
            };

            // The walk starts with an empty path, so roles directly under the root get a null
            // folder.
            await WalkAsync(root.id, "", bundle.items, parent_vm);

            var json = JsonConvert.SerializeObject(bundle, Formatting.Indented);
            File.WriteAllText(dlg.FileName, json);

            Display.Notify("Success", $"Exported {bundle.items.Count} resource role(s) to '{dlg.FileName}'.", Telbevex.WpfInterop.Display2.Category.Success);
         }
         catch (Exception ex)
         {
            Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
         }
         finally
         {
            parent_vm.Update_Busy_Status(false, "");
         }
      }

      // ---------- Internals ----------

      // Walks the resource role tree from parentId, building up folder paths as it goes.
      // Resource roles are collected into items; folders (type 606) are recursed into.
      private static async Task WalkAsync(int parentId, string path, List<ResourceRoleJsonItem> items, Base_VM parent_vm)
      {
         // Fetches the direct children of parentId through the view-folder relation, limited to
         // folder and resource role objects. A null result ends this branch.
         var childTiers = await Tools.AE.GetTier1ForApiAsync(
               (int)RelTypes.ResourceRoleViewFolders,
               0, parentId, 0,
               new List<int> { (int)ObjTypes.Folder, (int)ObjTypes.ResourceRole },
               null, null, null, null);

         if (childTiers == null)
            return;

         var roleObjs = childTiers
            .Where(t1 => t1.o1 is ResourceRole)
            .Select(t1 => (ResourceRole)t1.o1!)
            .ToList();

         // The roles on this level are fetched in one batch before the loop reads their fields.
         // The status text uses the singular for one role, for example "Exporting 1 resource
         // role...".
         if (roleObjs.Count > 0)
         {
            parent_vm.Update_Busy_Status(true, $"Exporting {roleObjs.Count} resource role{(roleObjs.Count == 1 ? "" : "s")}...");
            await Tools.AE.GetSystemDataRecsManyAsync(roleObjs);
         }

         foreach (var tier1 in childTiers)
         {
            if (tier1.o1 == null)
               continue;

            if (tier1.o1.A == ObjTypes.Folder)
            {
               // Paths nest by folder name, so folder B inside folder A gives "A\B". The recursion
               // finishes each subfolder before it moves on to the next sibling.
               var newPath = string.IsNullOrEmpty(path) ? tier1.o1.D : $"{path}\\{tier1.o1.D}";
               await WalkAsync(tier1.o1.id, newPath, items, parent_vm);
            }
            else if (tier1.o1.A == ObjTypes.ResourceRole && tier1.o1 is ResourceRole rr)
            {
               items.Add(new ResourceRoleJsonItem
               {
                  name = rr.D,
                  folder = string.IsNullOrEmpty(path) ? null : path,
                  rate = rr.Rate,
                  unitOfMeasure = string.IsNullOrEmpty(rr.UnitOfMeasure) ? null : rr.UnitOfMeasure,
               });
            }
         }
      }
   }
}
