using static Telbevex.Base.Objects.DataAtt;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Input for <see cref="SetDataValuesManyTool"/> — N triples saved in ONE round-trip.
/// The L3 endpoint <c>Data_SetValueBatch</c> just iterates the triples server-side, so
/// this primitive exists purely as a latency optimization: caller has all N already.
/// </summary>
public sealed record SetDataValuesManyInput(
    IReadOnlyList<DataValueWrite> Writes,
    ToolDbTarget Target = ToolDbTarget.AE);

/// <summary>One (Obj, Att) write — the value is a typed boxed object paired with its typed enum.</summary>
public sealed record DataValueWrite(
    int ObjId,
    int AttId,
    DataTypes Kind,
    object? Value);
