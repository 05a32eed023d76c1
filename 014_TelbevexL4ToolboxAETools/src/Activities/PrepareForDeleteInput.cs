namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Role is a plain int here, not the TelbevexRoles enum.
/// </summary>
public sealed record PrepareForDeleteInput(int ObjId, int Role);
