using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Inputs for the Rel Tier1 primitive. <see cref="SourceRtA"/> is the rel type used
/// when <see cref="RelTypeIds"/> is empty; non-positive source ids are not sent.
/// <see cref="ResultObjTypeIds"/>, <see cref="ResultObjBValues"/>,
/// <see cref="ResultObjCValues"/> and <see cref="ExcludeObjIds"/> are passed to the
/// server as given and may be null.
/// </summary>
public sealed record Tier1Input(
    int SourceRtA,
    int SourceRtB,
    int SourceParentId,
    int SourceChildId,
    IReadOnlyList<int> ResultObjTypeIds,
    IReadOnlyList<int> ResultObjBValues,
    IReadOnlyList<int> ResultObjCValues,
    IReadOnlyList<int>? RelTypeIds = null,
    IReadOnlyList<int>? ExcludeObjIds = null,
    ToolDbTarget Target = ToolDbTarget.AE);
