namespace Telbevex.Base.Exporting;

/// <summary>
/// The decisions the Scopes export's file outputs are built from, carried as data so that they
/// are made once rather than being re-asked per file.
/// </summary>
public sealed record ScopesRunInput(
    ScopesPick Pick, int Scopes, ScopesFormatKind Format, int Formats,
    ScopesMake Make, ScopesFiles Files, string? FormatName = null);

/// <summary>The read-out for a re-read step: whether Go runs, and the words on it and under the steps.</summary>
public sealed record ScopesRunPlan(
    bool CanGo, string GoLine,
    bool ShowMake, bool ShowFiles, bool ShowLevel,
    string? StepThreeNote,
    ScopesPostProcess PostProcess, int Files);
