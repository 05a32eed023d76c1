using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.External;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
  /// <summary>A level's display names: short name, full name and an optional example.</summary>
  public sealed record PivotLevelName(string ShortName, string Name, string Example);

  public static class PivotLevelNames
  {
    /// <summary>Resolves the name triple of every level of a tree.</summary>
    public static async Task<IReadOnlyList<PivotLevelName>> GetAsync(PivotTree? pt, bool withExamples = false)
    {
      List<PivotLevelName> result = new List<PivotLevelName>();
      // A null tree or a tree without levels gives an empty list, never null.
      if (pt?.Levels == null) return result;
      foreach (PivotTreeLevel lvl in pt.Levels)
        result.Add(await GetLevelAsync(lvl, withExamples));
      return result;
    }

    /// <summary>Resolves the scope names (and, when asked, the example) of one level, then
    /// delegates to <see cref="Of"/>.</summary>
    public static async Task<PivotLevelName> GetLevelAsync(PivotTreeLevel level, bool withExamples = false)
    {
      // A null level gets empty names and no example, and no lookup is made.
      if (level == null) return new PivotLevelName("", "", null);

      IReadOnlyList<string?>? names = null;
      string? example = null;
      // Any exception from either lookup is swallowed, so the level still gets a name from its
      // caption, with null scope names and no example.
      try
      {
        names = await ScopeNamesAsync(level);
        if (withExamples) example = await ExampleAsync(level);
      }
      catch
      {
        // A failed lookup leaves names and example null.
      }
      return Of(level, names, example);
    }

    /// <summary>Builds the triple from the level's caption and the given scope names.</summary>
    public static PivotLevelName Of(PivotTreeLevel level, IReadOnlyList<string?>? scopeNames, string? example = null)
    {
      // Kedge mode changes the caption key, and the last argument passed to Name is its inverse.
      bool v14 = GeneralContext.SupportsKedgeOperations;
      string dad = level.LevelCaption(v14 ? "Kedge" : "dad");
      string shortName = PivotLevelNameRules.ShortName(level.B, dad, scopeNames);
      string formal = PivotLevelNameRules.Name(level.B, level.HierarchyDepths, dad, scopeNames, !v14);
      return new PivotLevelName(shortName, formal, example);
    }

    /// <summary>The distinct params of all the level's scopes; empty when there are none.</summary>
    public static List<int> ScopeParams(PivotTreeLevel level)
      => level.Scopes?.Where(s => s?.Params != null).SelectMany(s => s.Params!).Distinct().ToList() ?? new List<int>();

    /// <summary>One name per bound parameter, or null when the level has no names to show.</summary>
    private static async Task<IReadOnlyList<string?>?> ScopeNamesAsync(PivotTreeLevel level)
    {
      List<int> ids = ScopeParams(level);
      // A level with no bound params gets null scope names, not an empty list.
      if (ids.Count == 0) return null;

      switch (level.B)
      {
        // The guarded Kedge cases must stay above the plain Folder and Color cases, because the
        // first matching case wins.
        case PivotTreeLevel.Category.World_ViewHierarchy
          when GeneralContext.SupportsKedgeOperations:
          {
            var folders = await FolderNamesAsync();
            // Keeps one entry per id, in id order; an unknown folder yields null at its position.
            return ids.Select(id => folders.TryGetValue(id, out var f) ? f : null).ToList();
          }

        case PivotTreeLevel.Category.World_AttributeValue
          when GeneralContext.SupportsKedgeOperations:
          return null;

        case PivotTreeLevel.Category.World_ViewHierarchy:
        case PivotTreeLevel.Category.World_AttributeValue:
          {
            var qr = await GeneralContext.Tools.Execute(new GetXObjsTool(), new GetXObjsInput(ids));
            // A failed query gives null names rather than an empty list.
            return qr.Success ? qr.Value?.Select(x => x.D).ToList() : null;
          }

        case PivotTreeLevel.Category.AE_AttributeValue:
        {
          var objs = await Tools.AE.GetObjsIncludingSystemDataSlowAsync(ids);
          return objs?.Select(o => o.D).ToList();
        }

        default:
          return null;
      }

    }

    /// <summary>Folder levels on Kedge: follows the first bound folder down through its first
    /// child until a childless or unnamed folder, then picks the example at the level's depth.</summary>
    private static async Task<string?> ExampleAsync(PivotTreeLevel level)
    {
      if (level.B != PivotTreeLevel.Category.World_ViewHierarchy || !GeneralContext.SupportsKedgeOperations)
        return null;
      List<int> ids = ScopeParams(level);
      if (ids.Count == 0) return null;

      var names = await FolderNamesAsync();
      var children = await FolderChildrenAsync();
      var path = new List<string>();
      var visited = new HashSet<int>();
      // Only the first bound folder is followed; later ids never shape the example.
      int cur = ids[0];
      // A repeated id ends the walk, so a cycle 5 -> 7 -> 5 gives the path [5, 7].
      while (names.TryGetValue(cur, out var name) && visited.Add(cur))   // first visit wins (cycle guard)
      {
        path.Add(name);
        if (!children.TryGetValue(cur, out var kids) || kids.Count == 0) break;
        cur = kids[0].idC;   // children are kept in sibling order
      }
      return PivotLevelNameRules.ExampleAtDepth(path, level.HierarchyDepths);
    }

    // Kedge folder names and children, loaded once per open scope container; a faulted load
    // is retried on the next request.
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, KedgeFolders> _perProject =
      new System.Runtime.CompilerServices.ConditionalWeakTable<object, KedgeFolders>();

    /// <summary>
    /// Holds the tasks rather than their results, so concurrent callers await the same load.
    /// </summary>
    private sealed class KedgeFolders
    {
      public Task<Dictionary<int, string>>? Names;
      public Task<Dictionary<int, List<Telbevex.Base.Rel.Rel>>>? Children;
    }

    /// <summary>
    /// Keyed weakly on the current scope container, so a closed project's cache goes when its
    /// container is collected.
    /// </summary>
    private static KedgeFolders ForThisProject()
      => _perProject.GetOrCreateValue(App.CurrentScopeContainer);

    private static Task<Dictionary<int, string>> FolderNamesAsync()
    {
      var d = ForThisProject();
      lock (d)
      {
        // The lock makes the check and the start atomic. A load that ran but whose query failed is
        // not faulted, so its empty result stays cached.
        if (d.Names == null || d.Names.IsFaulted) d.Names = LoadFolderNamesAsync();
        return d.Names;
      }
    }

    private static Task<Dictionary<int, List<Telbevex.Base.Rel.Rel>>> FolderChildrenAsync()
    {
      var d = ForThisProject();
      lock (d)
      {
        if (d.Children == null || d.Children.IsFaulted) d.Children = LoadFolderChildrenAsync();
        return d.Children;
      }
    }

    private static async Task<System.Collections.Generic.Dictionary<int, string>> LoadFolderNamesAsync()
    {
      var names = new System.Collections.Generic.Dictionary<int, string>();
      var rg = new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsInput(
        1,
        OrderBy: "d", Target: Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge);
      var qr = await GeneralContext.Tools.Execute(new Telbevex.L4.Toolbox.AE.Tools.Primitives.QueryObjsTool(), rg);
      // On failure the empty dictionary is returned and kept in the cache.
      if (qr.Success)
        foreach (var o in qr.Value!)
          names[o.id] = o.D ?? "";
      return names;
    }

    /// <summary>Loads the parent-child edges between folders in chunks of 500 ids, keeps only
    /// plain edges whose both ends are named folders, and orders each folder's children by
    /// Seq, then by name.</summary>
    private static async System.Threading.Tasks.Task<
      System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Telbevex.Base.Rel.Rel>>> LoadFolderChildrenAsync()
    {
      // Names load first because edges are kept only when both ends are named folders.
      var names = await FolderNamesAsync();
      var ids = names.Keys.ToList();
      var children = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Telbevex.Base.Rel.Rel>>();
      const int ChunkSize = 500;
      for (int i = 0; i < ids.Count; i += ChunkSize)
      {
        // For example, 1200 ids are queried as chunks of 500, 500 and 200.
        var rg = new Telbevex.L4.Toolbox.AE.Tools.Primitives.ParentsByChildInput(ids.GetRange(i, System.Math.Min(ChunkSize, ids.Count - i)), 1, Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge);
        var qr = await GeneralContext.Tools.Execute(new Telbevex.L4.Toolbox.AE.Tools.Primitives.ParentsByChildTool(), rg);
        // A failed chunk is skipped, so its folders simply have no children.
        if (!qr.Success) continue;
        foreach (var e in qr.Value ?? new System.Collections.Generic.List<Telbevex.Base.Rel.Rel>())
          if (e.rtB == 0 && e.rtC == 0 && names.ContainsKey(e.idP) && names.ContainsKey(e.idC))
          {
            if (!children.TryGetValue(e.idP, out var l)) children[e.idP] = l = new System.Collections.Generic.List<Telbevex.Base.Rel.Rel>();
            l.Add(e);
          }
      }
      // Lower Seq comes first; equal Seq falls back to a case-insensitive, current-culture name
      // order.
      foreach (var l in children.Values)
        l.Sort((x, y) => x.Seq == y.Seq
          ? string.Compare(names[x.idC], names[y.idC], System.StringComparison.CurrentCultureIgnoreCase)
          : x.Seq.CompareTo(y.Seq));
      return children;
    }
  }
}
