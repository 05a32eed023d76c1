namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Input for creating a WBS folder: its name, its parent id and its level in the hierarchy.
/// </summary>
public sealed record CreateWbsFolderInput(string Name, int ParentId, int Level);
