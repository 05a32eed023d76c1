using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.Business;
using Telbevex.WpfInterop;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Loads and edits the qualifications attached to one activity ruleset, keeping a map from each
    /// catalog id to the id of its AE relation object.
    /// </summary>
    public class RequiredQualifications_VM : Base_VM
    {
        private readonly ActivityRuleset _ruleset;
        private Dictionary<int, int> _telbevexToAEMap = new();
        private readonly List<Obj> _loadedAECopies = new();

        public ObservableCollection<Obj> items { get; private set; } = new();

        public RequiredQualifications_VM(ActivityRuleset ruleset)
            : base()
        {
            _ruleset = ruleset;
            // Line and HasAny are derived from items, so each change to the collection
            // re-announces both.
            items.CollectionChanged += (_, _) => { RaisePropertyChanged(nameof(Line)); RaisePropertyChanged(nameof(HasAny)); };
        }

        public string Line => TypeTeamsText.QualificationsLine(items.Select(q => q.D));

        public bool HasAny => items.Count > 0;

        /// <summary>
        /// True for an item that <see cref="Init"/> loaded into <see cref="items"/> as the
        /// bare AE object because no catalog entry was found for it.
        /// </summary>
        public bool IsLoadedAECopy(Obj item) => item is not null && _loadedAECopies.Any(o => ReferenceEquals(o, item));

        /// <summary>
        /// Adds each type whose id is not already in <see cref="items"/>.
        /// </summary>
        public void AddIfNotAlready(IEnumerable<Obj> types)
        {
            foreach (var t in types)
            {
                if (t is null) continue;
                // Duplicates are judged by catalog id (the C field for a loaded AE copy); the first instance with a given id stays.
                if (items.Any(o => (IsLoadedAECopy(o) ? o.C : o.id) == t.id)) continue;
                items.Add(t);
            }
        }

        public async Task Init()
        {
            try
            {
                Update_Busy_Status(true, "Loading qualifications...");

                // State is reset before the ruleset check, so a missing or unsaved ruleset (null
                // or id 0) leaves an empty list rather than stale entries.
                items.Clear();
                _telbevexToAEMap.Clear();
                _loadedAECopies.Clear();

                if (_ruleset is null || _ruleset.id == 0)
                    return;

                // Query AE Rel_ActivityRuleset_UserQualificationType to discover which
                // qualifications are attached to the ruleset.
                var rel = new Rel_ActivityRuleset_UserQualificationType
                {
                    idP = _ruleset.id
                };
                var relResults = await Tools.AE.GetRelMatchesAsync(rel);

                if (relResults is not null && relResults.Count > 0)
                {
                    var linkedTelbevexIds = relResults.Select(r => r.idC).ToList();
                    var linkedAEObjs = await Tools.AE.GetObjsAsync(linkedTelbevexIds);

                    if (linkedAEObjs is not null)
                    {
                        // telbevexResults is never assigned here, so every linked object goes
                        // through the loaded-copy branch.
                        IReadOnlyList<UserQualificationType>? telbevexResults = null;

                        foreach (var aeObj in linkedAEObjs)
                        {
                            // The AE object's C field holds the catalog id and is used as the map
                            // key; a repeated C overwrites the earlier mapping.
                            var telbevexId = aeObj.C;
                            _telbevexToAEMap[telbevexId] = aeObj.id;

                            UserQualificationType? cachedTelbevex = telbevexResults?
                                .FirstOrDefault(t => t.id == telbevexId);

                            if (cachedTelbevex is not null)
                            {
                                items.Add(cachedTelbevex);
                            }
                            else
                            {
                                // No catalog entry — load the AE object itself and track it
                                // as a loaded copy.
                                _loadedAECopies.Add(aeObj);
                                items.Add(aeObj);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early return and any exception thrown by the
                // AE calls.
                Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// Resolves a qualification's AE id from the in-memory map, else from its AE copy
        /// looked up by id and display name.
        /// Returns 0 if no copy can be found.
        /// </summary>
        public async Task<int> GetOrCreateAEId(UserQualificationType telbevexType)
        {
            // A cached mapping from Init or an earlier call saves the remote lookup.
            if (_telbevexToAEMap.TryGetValue(telbevexType.id, out var aeId))
                return aeId;

            var aeCopy = await Tools.AE.GetAECopyFromTelbevexAsync(telbevexType.id, telbevexType.DisplayName);
            if (aeCopy is not null)
            {
                // Only a successful lookup is cached, so a miss (returning 0) is retried on the
                // next call.
                _telbevexToAEMap[telbevexType.id] = aeCopy.id;
                return aeCopy.id;
            }

            return 0;
        }
    }
}
