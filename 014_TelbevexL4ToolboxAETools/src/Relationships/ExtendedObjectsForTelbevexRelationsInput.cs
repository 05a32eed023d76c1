using HGCT = Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

/// <summary>
/// Input for <see cref="FindExtendedObjectsForTelbevexRelationsTool"/> (p-gr07): the
/// (member, parent, user) id keys to resolve to their extended member/user objects via
/// mid-tier **Rel/FindExtendedForTelbevex**.
/// </summary>
public sealed record ExtendedObjectsForTelbevexRelationsInput(List<HGCT.Tuple3_IntIntInt> Keys);
