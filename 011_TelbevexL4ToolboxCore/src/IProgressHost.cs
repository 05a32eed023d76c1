namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// Engine-supplied progress/busy surface. Wraps a host plugin's ProgressHost so the
/// toolbox's progress-aware tools can drive determinate / indeterminate progress and header
/// text from inside ExecuteAsync without coupling the toolbox engine back to that
/// plugin's UI types.
/// </summary>
public interface IProgressHost : IBusyHost
{
    /// <summary>
    /// Inherits the busy calls, so it can be passed anywhere an IBusyHost is expected.
    /// </summary>
    string ProgressHeader { get; set; }
    bool ProgressIsIndeterminate { get; set; }
    bool IsEnabled { get; set; }
}
