using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telbevex.Base.Objects.PivotTree {
  /// <summary>Pure helpers for the pivot tree's activity-type filter - its two attributes, chip wording, tooltip and change description.</summary>
  public sealed class PivotTreeTypeFilter {
    /// <summary>The "Activity type filter mode" numeric attribute: 0 = All, 1 = Only these, 2 = All except these.</summary>
    public const int ModeAttId = 1423;
    /// <summary>The "Activity type filter Ids" text attribute: a comma-separated list of activity type or folder ids.</summary>
    public const int IdsAttId = 1424;

    /// <summary>The most named picks the chip names before grouping the rest as "and N more".</summary>
    public const int ChipNamedPicks = 2;
    /// <summary>The chip's character budget; past it the chip shows the mode and a count instead.</summary>
    public const int ChipMaxLength = 48;

    public enum Modes { All = 0, Only = 1, AllExcept = 2 }

    /// <summary>A resolved pick from the picker - enough to name it, place it and count it.</summary>
    public sealed record Pick(int Id, string Name, string Path, bool IsFolder, int TypeCount);

    /// <summary>The filter off (all activity types) - the resting state of a new pivot tree.</summary>
    public static PivotTreeTypeFilter None { get; } = new PivotTreeTypeFilter(Modes.All, null);

    public Modes Mode { get; }

    public IReadOnlyList<int> Ids { get; }

    public PivotTreeTypeFilter(Modes mode, IEnumerable<int> ids) {
      // A mode outside the enum, such as a cast from a stray number, falls back to All, so Mode
      // only ever holds one of the three named values.
      Mode = Enum.IsDefined(typeof(Modes), mode) ? mode : Modes.All;
      // Ids drops zero and negative ids and any duplicates, and keeps the order in which each id
      // first appeared.
      Ids = (ids ?? Enumerable.Empty<int>()).Where(i => i > 0).Distinct().ToList();
    }

    /// <summary>Only a non-empty list under Only / All except actually filters - an empty list under either mode is no filter.</summary>
    public bool IsActive => Mode != Modes.All && Ids.Count > 0;

    /// <summary>Reads the filter from the two attribute values as text. A mode whose whole part isn't 1 or 2 reads as off.</summary>
    public static PivotTreeTypeFilter Parse(string modeValue, string idsValue) {
      Modes mode = Modes.All;
      if (double.TryParse(modeValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double m)) {
        // The cast truncates toward zero, so "1.9" reads as Only, "2.5" as All except, and "-1.5"
        // becomes -1, which reads as off.
        int v = (int)m;
        if (v == 1 || v == 2) mode = (Modes)v;
      }
      return new PivotTreeTypeFilter(mode, ParseIds(idsValue));
    }

    /// <summary>Reads the filter straight off a pivot tree's system attributes; no attribute (an old tree) reads as off.</summary>
    public static PivotTreeTypeFilter FromTree(PivotTree pt) {
      if (pt?.SystemAtts == null) return None;
      return Parse(sl(PivotTree.SysAttIdx.ActivityTypeFilterMode), sl(PivotTree.SysAttIdx.ActivityTypeFilterIds));

      string sl(PivotTree.SysAttIdx idx) {
        int i = (int)idx;
        // An attribute list shorter than this index reads as no value, so a tree without these
        // attributes parses as off.
        if (i >= pt.SystemAtts.Count) return null;
        return pt.SystemAtts[i]?.DataRec?.vString();
      }
    }

    /// <summary>Parses the comma-separated id list, tolerant of stray spaces and empty segments; never null.</summary>
    public static IReadOnlyList<int> ParseIds(string value) {
      if (string.IsNullOrWhiteSpace(value)) return Array.Empty<int>();
      // A segment that isn't a whole number becomes 0 and is dropped along with non-positive ids.
      // For example, "3, ,x,3,5" parses to [3, 5].
      return value.Split(',').Select(p => int.TryParse(p.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) ? id : 0)
                  .Where(id => id > 0).Distinct().ToList();
    }

    // ---------------- wording ----------------

    /// <summary>The little number the dialog's text field holds - the mode value, or 0 when the filter is off.</summary>
    public double ModeValue => IsActive ? (int)Mode : 0;

    /// <summary>The ids as the comma-separated text the attribute takes; empty when the filter is off.</summary>
    public string IdsValue => IsActive ? string.Join(",", Ids.Select(i => i.ToString(CultureInfo.InvariantCulture))) : string.Empty;

    /// <summary>The radio and chip's name for a mode.</summary>
    public static string ModeLabel(Modes mode) {
      switch (mode) {
        case Modes.Only:      return "Only these";
        case Modes.AllExcept: return "All except these";
        default:              return "All activity types";
      }
    }

    /// <summary>The mode's one-line explanation, the radio's tooltip and the grid's label tooltip.</summary>
    public static string ModeExplanation(Modes mode) {
      return mode == Modes.AllExcept
        ? "The pivot tree shows every activity type except the ones you tick."
        : "The pivot tree shows activities of the types you tick, and no others.";
    }

    /// <summary>
    /// The chip's short text: the mode, then up to <see cref="ChipNamedPicks"/> names - but only when every pick is named and the line fits
    /// <see cref="ChipMaxLength"/>, so the chip never lies by leaving a pick unnamed; otherwise the mode and a count. Empty when the filter is off.
    /// </summary>
    public string ChipText(IReadOnlyList<Pick> picks) {
      if (!IsActive) return string.Empty;
      string prefix = Mode == Modes.Only ? "Only" : "All except";
      List<Pick> named = (picks ?? Array.Empty<Pick>()).Where(p => !string.IsNullOrWhiteSpace(p.Name)).ToList();
      // Names are shown only when there is one named pick for every id. Comparing the named picks
      // with Ids.Count means that an unnamed or missing pick falls through to the count wording.
      if (named.Count == Ids.Count && named.Count > 0) {
        List<string> first = named.Take(ChipNamedPicks).Select(p => p.Name.Trim()).ToList();
        string line = prefix + " " + string.Join(", ", first);
        int rest = named.Count - first.Count;
        // With five named picks, the first two are named and the rest are counted: "Only A, B and
        // 3 more".
        if (rest > 0) line += " and " + rest + " more";
        if (line.Length <= ChipMaxLength) return line;
      }
      // This passes the full picks list rather than the named ones, so CountWords splits folders
      // from types only when every id has a pick.
      return prefix + " " + CountWords(picks, Ids.Count);
    }

    /// <summary>The count as words - "2 folders and 5 activity types", or a plain noun when the ids don't each resolve to a pick.</summary>
    public static string CountWords(IReadOnlyList<Pick> picks, int pickCount) {
      // When the picks don't match the ids one for one, the count can't be split into folders and
      // types. For example, three ids with two picks reads "3 activity types or folders".
      if (picks == null || picks.Count != pickCount || pickCount == 0) return Plural(pickCount, "activity type or folder", "activity types or folders");
      int folders = picks.Count(p => p.IsFolder);
      int types = picks.Count - folders;
      if (folders > 0 && types > 0) return Plural(folders, "folder", "folders") + " and " + Plural(types, "activity type", "activity types");
      return folders > 0 ? Plural(folders, "folder", "folders") : Plural(types, "activity type", "activity types");
    }

    /// <summary>The grid cell's tooltip: the mode's reading, then every live pick by its path (folders with their count of types), then any id whose pick no longer exists; empty when off.</summary>
    public IReadOnlyList<string> TooltipLines(IReadOnlyList<Pick> picks) {
      if (!IsActive) return Array.Empty<string>();
      var lines = new List<string>();
      lines.Add(Mode == Modes.Only ? "This pivot tree shows only these activity types" : "This pivot tree shows all activity types except these");
      // Only picks whose id is in the filter are listed, in the order of the picks list rather
      // than the order of the ids.
      List<Pick> known = (picks ?? Array.Empty<Pick>()).Where(p => Ids.Contains(p.Id)).ToList();
      foreach (var p in known) lines.Add(p.IsFolder ? p.Path + " (folder, " + Plural(p.TypeCount, "type", "types") + ")" : p.Path);
      // Any id with no matching pick is still listed by its number, so the tooltip accounts for
      // every id.
      foreach (var id in Ids.Where(i => known.All(p => p.Id != i))) lines.Add("An activity type or folder that no longer exists (" + id + ")");
      lines.Add("Set in the pivot tree's configuration.");
      return lines;
    }

    /// <summary>The picker card's one-line summary of the current selection: the names (or a count when none is named), then the counts of picks and of resolved activity types.</summary>
    public string CardSummary(IReadOnlyList<Pick> picks, int resolvedTypeCount) {
      if (!IsActive) return "All activity types";
      List<string> names = (picks ?? Array.Empty<Pick>()).Select(p => (p.Name ?? string.Empty).Trim()).Where(n => n.Length > 0).ToList();
      string first = names.Count > 0 ? string.Join(", ", names) : CountWords(picks, Ids.Count);
      // The Replace turns "2 folders and 5 activity types" into "2 folders, 5 activity types".
      // With 12 resolved types, the tail reads "· 2 folders, 5 activity types, 12 activity types".
      return first + " · " + CountWords(picks, Ids.Count).Replace(" and ", ", ") + ", " + Plural(resolvedTypeCount, "activity type", "activity types");
    }

    /// <summary>The what-changed line for the apply and the card's last tick: an Only/All-except change reads "Activity types: only Eng, Installation, Site Visit", a clear reads "Activity types: all".</summary>
    public static string ChangeDescription(PivotTreeTypeFilter before, PivotTreeTypeFilter after, IReadOnlyList<Pick> afterPicks) {
      // Going from off to off produces no change line. Only a filter that was active and is now
      // off reads as cleared.
      if (!after.IsActive) return before.IsActive ? "Activity types: all (filter cleared)" : string.Empty;
      string names = string.Join(", ", (afterPicks ?? Array.Empty<Pick>()).Select(p => p.Name));
      if (names.Length == 0) names = CountWords(afterPicks, after.Ids.Count);
      return "Activity types: " + (after.Mode == Modes.Only ? "only" : "all except") + " " + names;
    }

    /// <summary>Whether another filter would change this pivot tree - the mode and the exact set of ids, order aside; off and off are the same filter.</summary>
    public bool SameAs(PivotTreeTypeFilter other) {
      if (other == null) return false;
      // An inactive filter counts as All whatever its stored mode, so Only with no ids equals off.
      Modes mine = IsActive ? Mode : Modes.All;
      Modes theirs = other.IsActive ? other.Mode : Modes.All;
      if (mine != theirs) return false;
      // Comparing the ids as sets ignores their order. When both filters are off, the ids are not
      // compared at all.
      return !IsActive || new HashSet<int>(Ids).SetEquals(other.Ids);
    }

    /// <summary>
    /// Only exactly 1 takes the singular, so 0 reads as "0 types".
    /// </summary>
    private static string Plural(int n, string one, string many) => n == 1 ? "1 " + one : n.ToString(CultureInfo.InvariantCulture) + " " + many;
  }
}
