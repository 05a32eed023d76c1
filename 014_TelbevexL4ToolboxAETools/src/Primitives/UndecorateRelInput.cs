/*
 * Input naming the rel to undecorate, with Target defaulting to AE.
 */
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record UndecorateRelInput(
    int RelId,
    ToolDbTarget Target = ToolDbTarget.AE);
