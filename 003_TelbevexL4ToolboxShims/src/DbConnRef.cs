namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Value type for a database connection reference: the
/// ServerName + DatabaseName + CategoryId trio.
/// </summary>
public sealed record DbConnRef(string Server, string Database, int CategoryId);
