namespace Telbevex.Base.ViewModels.Data;

/// <summary>
/// A continuation-grouping label: the group key and the texts shown for the group.
/// </summary>
/// <param name="GroupKey">The lookup key of the group.</param>
/// <param name="Caption">The group's header caption.</param>
/// <param name="Header">Extra label line.</param>
/// <param name="Verbose">Mouse-over detail text.</param>
public sealed record GroupedLabel(string GroupKey, string Caption, string Header, string Verbose);
