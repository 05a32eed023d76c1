namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Input record for <see cref="LoadCaptuTool"/> — pipeline-state-dependent
/// project-context loader.
/// </summary>
/// <remarks>
/// This tool takes no input args: the active project, team, and user are
/// read from the current activity exchange pipeline.
/// </remarks>
public sealed record CaptuInput;
