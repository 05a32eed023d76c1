namespace Telbevex.Base.Business.Xer;

/// <summary>The ERMHDR line of an XER file: version, export date and the raw header fields.</summary>
public sealed record XerHeader(
    string? Version,
    DateTime? ExportDate,
    IReadOnlyList<string> RawFields);
