using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

/// <summary>Input for <see cref="GetObjTool"/> (port of legacy <c>dpwSnippet_sql_GetObj.cs</c>).</summary>
public sealed record GetObjInput(int Id, ToolDbTarget Target = ToolDbTarget.AE);
