namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Parameters for an administrative user search. <c>Query</c>
/// is the free-text search string.
/// </summary>
public record AdminUserSearchInput(int IdP, int RtA, string Query);
