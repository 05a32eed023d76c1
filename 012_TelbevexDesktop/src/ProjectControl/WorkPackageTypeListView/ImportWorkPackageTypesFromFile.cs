/*
 * Recreates work package types from a JSON bundle under a chosen node. Go reads and deserialises
 * the file, then handles each item in order. For each item, ResolveFolderPathAsync turns the
 * folder path into a parent id, reusing existing folders by case-insensitive name or creating and
 * linking new ones. The type is then created under that parent. A cache keyed by the relative
 * path, shared across the whole import, keeps folder lookups to one per distinct path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Display = Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView;

public static class ImportWorkPackageTypesFromFile
{
    public static async Task Go(Base_VM parent_vm, int projectId, int rootNodeId)
    {
        try
        {
            var dlg = new OpenFileDialog
            {
                Filter      = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
                Multiselect = false
            };
            if (dlg.ShowDialog() != true) return;

            parent_vm.Update_Busy_Status(true, "Deserialising JSON...");

            WorkPackageTypeBundle? bundle;
            // A parse failure gets its own message. The return still passes through the outer
            // finally, so the busy status is cleared.
            try
            {
                bundle = JsonConvert.DeserializeObject<WorkPackageTypeBundle>(File.ReadAllText(dlg.FileName));
            }
            catch (Exception ex)
            {
                Display.Notify("Invalid file", "Could not read the JSON: " + ex.Message, Display2.Category.Error);
                return;
            }

            if (bundle?.items == null || bundle.items.Count == 0)
            {
                Display2.MessageDialog("Nothing", "No work package types found in the file.");
                return;
            }

            // The cache is case-insensitive, matching FindChildFolderByNameAsync, so "Docs\\A" and
            // "docs\\a" resolve to the same folder.
            var folderCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int created = 0;
            for (int i = 0; i < bundle.items.Count; i++)
            {
                var item = bundle.items[i];
                // Items with blank names are skipped but still advance i, so the progress count
                // includes them, while created does not.
                if (string.IsNullOrWhiteSpace(item.name)) continue;

                parent_vm.Update_Busy_Status(true,
                    $"Importing {i + 1} of {bundle.items.Count}: '{item.name}'...",
                    i, bundle.items.Count);

                var parentId = await ResolveFolderPathAsync(rootNodeId, item.folder, folderCache);

                await Tools.AE.CreateWorkPackageTypeAsync(
                    item.name.Trim(),
                    item.description,
                    projectId,
                    parentId
                );
                // created counts the create calls that returned without throwing. An exception
                // stops the loop, and the catch below reports it.
                created++;
            }

            Display2.MessageDialog("Complete", $"Imported {created} work package type(s).");
        }
        catch (Exception ex)
        {
            Display.Notify("Error", ex.Message, Display2.Category.Error);
        }
        finally
        {
            parent_vm.Update_Busy_Status(false, "");
        }
    }

    // Walks the path segments; for each, if a matching ViewFolder doesn't already
    // exist under the current parent, creates one and links it.
    private static async Task<int> ResolveFolderPathAsync(int rootId, string? path, Dictionary<string, int> cache)
    {
        // A missing or blank folder puts the type directly under rootId.
        if (string.IsNullOrWhiteSpace(path)) return rootId;

        // Empty segments are dropped and the rest trimmed. For example, " A \\\\ B " becomes ["A",
        // "B"], checked first as "A" and then as "A\\B".
        var segments = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        int currentParent = rootId;
        var running = "";
        foreach (var seg in segments)
        {
            // The cache key is the whole path up to this segment, not the segment alone, so two
            // folders with the same name under different parents stay distinct.
            running = running.Length == 0 ? seg : running + "\\" + seg;
            if (cache.TryGetValue(running, out var cachedId))
            {
                currentParent = cachedId;
                continue;
            }

            // A return of 0 means no existing child folder has this name under currentParent.
            int folderId = await FindChildFolderByNameAsync(currentParent, seg);
            if (folderId == 0)
            {
                var f = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                            (int)ObjTypes.Folder, 16, 0, seg, 0);
                folderId = f?.id ?? 0;
                if (folderId > 0)
                {
                    await Tools.AE.CreateRelAsync(new Rel_WorkPackageTypeViewFolders { idP = currentParent, idC = folderId });
                }
            }

            // The resolved id is cached even when it was found rather than created, so later items
            // with the same prefix skip the lookup.
            cache[running] = folderId;
            currentParent = folderId;
        }

        return currentParent;
    }

    private static async Task<int> FindChildFolderByNameAsync(int parentId, string name)
    {
        const RelTypes relType = RelTypes.WorkPackageTypeViewFolders;
        var rows = await Tools.AE.GetTier1ForApiAsync(
            (int)relType, 0,
            parentId, 0,
            new List<int> { (int)ObjTypes.Folder },
            null, null, null, null);
        if (rows == null) return 0;
        // The first case-insensitive name match wins when several sibling folders share a name.
        var match = rows.FirstOrDefault(t => t.o1 != null && t.o1.A == ObjTypes.Folder
                                          && string.Equals(t.o1.D, name, StringComparison.OrdinalIgnoreCase));
        return match?.o1?.id ?? 0;
    }
}
