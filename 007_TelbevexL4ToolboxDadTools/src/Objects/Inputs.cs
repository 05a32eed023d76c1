/*
 * Immutable input records carrying the object id or ids for object reads.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed record GetViewIdInput(int XObjId);
public sealed record GetXObjInput(int XObjId);
public sealed record GetXObjsInput(IReadOnlyList<int> XObjIds);
