namespace Telbevex.Desktop.Dashboard.NetworkMap;

/// <summary>A progress message for the Network map progress dialog: a status line and an optional detail line.</summary>
public sealed record NetworkMapBuildProgress(string Message, string Detail = "");
