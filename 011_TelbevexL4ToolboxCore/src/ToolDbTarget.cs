namespace Telbevex.L4.Toolbox.Core;

/// <summary>Which L4 database a tool targets.</summary>
public enum ToolDbTarget
{
    /// <summary>
    /// Targets the same database whose collation AeText checks.
    /// </summary>
    AE,
    Telbevex,
    Kedge
}
