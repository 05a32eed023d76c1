/*
 * Holds IdP, RtA and a Query text as one immutable input record.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminUserSearchInput(int IdP, int RtA, string Query);
