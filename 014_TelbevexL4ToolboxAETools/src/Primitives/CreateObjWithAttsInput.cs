using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>
/// Input for <see cref="CreateObjWithAttsTool"/>.
/// A is the object type id.
/// </summary>
public sealed record CreateObjWithAttsInput(
    int A,
    int B,
    int C,
    string D,
    int E,
    ToolDbTarget Target = ToolDbTarget.AE);
