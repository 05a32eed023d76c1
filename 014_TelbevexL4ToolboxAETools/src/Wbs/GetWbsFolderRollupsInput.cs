namespace Telbevex.L4.Toolbox.AE.Tools.Wbs
{
    /// <summary>Input for loading the WBS work-package rollups below a root folder.</summary>
    public sealed record GetWbsFolderRollupsInput(
        int RootId,
        string ScopeTable = null);
}
