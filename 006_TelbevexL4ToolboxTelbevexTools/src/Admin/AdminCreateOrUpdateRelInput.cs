/*
 * Bundles the ids, relation type and new values that the create-or-update relation tool sends in
 * one call.
 */
using Telbevex.Base.Rel;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminCreateOrUpdateRelInput(int IdP, int IdC, RelTypes RtA, int NewRtB, int NewRtC, int NewSeq);
