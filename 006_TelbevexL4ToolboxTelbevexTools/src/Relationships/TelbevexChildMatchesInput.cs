/*
 * Immutable record holding RtA and parent ids for child-matches queries.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;
public sealed record TelbevexChildMatchesInput(
    int RtA,
    IReadOnlyList<int> ParentIds
);
