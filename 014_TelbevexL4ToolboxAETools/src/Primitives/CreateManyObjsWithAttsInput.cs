using Telbevex.Base.Objects.DataAtt;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// One attribute to attach to a created/written object.
/// </summary>
/// <param name="AttId">The attribute id.</param>
/// <param name="Kind">The value's data type.</param>
/// <param name="Value">The value.</param>
public sealed record CreateObjAtt(
    int AttId,
    DataTypes Kind,
    object? Value);

/// <summary>One object to create/write, with its attributes.</summary>
/// <param name="ObjTelbevexId">The id of the object's type.</param>
/// <param name="ObjAttTelbevexId">The id of the object's standard att.</param>
/// <param name="ObjId">The object's id.</param>
/// <param name="ObjGUID">Optional object GUID.</param>
/// <param name="ObjTypeId">The object type id.</param>
/// <param name="Atts">The atts to write.</param>
public sealed record CreateManyObjItem(
    int ObjTelbevexId,
    int ObjAttTelbevexId,
    int ObjId,
    string? ObjGUID,
    int ObjTypeId,
    IReadOnlyList<CreateObjAtt> Atts);

/// <summary>Input for creating/writing many objects with their attributes in one batch.</summary>
/// <param name="Items">The objects + atts to create/write in one batch.</param>
/// <param name="Target">The database target.</param>
public sealed record CreateManyObjsWithAttsInput(
    IReadOnlyList<CreateManyObjItem> Items,
    ToolDbTarget Target = ToolDbTarget.Persistent);
