/*
 * Exports every work package type under a chosen node to a single JSON file. Go asks for a path,
 * marks the view model busy, and calls WalkAsync. WalkAsync recurses depth-first through the
 * folder relations and adds one item per type, carrying that type's backslash-joined folder path.
 * The bundle is then serialised with indentation. Any exception becomes an error notification, and
 * the busy flag is always cleared in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Display = Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView;

public static class ExportWorkPackageTypesToFile
{
    // Walks the subtree under root (which is a WPT folder or the WPT root) and
    // serialises every WorkPackageType descendant to a single JSON bundle.
    // Folders themselves aren't carried over — we only export type definitions, and
    // can recreate folders on import based on the path.
    public static async Task Go(Base_VM parent_vm, Telbevex.Base.Objects.Obj root, string rootDisplayName)
    {
        if (root == null) return;

        try
        {
            // The suggested file name is passed through GetValidFileName so characters that are
            // invalid in a file name, taken from the display name, do not break the dialog.
            var dlg = new SaveFileDialog
            {
                Filter   = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
                FileName = Telbevex.Base.Helpers.GetValidFileName("WorkPackageTypes_" + rootDisplayName) + ".json"
            };
            if (dlg.ShowDialog() != true) return;

            parent_vm.Update_Busy_Status(true, "Preparing export...");

            var bundle = new WorkPackageTypeBundle
            {
                source = rootDisplayName,
                notes  = $"WorkPackageType export from '{rootDisplayName}' on {DateTime.UtcNow:yyyy-MM-dd}."
            };

            // An empty path marks the root. Types found directly under it get a null folder.
            await WalkAsync(root.id, "", bundle.items, parent_vm);

            var json = JsonConvert.SerializeObject(bundle, Formatting.Indented);
            File.WriteAllText(dlg.FileName, json);

            Display.Notify("Success", $"Exported {bundle.items.Count} work package type(s) to '{dlg.FileName}'.", Display2.Category.Success);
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

    /// <summary>
    /// Items are appended to the shared list in traversal order: a folder's whole subtree is
    /// written before the siblings that come after it.
    /// </summary>
    private static async Task WalkAsync(int parentId, string path, List<WorkPackageTypeJsonItem> items, Base_VM parent_vm)
    {
        var rows = await Tools.AE.GetTier1ForApiAsync(
            (int)RelTypes.WorkPackageTypeViewFolders, 0,
            parentId, 0,
            new List<int> { (int)ObjTypes.Folder, (int)ObjTypes.WorkPackageType },
            null, null, null, null);
        if (rows == null) return;

        // Bulk-hydrate the WorkPackageType objects so their descriptions are in
        // place before we serialise.
        var allTypes = rows.Where(t => t.o1 is WorkPackageType).Select(t => (WorkPackageType)t.o1).ToList();
        if (allTypes.Count > 0)
        {
            parent_vm.Update_Busy_Status(true, $"Exporting {allTypes.Count} work package type{(allTypes.Count == 1 ? "" : "s")}...");
            await Tools.AE.GetSystemDataRecsManyAsync(allTypes);
        }

        foreach (var t1 in rows)
        {
            if (t1.o1 == null) continue;

            if (t1.o1.A == ObjTypes.Folder)
            {
                // Builds the relative path. For example, folder X holding folder Y holding type T
                // gives T the folder "X\\Y". Import splits on the same separator.
                var childPath = string.IsNullOrEmpty(path) ? t1.o1.D : path + "\\" + t1.o1.D;
                await WalkAsync(t1.o1.id, childPath, items, parent_vm);
                continue;
            }

            if (t1.o1.A != ObjTypes.WorkPackageType) continue;

            if (t1.o1 is not WorkPackageType wpt) continue;
            var item = new WorkPackageTypeJsonItem
            {
                name        = wpt.D,
                folder      = string.IsNullOrEmpty(path) ? null : path,
                description = string.IsNullOrEmpty(wpt.Description) ? null : wpt.Description
            };

            items.Add(item);
        }
    }
}
