namespace Telbevex.Desktop.ScopesAndReports;

/// <summary>One dropdown level: the hierarchy depth of that group plus its caption.</summary>
/// <param name="Depth">Hierarchy depth of the group at this level.</param>
/// <param name="Text">Caption shown in the dropdown.</param>
public sealed record GroupCountLevelChoice(int Depth, string Text)
{
    /// <summary>
    /// The dropdown shows ToString when no display member is set, so the caption is what the user
    /// sees.
    /// </summary>
    public override string ToString() => Text;
}
