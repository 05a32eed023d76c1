using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// A null AttIds is a separate case from an empty list.
/// </summary>
public sealed record GetObjRawValuesManyInput(
    IReadOnlyList<int>   ObjIds,
    IReadOnlyList<int>? AttIds  = null,
    ToolDbTarget        Target  = ToolDbTarget.AE);

/// <summary>
/// One entry per object, with its values matched to it by ObjId.
/// </summary>
public sealed record ObjRawValuesResult(int ObjId, IReadOnlyList<RawAttValue> Values);
