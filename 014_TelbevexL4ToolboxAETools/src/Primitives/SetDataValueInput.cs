using static Telbevex.Base.Objects.DataAtt;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Input for <see cref="SetDataValueTool"/>. The typed value lands server-side as a
/// <c>Telbevex_L1_Objects_DataKindValue</c> discriminated union; the server's IValue impl
/// validates the payload against the Att's DataKind and writes the canonical
/// representation.
/// </summary>
public sealed record SetDataValueInput(
    int ObjId,
    int AttId,
    DataTypes Kind,
    object? Value,
    ToolDbTarget Target = ToolDbTarget.AE);
