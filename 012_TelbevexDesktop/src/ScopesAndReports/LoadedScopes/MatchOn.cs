namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    // What a loaded scope matches on.
    public enum MatchOn { AttribValue = 1, E_id = 2 }
}
