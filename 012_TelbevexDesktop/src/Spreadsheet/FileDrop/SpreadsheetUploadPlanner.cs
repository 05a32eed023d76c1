using Telbevex.Base.CompositeObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Desktop.Spreadsheet.FileDrop
{
  // Partitions a ChangeSet set into UPLOAD GROUPS: one group per distinct attached-file SET,
  // every ChangeSet in the group sharing that set.
  //
  // WHY it exists: a multi-activity delta gives several ChangeSets that carry the same files,
  // so attaching per ChangeSet attached them more than once. Grouping by file set lets the
  // upload attach and capture once per distinct file set.
  // A group with NO files is the fallback group: every ChangeSet whose activity carries no
  // files goes into that one group.
  //
  // STATELESS: no persistence, no tree, no screen.
  public static class SpreadsheetUploadPlanner
  {
    // changes: the pending set, in attribute order. perActivityFilePaths: activity id -> the
    // paths of its attached files. Every input ChangeSet lands in exactly one group.
    public static List<UploadGroup> BuildGroups(List<ChangeSet>               changes,
                                                IReadOnlyDictionary<int, List<string>> perActivityFilePaths)
    {
      var groups = new List<UploadGroup>();
      // A null or empty input gives no groups, not an empty fallback group.
      if (changes == null || changes.Count == 0) return groups;

      UploadGroup fileless = null; // the single shared fallback group, created on first need
      var byKey = new Dictionary<string, UploadGroup>();

      foreach (var cs in changes)
      {
        // Activities missing from the map, or with only blank paths, go to the fallback group.
        var paths = NormalisePaths(perActivityFilePaths, cs.Activity_id);
        if (paths.Count == 0)
        {
          // The fallback group is created at the position of the first fileless ChangeSet, so
          // group order follows first appearance.
          fileless ??= AddNewGroup(groups);
          fileless.ChangeSets.Add(cs);
          continue;
        }

        // Paths [b, a] and [A, b] both sort alike, but duplicates are removed case-sensitively, so
        // "a" and "A" both stay and make a different key from ["a"].
        string key = string.Join("|", paths); // NormalisePaths sorts first, so the key is order-insensitive
        if (!byKey.TryGetValue(key, out var group))
        {
          group = AddNewGroup(groups);
          group.FilePaths.AddRange(paths);
          byKey[key] = group;
        }
        group.ChangeSets.Add(cs);
      }

      return groups;
    }

    // Distinct, non-blank paths, sorted: the SET the group carries, and the key's
    // canonical spelling.
    private static List<string> NormalisePaths(IReadOnlyDictionary<int, List<string>> map, int activityId)
    {
      var set = new List<string>();
      if (map == null || !map.TryGetValue(activityId, out var raw) || raw == null) return set;
      // Duplicate removal is case-sensitive although the sort ignores case.
      foreach (var p in raw) if (!string.IsNullOrWhiteSpace(p) && !set.Contains(p)) set.Add(p);
      set.Sort(StringComparer.OrdinalIgnoreCase);
      return set;
    }

    private static UploadGroup AddNewGroup(List<UploadGroup> groups)
    {
      var group = new UploadGroup();
      groups.Add(group);
      return group;
    }
  }

  // The planner's one output unit. ChangeSets are IN INPUT ORDER;
  // FilePaths is the exact file SET the group attaches - empty for the fallback group.
  public class UploadGroup
  {
    public List<ChangeSet> ChangeSets { get; } = new List<ChangeSet>();
    public List<string> FilePaths { get; } = new List<string>();
  }
}
