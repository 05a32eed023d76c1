/*
 * Immutable record carrying RtA, RtB, IdP and IdC as integers.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Relationships;
public sealed record TelbevexMatchRelInput(
    int RtA,
    int RtB,
    int IdP,
    int IdC
);
