namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Input record for the project-selection step. Carries no arguments.
/// </summary>
public sealed record ProjectSelectionInput;
