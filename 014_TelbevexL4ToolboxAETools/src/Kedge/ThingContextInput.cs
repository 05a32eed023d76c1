/*
 * Carries an object id, an optional schema, a database target and a depth limit that defaults to
 * 12.
 */
using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Kedge;

public sealed record ThingContextInput(
    int ObjId,
    KedgeSchema? Schema = null,
    ToolDbTarget Target = ToolDbTarget.AE,
    int MaxDepth = 12);
