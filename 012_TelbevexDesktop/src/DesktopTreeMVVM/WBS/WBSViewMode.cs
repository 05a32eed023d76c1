namespace Telbevex.Desktop.DesktopTreeMVVM.WBS
{
    /// <summary>Which layout the WBS browser shows: the grid alone, or the grid with the gantt panel.</summary>
    public enum WBSViewMode { TreeOnly, Gantt }
}
