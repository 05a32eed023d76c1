using System.Collections.Generic;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>Input dla <see cref="NextSequenceTool"/>.</summary>
public sealed record NextSequenceInput(
    int RelTypeId,
    int ParentId,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>Input dla <see cref="ParentsByChildTool"/>.</summary>
public sealed record ParentsByChildInput(
    IReadOnlyList<int> ChildIds,
    int RelTypeId,
    ToolDbTarget Target = ToolDbTarget.AE,
    IReadOnlyList<int>? RelTypeIds = null);

/// <summary>Input dla <see cref="DecorateRelTool"/>.</summary>
public sealed record DecorateRelInput(
    int RelId,
    int ObjId,
    ToolDbTarget Target = ToolDbTarget.AE);
