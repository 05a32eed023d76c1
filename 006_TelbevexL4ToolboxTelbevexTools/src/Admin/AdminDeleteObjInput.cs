/*
 * Carries the id of the object that the admin delete tool removes.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminDeleteObjInput(int Id);
