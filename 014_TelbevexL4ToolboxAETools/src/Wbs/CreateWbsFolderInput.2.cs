namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

/// <summary>
/// Carries everything needed to create a new folder under <see cref="ParentId"/> at
/// <see cref="Level"/> depth.
/// </summary>
public sealed record CreateWbsFolderInput(
    string Name,
    int    ParentId,
    int    Level);
