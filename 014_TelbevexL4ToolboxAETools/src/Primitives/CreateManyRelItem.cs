/*
 * Immutable value record grouping six integers, including parent, child and relation type ids.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record CreateManyRelItem(
    int ParentId, int ChildId, int RelTypeId, int RtB, int RtC, int Seq);
