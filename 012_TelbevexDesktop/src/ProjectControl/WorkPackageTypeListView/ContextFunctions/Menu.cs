/*
 * Context menu for the work package type list. It builds the nine commands in display order, each
 * bound back to this instance. PrepForPopupAsync must run before a popup opens, because it stores
 * the clicked item and the multi-selection that several commands' checks and actions read.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.WorkPackageTypes;
using System.Collections.Generic;
using System.Threading.Tasks;
using Display = Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView.ContextFunctions;

public class Menu : BaseMenu
{
    public ListViewControl control { get; set; }

    public WorkPackageTypes_VM vm { get; private set; }

    /// <summary>
    /// Set only through PrepForPopupAsync. It can be null when nothing was under the click.
    /// </summary>
    public Obj? selected {get; private set;}

    public List<Obj>? selecteds {get; private set;}

    public Menu(WorkPackageTypes_VM vm)
    {
        this.vm = vm;

        Items.Add(new BaseMenuItem(new AddType(this), ci));
        Items.Add(new BaseMenuItem(new AddFolder(this), ci));
        Items.Add(new BaseMenuItem(new EditType(this), ci));
        Items.Add(new BaseMenuItem(new Rename(this), ci));
        Items.Add(new BaseMenuItem(new Resequence(this), ci));
        Items.Add(new BaseMenuItem(new ExportToJson(this), ci));
        Items.Add(new BaseMenuItem(new ImportFromJson(this), ci));
        Items.Add(new BaseMenuItem(new Refresh(this), ci));
        Items.Add(new BaseMenuItem(new Delete(this), ci));
    }

    /// <summary>
    /// Both fields are stored before the base call runs, so anything done during the base
    /// preparation already sees this popup's selection.
    /// </summary>
    public async Task<bool> PrepForPopupAsync(Obj ?selected, List<Obj> ?selecteds)
    {
        this.selected  = selected;
        this.selecteds = selecteds;
        return await base.PrepForPopupAsync(selecteds);
    }
}
