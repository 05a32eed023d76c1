/*
 * Input for one object's file; binary content stays off unless requested.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Objects;

public sealed record LoadXObjFileInput(int XObjId, bool IncludeBinaryData = false);
