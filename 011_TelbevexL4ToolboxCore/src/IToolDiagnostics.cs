namespace Telbevex.L4.Toolbox.Core;

using System;
using Telbevex.Base;

/// <summary>
/// Diagnostics surface the ToolDispatcher logs tool runs through. Implementations are
/// supplied by the host.
/// </summary>
public interface IToolDiagnostics
{
    /// <summary>
    /// The correlation id pairs this entry with its later LogResult or LogException.
    /// </summary>
    void LogStart(string toolId, string correlationId);
    void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo);
    void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex);
}
