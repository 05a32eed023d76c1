/*
 * Carries the relation type, both ids and the new sequence number for one relation.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminUpdateSeqInput(int RtA, int IdP, int IdC, int Seq);
