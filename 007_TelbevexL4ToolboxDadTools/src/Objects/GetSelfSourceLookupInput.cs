namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

/// <summary>Input for the self-source lookup.</summary>
/// <param name="XObjId">Database id of the X_Obj the engine manages.</param>
public sealed record GetSelfSourceLookupInput(int XObjId);
