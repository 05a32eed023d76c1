namespace Telbevex.L4.Toolbox.Core;

/// <summary>Categorises tool side-effects for confirm/cancel UI and telemetry.</summary>
public enum ToolKind
{
    Read,
    Write,
    /// <summary>
    /// Only this kind triggers the dispatcher's confirm prompt.
    /// </summary>
    Destructive,
}
