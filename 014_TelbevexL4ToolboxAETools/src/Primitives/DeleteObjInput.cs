using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>Input for <see cref="DeleteObjTool"/>.</summary>
public sealed record DeleteObjInput(int Id, ToolDbTarget Target = ToolDbTarget.AE);
