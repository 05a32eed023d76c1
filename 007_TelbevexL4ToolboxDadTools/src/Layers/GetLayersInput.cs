/*
 * Empty input record: listing layers takes no caller parameters.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Layers;

public sealed record GetLayersInput;
