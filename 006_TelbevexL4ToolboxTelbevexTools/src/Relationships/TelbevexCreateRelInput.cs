/*
 * Immutable record of parent, child, RtA/RtB/RtC and sequence values for rel creation.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;
public sealed record TelbevexCreateRelInput(
    int IdP,
    int IdC,
    int RtA,
    int RtB,
    int RtC,
    int Seq
);
