using static Telbevex.Base.Objects.DataAtt;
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
/// <param name="A">The object type id.</param>
/// <param name="B">The object's B field (category).</param>
/// <param name="C">The object's C field.</param>
/// <param name="D">The object's name (D); null is sent as an empty string.</param>
/// <param name="E">The object's E field.</param>
/// <param name="Atts">The atts to write.</param>
public sealed record CreateManyObjItem(
    int A,
    int B,
    int C,
    string? D,
    int E,
    IReadOnlyList<CreateObjAtt> Atts);

/// <summary>Input for creating/writing many objects with their attributes in one batch.</summary>
/// <param name="Items">The objects + atts to create/write in one batch.</param>
/// <param name="Target">The database target.</param>
public sealed record CreateManyObjsWithAttsInput(
    IReadOnlyList<CreateManyObjItem> Items,
    ToolDbTarget Target = ToolDbTarget.AE);
