/*
 * Input naming the object whose DAD wrapper to build.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed record PopulateDadWrapperInput(int XObjId);
