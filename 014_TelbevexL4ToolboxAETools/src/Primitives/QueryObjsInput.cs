using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Input for <see cref="QueryObjsTool"/>: object type with optional match, order and top.
/// </summary>
public sealed record QueryObjsInput(
    int ObjTypeId,
    IReadOnlyDictionary<string, object?>? Match = null,
    string? OrderBy = null,
    bool Descending = false,
    int? Top = null,
    ToolDbTarget Target = ToolDbTarget.AE);
