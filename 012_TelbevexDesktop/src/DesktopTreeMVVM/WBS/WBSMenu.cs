namespace Telbevex.Desktop.DesktopTreeMVVM.WBS;

using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using System.Collections.Generic;
using System.Threading.Tasks;

public class WBSMenu : ContextFunctions.BaseMenu
{
    public WBS_VM vm { get; private set; }

    public Obj selected { get; private set; }

    public List<Obj> selecteds { get; private set; }

    public int levelCount { get; set; }

    public WBSMenu(WBS_VM vm)
    {
        this.vm = vm;

        // Default levelCount to 3 — but if the project has persisted its own
        // level settings, use the active level count from them instead.
        this.levelCount = 3;
        if (vm.wbsSettings != null)
            this.levelCount = vm.wbsSettings.GetActiveLevelCount();

        this.Items.Add(new ContextFunctions.BaseMenuItem(new AddFolder(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new AddWorkPackage(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new AssignActivities(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new ViewDependencies(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new Rename(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new Delete(this), this.ci));
        this.Items.Add(new ContextFunctions.BaseMenuItem(new Refresh(this), this.ci));
    }

    public async Task<bool> PrepForPopupAsync(Obj selected, List<Obj> selecteds)
    {
        this.selected = selected;
        this.selecteds = selecteds;
        // Selection is stored before the base preparation runs so the menu items can read it.
        return await base.PrepForPopupAsync(selecteds);
    }

    /// <summary>
    /// Returns the level number when the selected object is a folder;
    /// returns 0 otherwise.
    /// </summary>
    public int GetSelectedFolderLevel()
    {
        if (this.selected is Folder folder)
            return folder.C;
        // 0 also covers a null selection, so callers cannot tell no selection from a non-folder.
        return 0;
    }
}
