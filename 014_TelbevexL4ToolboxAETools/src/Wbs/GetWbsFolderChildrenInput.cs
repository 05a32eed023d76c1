/*
 * Input record naming a folder whose children are read, with optional flags.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

public sealed record GetWbsFolderChildrenInput(
    int FolderId,
    bool Recursive = false,
    bool IncludeStateTimes = false,
    string ScopeTable = null);
