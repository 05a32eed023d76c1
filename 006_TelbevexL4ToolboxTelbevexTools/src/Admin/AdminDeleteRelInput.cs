/*
 * Carries the id of the relation that the admin delete relation tool removes.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminDeleteRelInput(int RelId);
