namespace Telbevex.L4.Toolbox.AE.Tools.Reports;

/// <summary>
/// Input for <see cref="ActivityStateTimelineTool"/> (p-gr23). Caller-Source (&lt;= 50):
/// <see cref="TempTableRef"/> names the mid-tier aeTemps.TAEGraph_StateTimeline connection
/// identifier.
/// </summary>
public sealed record ActivityStateTimelineInput(int ScopeId, string TempTableRef);
