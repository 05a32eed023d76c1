/*
 * Imports resource roles from a JSON bundle into a project. After an open-file dialog, it reads
 * and deserialises the bundle. For each named item, it then resolves or creates the item's folder
 * path under rootNodeId and creates the role there. Folders are matched by case-insensitive name
 * and remembered by full path, so a shared path is looked up only once. Progress, completion and
 * errors are reported through the view model's busy status and through dialogs.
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
   public static class ImportResourceRolesFromFile
   {
      public static async Task Go(Base_VM parent_vm, int projectId, int rootNodeId)
      {
         try
         {
            var dlg = new OpenFileDialog
            {
               Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
               Multiselect = false,
            };
            if (dlg.ShowDialog() != true)
               return;

            parent_vm.Update_Busy_Status(true, "Deserialising JSON...");

            ResourceRoleBundle? bundle;
            // A read or parse failure is reported on its own and ends the import before anything
            // is created. The outer finally block still clears the busy status.
            try
            {
               var fileContent = File.ReadAllText(dlg.FileName);
               bundle = JsonConvert.DeserializeObject<ResourceRoleBundle>(fileContent);
            }
            catch (Exception ex)
            {
               Display.Notify("Invalid file", $"Could not read the JSON: {ex.Message}", Telbevex.WpfInterop.Display2.Category.Error);
               return;
            }

            // A null bundle, a missing items list and an empty list all lead to the same message.
            if (bundle?.items == null || bundle.items.Count == 0)
            {
               Display2.MessageDialog("Nothing", "No resource roles found in the file.");
               return;
            }

            // Cache: full-path string -> resolved/created folder id. Avoids repeated server round-trips.
            var folderCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            int created = 0;

            // Items with blank names are skipped and not counted, but the progress text still
            // shows each item's position out of the full total. An exception on any item stops the
            // loop, and the roles and folders created so far stay in place.
            for (int i = 0; i < bundle.items.Count; i++)
            {
               var item = bundle.items[i];
               if (string.IsNullOrWhiteSpace(item.name))
                  continue;

               parent_vm.Update_Busy_Status(true, $"Importing {i + 1} of {bundle.items.Count}: '{item.name}'...", i, bundle.items.Count);

               var folderId = await ResolveFolderPathAsync(rootNodeId, item.folder, folderCache);

               await Tools.AE.CreateResourceRoleAsync(
                  item.name.Trim(),
                  item.rate,
                  item.unitOfMeasure,
                  projectId,
                  folderId);

               created++;
            }

            Display2.MessageDialog("Complete", $"Imported {created} resource role(s).");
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

      // Walks the '\\'-separated path, reusing existing folders by case-insensitive name match and only
      // creating missing ones. Empty path resolves to the root itself.
      private static async Task<int> ResolveFolderPathAsync(int rootId, string? path, Dictionary<string, int> cache)
      {
         if (string.IsNullOrWhiteSpace(path))
            return rootId;

         // Segments are trimmed and blank ones dropped, so a path like "A\ \B" gives the segments
         // A and B.
         var segments = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

         int parent = rootId;
         string running = "";

         foreach (var seg in segments)
         {
            // The running path is the cache key, so "A\B" and "a\b" share one entry, while a B
            // under a different parent gets its own.
            running = running.Length == 0 ? seg : $"{running}\\{seg}";

            if (cache.TryGetValue(running, out int cachedId))
            {
               parent = cachedId;
               continue;
            }

            // Try to find an existing child folder with this name.
            int folderId = await FindChildFolderByNameAsync(parent, seg);

            // When no folder exists, one is created in the resource role folder category and
            // linked under the current parent. If creation returns no id, 0 is cached and becomes
            // the parent for the remaining segments.
            if (folderId == 0)
            {
               var createdFolder = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                  (int)ObjTypes.Folder,
                  (int)Folder.Category.ProjectControl_ResourceRole,
                  0,
                  seg,
                  0);

               folderId = createdFolder?.id ?? 0;
               if (folderId > 0)
                  await Tools.AE.CreateRelAsync(new Rel_ResourceRoleViewFolders { idP = parent, idC = folderId });
            }

            cache[running] = folderId;
            parent = folderId;
         }

         return parent;
      }

      private static async Task<int> FindChildFolderByNameAsync(int parentId, string name)
      {
         var childTiers = await Tools.AE.GetTier1ForApiAsync(
            (int)RelTypes.ResourceRoleViewFolders,
            0, parentId, 0,
            new List<int> { (int)ObjTypes.Folder },
            null, null, null, null);

         // Only the first case-insensitive name match is used; no match gives 0.
         var match = childTiers?.FirstOrDefault(t => t.o1 != null
            && t.o1.A == ObjTypes.Folder
            && string.Equals(t.o1.D, name, StringComparison.OrdinalIgnoreCase));

         return match?.o1?.id ?? 0;
      }
   }
}
