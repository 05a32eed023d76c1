/*
 * Context-menu commands for the work package type list view. Each class sets a caption and icon,
 * gives an IsValidAsync check that decides whether the command applies, and gives a GoAsync
 * action. All of them reach the shared Menu through a cast of cm. Some checks read menu.selected
 * or menu.selecteds, and others read vm._selected, so the popup selection and the view model
 * selection must both be current before the checks run. AddType, AddFolder, EditType and Rename
 * open a modal dialog first. Several commands end by calling vm.RefreshClicked so the list reloads
 * after a change.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.WorkPackageTypeDesign;
using Telbevex.UI.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using Display = Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView.ContextFunctions;

public class AddType : BaseFunction
{
    /// <summary>
    /// Casts cm to this namespace's Menu on every access. A direct cast throws InvalidCastException
    /// if the function was built with any other BaseMenu, so these classes are only meant to be
    /// created by Menu's constructor.
    /// </summary>
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public AddType(BaseMenu cm) : base(cm)
    {
        caption = "Add New Work Package Type...";
        Icon = AppIcon.Upload;
    }
    public override async Task<bool> IsValidAsync()
    {
        if (menu.selected == null) return false;
        var gtype = menu.selected.A;
        // Valid on the library node, which is the project or the team, and on a folder.
        if (gtype==ObjTypes.Project || gtype == ObjTypes.Folder || gtype == ObjTypes.Team) return true;
        return false;
    }
    public override async Task GoAsync()
    {
        var x = new EditWorkPackageType();
        // The new type is placed under vm._selected, which may be a folder or the library node
        // itself. The check above passes on menu.selected instead.
        x.InitAdd(menu.vm.proj_or_team, menu.vm._selected);
        // Comparing with true means a false or null dialog result both count as cancel. Only true
        // triggers a refresh.
        if (true==CustomChromeLibrary.ModalDialog.Show(x))
        {
            menu.vm.RefreshClicked();
        }
    }
}

public class AddFolder : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public AddFolder(BaseMenu cm) : base(cm)
    {
        caption = "Add New Folder(s)...";
        Icon = AppIcon.NewFolder;
    }
    public override async Task<bool> IsValidAsync()
    {
        if (menu.selected == null) return false;
        var gtype = menu.selected.A;
        if (gtype==ObjTypes.Project || gtype == ObjTypes.Folder || gtype == ObjTypes.Team) return true;
        return false;
    }
    public override async Task GoAsync()
    {
        // This repeats the IsValidAsync guard because GoAsync reads menu.selected directly.
        if (menu.selected == null) return;

        var x = new List<System.Tuple<ObjTypes, int>>
        {
            new System.Tuple<ObjTypes, int>(ObjTypes.Folder, 16)
        };
        var y = new CreateNewObj();
        y.Init(x);
        y.PlaceName = menu.selected.D;
        // Nothing is written unless the dialog returns true. After that, result_ids holds the ids
        // of the folders the dialog created.
        if (true != CustomChromeLibrary.ModalDialog.Show(y)) return;

        // A single relation object is reused: idP stays fixed on the selected node and idC changes
        // for each new folder. Each CreateRelAsync call links one of them. For example, three ids
        // make three calls with the same idP.
        var rel = new Telbevex.Base.Rel.Rel_WorkPackageTypeViewFolders { idP = menu.selected.id };
        foreach (var id in y.result_ids)
        {
            rel.idC = id;
            await Tools.AE.CreateRelAsync(rel);
        }
        // The count shown comes from result_ids, so it equals the number of relation calls made
        // above.
        Display.Notify("Success", y.result_ids.Count.ToString() + " added successfully.", Display2.Category.Success);
        menu.vm.RefreshClicked();
    }
}

public class EditType : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public EditType(BaseMenu cm) : base(cm)
    {
        caption = "Edit";
        Icon = AppIcon.Edit;
    }
    public override async Task<bool> IsValidAsync()
    {
        return (menu.vm._selected != null && menu.vm._selected.A == ObjTypes.WorkPackageType);
    }
    public override async Task GoAsync()
    {
        // The pattern match also rejects an Obj whose A is WorkPackageType but which is not a
        // WorkPackageType instance, so the edit dialog always gets a typed object.
        if (menu.vm._selected is not WorkPackageType wpt) return;
        var x = new EditWorkPackageType();
        await x.InitEditAsync(wpt);
        if (true == CustomChromeLibrary.ModalDialog.Show(x))
        {
            menu.vm.RefreshClicked();
        }
    }
}

public class Rename : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public Rename(BaseMenu cm) : base(cm)
    {
        caption = "Rename";
        Icon = AppIcon.Edit;
    }
    public override async Task<bool> IsValidAsync()
    {
        if (menu.vm._selected == null) return false;
        var gtype = menu.vm._selected.A;
        if (gtype == ObjTypes.Folder || gtype == ObjTypes.WorkPackageType) return true;
        return false;
    }
    public override async Task GoAsync()
    {
        var x = new RenameObject();
        x.Init(menu.vm._selected);
        if (true == CustomChromeLibrary.ModalDialog.Show(x))
        {
            menu.vm.RefreshClicked();
        }
    }
}

public class Resequence : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public Resequence(BaseMenu cm) : base(cm)
    {
        caption = "Resequence";
        Icon = AppIcon.Resequence;
    }
    public override async Task<bool> IsValidAsync()
    {
        if (menu.selected == null) return false;
        var gtype = menu.selected.A;
        if (gtype==ObjTypes.Project || gtype == ObjTypes.Folder || gtype == ObjTypes.Team) return true;
        return false;
    }
    public override async Task GoAsync()
    {
        // The relation type passed here decides which child ordering Resequence works on. The list
        // refreshes only when Go reports true.
        if (await AppWorkflows.Resequence.Go(menu.vm, cm.Dispatcher, Telbevex.Base.Rel.RelTypes.WorkPackageTypeViewFolders))
        {
            menu.vm.RefreshClicked();
        }
    }
}

public class Refresh : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public Refresh(BaseMenu cm) : base(cm)
    {
        caption = "Refresh";
        Icon = AppIcon.Refresh;
    }
    public override async Task<bool> IsValidAsync()
    {
        return true;
    }
    public override async Task GoAsync()
    {
        menu.vm.RefreshClicked();
    }
}

public class ExportToJson : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public ExportToJson(BaseMenu cm) : base(cm)
    {
        caption = "Export To Json";
        Icon = AppIcon.Download;
    }
    public override async Task<bool> IsValidAsync()
    {
        var sel = menu.vm._selected;
        return sel != null
            && (sel.A == ObjTypes.Project || sel.A == ObjTypes.Folder);
    }
    public override async Task GoAsync()
    {
        // IsValidAsync already requires vm._selected to be non-null, so this fallback and the null
        // check matter only if GoAsync is called without that check.
        var sel = menu.vm._selected ?? menu.vm.proj_or_team;
        if (sel == null) return;
        await ExportWorkPackageTypesToFile.Go(menu.vm, sel, sel.D);
    }
}

public class ImportFromJson : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public ImportFromJson(BaseMenu cm) : base(cm)
    {
        caption = "Import From Json";
        Icon = AppIcon.Upload;
    }
    public override async Task<bool> IsValidAsync()
    {
        var sel = menu.vm._selected;
        return sel != null
            && (sel.A == ObjTypes.Project || sel.A == ObjTypes.Folder);
    }
    public override async Task GoAsync()
    {
        var parent = menu.vm._selected ?? menu.vm.proj_or_team;
        // The project or team id and the parent node id are passed separately. Types are created
        // against the first, and folder paths are resolved under the second.
        if (parent == null || menu.vm.proj_or_team == null) return;
        await ImportWorkPackageTypesFromFile.Go(menu.vm, menu.vm.proj_or_team.id, parent.id);
        // Refreshes even when the import was cancelled or failed, because Go reports no result.
        menu.vm.RefreshClicked();
    }
}

public class Delete : BaseFunction
{
    private Menu menu
    {
        get { return (Menu)cm; }
    }
    public Delete(BaseMenu cm) : base(cm)
    {
        caption = "Delete";
        Icon = AppIcon.Delete;
    }
    public override async Task<bool> IsValidAsync()
    {
        // The whole multi-selection must qualify: one item with a non-positive id or another type
        // disables Delete for all of them.
        if (menu.selecteds == null || menu.selecteds.Count == 0) return false;
        foreach (var o in menu.selecteds)
        {
            if (o.id <= 0) return false;
            if (o.A != ObjTypes.Folder && o.A != ObjTypes.WorkPackageType) return false;
        }
        return true;
    }
    public override async Task GoAsync()
    {
        // One confirmation covers every selected item. Each item is then deleted one at a time, in
        // selection order.
        var r = Display2.QuestionDialog("Delete?", "Are you sure you wish to delete?");
        if (r != System.Windows.MessageBoxResult.Yes) return;
        foreach (var o in menu.selecteds)
        {
            await DeleteNodeAsync(o);
        }
        menu.vm.RefreshClicked();
    }

    /// <summary>
    /// Deletion is depth-first and post-order: a folder's children are removed before the folder's
    /// own relations and object.
    /// </summary>
    private async Task DeleteNodeAsync(Obj? o)
    {
        if (o == null || o.id <= 0) return;

        // Folders: recurse into their children first so Obj rows don't dangle.
        if (o.A == ObjTypes.Folder)
        {
            // Only Folder and WorkPackageType children under this node are fetched. Each child
            // folder recurses through this same method, so nested folders of any depth are emptied
            // first.
            var children = await Tools.AE.GetTier1ForApiAsync(
                (int)Telbevex.Base.Rel.RelTypes.WorkPackageTypeViewFolders, 0, o.id, 0,
                new List<int> { (int)ObjTypes.Folder, (int)ObjTypes.WorkPackageType },
                null, null, null, null);
            if (children != null)
            {
                foreach (var c in children)
                {
                    if (c.o1 != null) await DeleteNodeAsync(c.o1);
                }
            }
        }

        // Strip every rel that references this id.
        await Tools.AE.DeleteRelMatchesAsync(
            (int)Telbevex.Base.Rel.RelTypes.WorkPackageTypeViewFolders,
            0, 0, 0, o.id);
        await Tools.AE.DeleteRelMatchesAsync(
            (int)Telbevex.Base.Rel.RelTypes.Project_WorkPackageType,
            0, 0, 0, o.id);

        // The object row is deleted last, after both relation kinds that mention o.id have been
        // stripped.
        await Tools.AE.DeleteObjAsync(o.id);
    }
}
