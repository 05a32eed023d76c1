namespace Telbevex.Base.Business;

/// <summary>
/// One row of the list of items with problems: the item, its kind, its name and the
/// reasons, one per line.
/// </summary>
public sealed record ConfigProblemRow(int ObjId, int ObjType, string Kind, string Name, string Problems);

public static class ConfigProblemList
{
    /// <summary>The rows: every item of a checked kind (<see cref="ConfigAlert.IsCheckedKind"/>) with a problem bit (<see cref="ConfigAlert.HasProblem"/>), Activity Types first, then pivot trees, then the rest, each by name, then by id.</summary>
    public static IReadOnlyList<ConfigProblemRow> Build(IEnumerable<(int ObjId, int ObjType, string? ShortDescription, int E)> items,
        IReadOnlyDictionary<int, string?> findingsById) =>
        items.Where(i => ConfigAlert.IsCheckedKind(i.ObjType) && ConfigAlert.HasProblem(i.E))
            .Select(i => new ConfigProblemRow(i.ObjId, i.ObjType, ConfigAlert.KindName(i.ObjType), i.ShortDescription ?? "",
                string.Join("\n", ConfigAlert.ReasonLines(i.E, findingsById.GetValueOrDefault(i.ObjId)))))
            .OrderBy(r => r.ObjType == (int)Objects.ObjTypes.ActivityRuleset ? 0 : r.ObjType == (int)Objects.ObjTypes.PivotTree ? 1 : 2)
            .ThenBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ThenBy(r => r.ObjId).ToList();
}
