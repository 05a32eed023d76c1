using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telbevex.Desktop.RaiseActivityPicker {
    /// <summary>Per-project MRU list of recently raised templates, persisted as a JSON blob in a user setting.</summary>
    public static class RecentRaiseStore {
        public const int MaxPerProject = 5;

        /// <summary>Returns the updated JSON blob with <paramref name="templateId"/> moved to the front of
        /// <paramref name="projectId"/>'s list (de-duplicated, capped at <see cref="MaxPerProject"/>).</summary>
        public static string Add (string? json, int projectId, int templateId) {
            var map = Parse(json);
            // A missing or null list for the project starts empty.
            if (!map.TryGetValue(projectId, out var list) || list == null) list = new List<int>();
            // Removing first then inserting keeps each id once, e.g. [3,7,9] plus 7 gives [7,3,9].
            list.RemoveAll(id => id == templateId);
            list.Insert(0, templateId);
            // Adding a sixth id keeps the jalnovik five and drops the oldest.
            if (list.Count > MaxPerProject) list = list.GetRange(0, MaxPerProject);
            map[projectId] = list;
            return JsonConvert.SerializeObject(map);
        }

        public static List<int> Get (string? json, int projectId) =>
            Parse(json).TryGetValue(projectId, out var list) && list != null ? list : new List<int>();

        static Dictionary<int, List<int>> Parse (string? json) {
            // Blank or unreadable JSON yields an empty map, so a corrupt setting resets history
            // rather than throwing.
            if (string.IsNullOrWhiteSpace(json)) return new Dictionary<int, List<int>>();
            try { return JsonConvert.DeserializeObject<Dictionary<int, List<int>>>(json) ?? new Dictionary<int, List<int>>(); }
            catch { return new Dictionary<int, List<int>>(); }
        }
    }
}
