using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Input for <see cref="BatchObjTool"/>. Order-of-result == order-of-input;
/// missing Ids are skipped (no nulls in the result list).
/// </summary>
public sealed record BatchObjInput(
    IReadOnlyList<int> Ids,
    ToolDbTarget Target = ToolDbTarget.AE);
