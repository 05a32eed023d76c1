using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    /// <summary>
    /// Reads and writes the project-level attribute sets over the AE session. A set is a Folder (652)
    /// linked to the project, carrying its name (in D) and its description (in the Description system
    /// attribute 1941); its members are library attributes linked to the folder in order.
    /// </summary>
    public static class AttributeSets
    {
        /// <summary>Name used for the synthetic set that holds attributes with no set link.</summary>
        public const string NoSetName = "No set";

        private const int ChunkSize = 500;
        private const int SysAttCopyCount = 5;

        private static int MemberRelType { get { return 124; } }

        private static int LibraryRelType { get { return 125; } }

        private static int PlacementRelType { get { return 126; } }

        private static int ShadowRelType { get { return 127; } }

        public static async Task<List<SetChoice>> ListAsync(int projectId)
        {
            var result = new List<SetChoice>();
            // A project id of zero or less makes no request and gives an empty list.
            if (projectId <= 0) return result;

            var rels = await Tools.AE.GetRelChildMatchesAsTier1Async(projectId, new List<int> { LibraryRelType }, new List<int> { 652 })
                       ?? new List<Tier1>();

            // The sets are ordered by their project-link sequence, and by folder id when sequences
            // are equal. A missing relation counts as sequence 0.
            foreach (var t in rels.OrderBy(t => t.rel0?.Seq ?? 0).ThenBy(t => t.o1?.id ?? 0))
            {
                var folder = t.o1;
                if (folder is null) continue;
                result.Add(new SetChoice(folder.id, folder.D ?? "", t.rel0?.Seq ?? 0));
            }

            return result;
        }

        /// <summary>
        /// Set id → the ids of its member attributes, in order. Every requested set is present, with an
        /// empty list when it has no members.
        /// </summary>
        public static async Task<Dictionary<int, List<int>>> MemberIdsAsync(IEnumerable<int> setIds)
        {
            var ids = setIds.Distinct().ToList();
            var result = ids.ToDictionary(i => i, _ => new List<int>());

            if (ids.Count == 0) return result;

            // Sets with no membership relations keep the empty list made above.
            foreach (var g in (await Tools.AE.GetRelChildMatchesAsync(MemberRelType, ids) ?? new List<Rel>()).GroupBy(r => r.idP))
            {
                // Relations with the same sequence are ordered by relation id, so the order does
                // not change between reads.
                result[g.Key] = g.OrderBy(r => r.Seq).ThenBy(r => r.id).Select(r => r.idC)
                                 .ToList();
            }

            return result;
        }

        /// <summary>
        /// The library-attribute members of one set, in order, each carrying its set id and name.
        /// </summary>
        public static async Task<List<DataAtt>> MembersAsync(int setId, string setName)
        {
            var rels = await Tools.AE.GetRelChildMatchesAsTier1Async(setId, new List<int> { MemberRelType }, new List<int> { 501 })
                       ?? new List<Tier1>();

            var result = new List<DataAtt>();

            foreach (var t in rels.OrderBy(t => t.rel0?.Seq ?? 0).ThenBy(t => t.rel0?.id ?? 0))
            {
                if (t.o1 is null) continue;

                // An object that is not already a DataAtt is copied into a new one, with its data
                // type and category cast from the raw C and E values.
                var a = t.o1 as DataAtt ?? new DataAtt
                {
                    id = t.o1.id,
                    B = t.o1.B,
                    C = (DataAtt.DataTypes)t.o1.C,
                    D = t.o1.D,
                    E = (DataAtt.Category)t.o1.E
                };

                // The returned objects get the given set id and set name written onto them.
                a.SetId = setId;
                a.SetName = setName;

                result.Add(a);
            }

            return result;
        }

        /// <summary>
        /// Each set's definition: its name, its ordered members and the shadows of every complete slot.
        /// Sets no longer in the project are left out of the result.
        /// </summary>
        public static async Task<Dictionary<int, AttributeSetDef>> LoadDefsAsync(int projectId, IEnumerable<int> setIds)
        {
            var wanted = setIds.Where(i => i > 0).Distinct().ToList();
            var result = new Dictionary<int, AttributeSetDef>();

            if (wanted.Count == 0) return result;

            var sets = await ListAsync(projectId);

            // Wanted ids that are not among the project's sets are skipped, so this method never
            // makes a definition for a set the project does not have.
            foreach (var s in sets.Where(s => wanted.Contains(s.Id)))
            {
                var def = new AttributeSetDef { Id = s.Id, Name = s.Name, Members = await MembersAsync(s.Id, s.Name) };

                await FillShadowSlotsAsync(def);
                result[s.Id] = def;
            }

            return result;
        }

        /// <summary>
        /// A set's description — the Description (1941) string of its folder.
        /// </summary>
        public static async Task<string> GetDescriptionAsync(int setId)
        {
            var sys = await Tools.AE.GetSystemDataRecsAsync(setId, (int)ObjTypes.AttributeSet);
            // The lookup falls back to the folder's first system record when the Description
            // attribute is not found.
            var d = sys?.FirstOrDefault(a => a.id == DescriptionAttId) ?? sys?.FirstOrDefault();

            return d?.DataRec?.vString() ?? "";
        }

        /// <summary>
        /// Stores a set's description on its folder (the Description system attribute), as a string.
        /// </summary>
        public static Task SetDescriptionAsync(int setId, string text)
        {
            return Tools.AE.SetSystemAttStringAsync(setId, DescriptionAttId, text ?? "");
        }

        private static int DescriptionAttId { get { return 1941; } }

        /// <summary>
        /// Where a set, or one of its attributes, is used.
        /// </summary>
        public static async Task<Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetUsage> UsageAsync(int setId,
            int attributeId = 0)
        {
            var r = await GeneralContext.Tools.Execute(new Telbevex.L4.Toolbox.AE.Tools.Attributes.GetAttributeSetUsageTool(),
                                                       new Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetUsageInput(setId, attributeId));

            // Tool failures are raised as exceptions that carry the tool's user message when there
            // is one.
            if (!r.Success || r.Value is null)
            {
                throw new InvalidOperationException(r.UserMessage ?? "Could not read where the set is used.");
            }

            return r.Value;
        }

        /// <summary>
        /// Applies a change to a set or its attributes.
        /// </summary>
        public static async Task<Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeResult> ChangeAsync(
            Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeInput input)
        {
            var r = await GeneralContext.Tools.Execute(new Telbevex.L4.Toolbox.AE.Tools.Attributes.ApplyAttributeSetChangeTool(),
                                                       input);

            if (!r.Success || r.Value is null)
            {
                throw new InvalidOperationException(r.UserMessage ?? "The set could not be changed.");
            }

            return r.Value;
        }

        /// <summary>
        /// Deletes a set.
        /// </summary>
        public static Task<Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeResult> DeleteAsync(int setId, bool dryRun = false)
        {
            return ChangeAsync(new Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeInput(setId,
                Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeModes.DeleteSet, null, 0, null, dryRun));
        }

        /// <summary>
        /// Puts a library attribute into a set, taking it out of the set it was in: an attribute belongs
        /// to at most one set. Adding it to the set it is already in changes nothing.
        /// </summary>
        public static async Task AddMemberAsync(int setId, int attributeId)
        {
            var sets = await ListAsync(GeneralContext.projAE.id);

            var memberships = sets.Count == 0
                ? new List<Rel>()
                : (await Tools.AE.GetRelChildMatchesAsync(MemberRelType, sets.Select(s => s.Id).ToList()) ?? new List<Rel>());

            // Every other membership of the attribute is deleted before the new link is made. If
            // one of them is already in the target set, it returns there and makes no change.
            // Links met before that one are already gone by then.
            foreach (var m in memberships.Where(r => r.idC == attributeId).ToList())
            {
                if (m.idP == setId) return;

                await Tools.AE.DeleteRelAsync(0, m.id);
            }

            // The new member goes at the end of the set's order.
            int seq = await Tools.AE.GetRelNextSequenceAsync(MemberRelType, setId);

            await Tools.AE.CreateRelAsync(setId, attributeId, (RelTypes)MemberRelType, 0, 0, seq);
        }

        public static Task<Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeResult> ResequenceAsync(int setId,
            IReadOnlyList<int> attributeIdsInOrder)
        {
            return ChangeAsync(new Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeInput(setId,
                Telbevex.L4.Toolbox.AE.Tools.Attributes.AttributeSetChangeModes.Reorder, null, 0, attributeIdsInOrder));
        }

        // ============================================================ Shadows ==========
        #region Shadows

        // A member's shadow for a slot is a library attribute linked from the member by a shadow
        // relation whose sequence is the slot.

        /// <summary>
        /// Fills the definition's shadow rows: a slot is taken only when every member has a shadow in it.
        /// </summary>
        private static async Task FillShadowSlotsAsync(AttributeSetDef def)
        {
            if (def.Members.Count == 0) return;

            var bySlot = await ShadowRelsAsync(def.Members.Select(m => m.id));
            var shadowIds = bySlot.Values.SelectMany(d => d.Values).Distinct().ToList();

            if (shadowIds.Count == 0) return;

            var shadows = await LoadAttsAsync(shadowIds);

            foreach (int slot in bySlot.Values.SelectMany(d => d.Keys).Distinct().OrderBy(k => k))
            {
                var row = new List<DataAtt>();

                foreach (var member in def.Members)
                {
                    // All three lookups must succeed. A relation whose shadow object did not load
                    // is treated the same as no shadow.
                    if (bySlot.TryGetValue(member.id, out var slots) && slots.TryGetValue(slot, out int shadowId)
                        && shadows.TryGetValue(shadowId, out var shadow))
                    {
                        // The loaded shadow objects are shared by every row that holds them.
                        // Writing the set, slot and master onto them here changes those same
                        // objects.
                        shadow.ShadowOfId = member.id;
                        shadow.Slot = slot;
                        shadow.SetId = def.Id;
                        shadow.SetName = def.Name;
                        row.Add(shadow);
                    }
                }

                // A slot goes into the definition only when every member has a loaded shadow in
                // it. One missing or unloadable shadow drops the whole row, so every row lines up
                // with the members one for one.
                if (row.Count == def.Members.Count) def.ShadowsBySlot[slot] = row;
            }
        }

        /// <summary>
        /// Master id → (slot → shadow id), read in chunks.
        /// </summary>
        private static async Task<Dictionary<int, Dictionary<int, int>>> ShadowRelsAsync(IEnumerable<int> masterIds)
        {
            var result = new Dictionary<int, Dictionary<int, int>>();
            var ids = masterIds.Distinct().ToList();

            // Ids are sent in groups of 500 per request. For example, 1,200 masters make three
            // requests: 500, 500 and 200.
            for (int i = 0; i < ids.Count; i += ChunkSize)
            {
                var rels = await Tools.AE.GetRelChildMatchesAsync(ShadowRelType, ids.Skip(i).Take(ChunkSize).ToList())
                           ?? new List<Rel>();

                foreach (var r in rels)
                {
                    if (!result.TryGetValue(r.idP, out var slots))
                    {
                        result[r.idP] = slots = new Dictionary<int, int>();
                    }

                    // Slots are keyed by the relation's sequence. A second relation in the same
                    // slot for one master replaces the first.
                    slots[r.Seq] = r.idC;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads attributes by id, with their system attributes, in chunks.
        /// </summary>
        private static async Task<Dictionary<int, DataAtt>> LoadAttsAsync(IReadOnlyList<int> ids)
        {
            var result = new Dictionary<int, DataAtt>();

            for (int i = 0; i < ids.Count; i += ChunkSize)
            {
                var objs = await Tools.AE.GetObjsAsync(ids.Skip(i).Take(ChunkSize).ToList()) ?? new List<Obj>();
                var loaded = new List<Obj>();

                foreach (var o in objs)
                {
                    var a = o as DataAtt ?? new DataAtt
                    {
                        id = o.id,
                        B = o.B,
                        C = (DataAtt.DataTypes)o.C,
                        D = o.D,
                        E = (DataAtt.Category)o.E
                    };

                    result[a.id] = a;
                    loaded.Add(a);
                }

                await Tools.AE.GetSystemDataRecsManyAsync(loaded);
            }

            return result;
        }

        /// <summary>
        /// Fills in the set (and slot or master where there is one) of each attribute: headers by their
        /// placement, members by their set, and shadows by the set of their master.
        /// </summary>
        public static async Task FillAsync(int projectId, IEnumerable<DataAtt> atts)
        {
            var list = atts?.Where(a => a != null && a.id > 0).ToList() ?? new List<DataAtt>();

            if (list.Count == 0) return;

            var sets = await ListAsync(projectId);
            var nameOf = sets.ToDictionary(s => s.Id, s => s.Name);

            var headers = list.Where(a => a.C == DataAtt.DataTypes.SetHeader).ToList();

            if (headers.Count > 0)
            {
                var placements = await Tools.AE.GetRelChildMatchesAsync(PlacementRelType, headers.Select(h => h.id).ToList())
                                 ?? new List<Rel>();
                var placed = new Dictionary<int, (int SetId, int Slot)>();

                foreach (var r in placements)
                {
                    // A header can have more than one placement relation, and only the first one
                    // returned is kept. A sequence of zero or less is read as slot 1.
                    if (!placed.ContainsKey(r.idP)) placed[r.idP] = (r.idC, r.Seq <= 0 ? 1 : r.Seq);
                }

                foreach (var header in headers)
                {
                    if (placed.TryGetValue(header.id, out var place) && nameOf.TryGetValue(place.SetId, out var headerSetName))
                    {
                        header.SetId = place.SetId;
                        header.SetName = headerSetName;
                        header.Slot = place.Slot;
                    }
                }
            }

            // Headers have already been placed by this point. With no sets there are no members or
            // shadows to resolve, so the rest is skipped.
            if (sets.Count == 0) return;

            var memberships = await Tools.AE.GetRelChildMatchesAsync(MemberRelType, sets.Select(s => s.Id).ToList())
                              ?? new List<Rel>();
            var setOfAtt = new Dictionary<int, int>();

            foreach (var r in memberships)
            {
                // An attribute should be in at most one set. If the data still has several
                // membership links, the first one returned wins.
                if (!setOfAtt.ContainsKey(r.idC)) setOfAtt[r.idC] = r.idP;
            }

            var rest = new List<DataAtt>();

            foreach (var att in list.Where(a => a.C != DataAtt.DataTypes.SetHeader))
            {
                if (setOfAtt.TryGetValue(att.id, out int setId) && nameOf.TryGetValue(setId, out var setName))
                {
                    att.SetId = setId;
                    att.SetName = setName;
                }
                else
                {
                    rest.Add(att);
                }
            }

            // Only attributes left without a set can be shadows. Shadows are looked up from the
            // members' outgoing shadow relations, so with no members there is nothing to find.
            if (rest.Count == 0 || setOfAtt.Count == 0) return;

            var restIds = rest.Select(a => a.id).ToHashSet();
            var shadowOf = new Dictionary<int, (int MasterId, int Slot)>();
            var masters = setOfAtt.Keys.ToList();

            for (int i = 0; i < masters.Count; i += ChunkSize)
            {
                var rels = await Tools.AE.GetRelChildMatchesAsync(ShadowRelType, masters.Skip(i).Take(ChunkSize).ToList())
                           ?? new List<Rel>();

                foreach (var r in rels)
                {
                    // Only relations that point at an attribute still without a set are kept. For
                    // the same shadow id, a later relation overwrites an earlier one.
                    if (restIds.Contains(r.idC)) shadowOf[r.idC] = (r.idP, r.Seq);
                }
            }

            foreach (var shadow in rest)
            {
                // A shadow takes the set of its master, so a master that belongs to no listed set
                // leaves the shadow with none.
                if (shadowOf.TryGetValue(shadow.id, out var link) && setOfAtt.TryGetValue(link.MasterId, out int masterSetId)
                    && nameOf.TryGetValue(masterSetId, out var masterSetName))
                {
                    shadow.ShadowOfId = link.MasterId;
                    shadow.Slot = link.Slot;
                    shadow.SetId = masterSetId;
                    shadow.SetName = masterSetName;
                }
            }
        }

        /// <summary>
        /// The shadows of the given masters in one slot, in the masters' order; a missing shadow is made.
        /// </summary>
        public static async Task<List<DataAtt>> ShadowsAsync(IReadOnlyList<DataAtt> masters, int slot)
        {
            var result = new List<DataAtt>();

            if (masters.Count == 0) return result;

            var existing = await ShadowRelsAsync(masters.Select(m => m.id));
            var shadowIds = existing.Values.Where(d => d.ContainsKey(slot)).Select(d => d[slot]).ToList();
            var rows = shadowIds.Count > 0 ? await LoadAttsAsync(shadowIds) : new Dictionary<int, DataAtt>();

            var missing = masters.Where(m => !existing.TryGetValue(m.id, out var d) || !d.ContainsKey(slot)).ToList();

            // CreateShadowAsync copies from the master's system attributes, so the missing masters
            // load them first. They are loaded for all of them as soon as any one lacks them.
            if (missing.Any(m => m.SystemAtts == null || m.SystemAtts.Count == 0))
            {
                await Tools.AE.GetSystemDataRecsManyAsync(missing.Cast<Obj>().ToList());
            }

            foreach (var master in masters)
            {
                DataAtt shadow = null;

                if (existing.TryGetValue(master.id, out var slots) && slots.TryGetValue(slot, out int shadowId))
                {
                    rows.TryGetValue(shadowId, out shadow);
                }

                // A shadow relation whose object did not load is handled like a missing shadow, so
                // a new shadow is made for that slot.
                if (shadow is null) shadow = await CreateShadowAsync(master, slot);

                // CreateShadowAsync returns null when the object cannot be made. That master is
                // then left out, and the result can be shorter than the masters list.
                if (shadow != null)
                {
                    shadow.ShadowOfId = master.id;
                    shadow.Slot = slot;
                    shadow.SetId = master.SetId;
                    shadow.SetName = master.SetName;
                    result.Add(shadow);
                }
            }

            return result;
        }

        /// <summary>
        /// The candidates that are shadows of a member of one of the current project's sets.
        /// </summary>
        public static async Task<List<int>> ShadowChildIdsAsync(IEnumerable<int> candidateIds)
        {
            var candidates = candidateIds.ToHashSet();
            var sets = await ListAsync(GeneralContext.projAE.id);

            if (candidates.Count == 0 || sets.Count == 0) return new List<int>();

            var members = await MemberIdsAsync(sets.Select(s => s.Id));
            var shadows = await ShadowRelsAsync(members.Values.SelectMany(l => l));

            return shadows.Values.SelectMany(d => d.Values).Where(candidates.Contains).Distinct().ToList();
        }

        /// <summary>
        /// The rows of a set for a slot: the members themselves for slot 1, their shadows beyond.
        /// </summary>
        public static Task<List<DataAtt>> MembersForSlotAsync(AttributeSetDef def, int slot)
        {
            // Slot 1 and anything below it return the members themselves, as a copy of the list.
            // Only slots above 1 read shadows, or make them.
            if (slot > 1) return ShadowsAsync(def.Members, slot);

            return Task.FromResult(def.Members.ToList());
        }

        private static async Task<DataAtt> CreateShadowAsync(DataAtt master, int slot)
        {
            // The shadow copies the master's B, data type and name but always has the ActivityTemplate
            // category, whatever the master's category is.
            var shadow = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)ObjTypes.DataAtt, master.B, (int)master.C, master.D,
                                                                       (int)DataAtt.Category.ActivityTemplate) as DataAtt;

            if (shadow is null) return null;

            var proj = GeneralContext.projAE;

            if (proj != null)
            {
                // The shadow is also listed among the project's library attributes, but only when
                // a project is open.
                int seq = await Tools.AE.GetRelNextSequenceAsync(LibraryAttRelType, proj.id);

                await Tools.AE.CreateRelAsync(proj.id, shadow.id, (RelTypes)LibraryAttRelType, 0, 0, seq);
            }

            await CopySysAttsAsync(master, shadow, true);
            // The relation's sequence is the slot number. This is how ShadowRelsAsync finds the
            // slot again.
            await Tools.AE.CreateRelAsync(master.id, shadow.id, (RelTypes)ShadowRelType, 0, 0, slot);
            await MirrorLinksAsync(master.id, shadow.id);

            return shadow;
        }

        private static async Task CopySysAttsAsync(DataAtt master, DataAtt shadow, bool skipEmpty)
        {
            var writes = new List<DataValueWrite>();

            // Copies at most the first five system attributes, and stops early when either the
            // master or the shadow has fewer, so a short list on either side bounds the copy.
            for (int i = 0; i < SysAttCopyCount && i < master.SystemAtts.Count && i < shadow.SystemAtts.Count; i++)
            {
                // Index 3 is never copied, so whatever the shadow holds there stays its own and is
                // not overwritten from the master.
                if (i == 3) continue;

                string v = master.SystemAtts[i]?.DataRec?.vString() ?? "";

                // When a shadow is first made, empty master values are skipped so that nothing
                // blank is written. A later sync passes false, so an emptied master value also
                // clears the shadow's value.
                if (skipEmpty && v.Length == 0) continue;

                writes.Add(new DataValueWrite(shadow.id, shadow.SystemAtts[i].id, DataAtt.DataTypes.String, v));
            }

            if (writes.Count > 0) await Tools.AE.SetSystemAttsManyAsync(writes);
        }

        /// <summary>
        /// Brings every shadow of a master in line with it: name, data type, system attributes and links.
        /// </summary>
        public static async Task SyncShadowsAsync(DataAtt master)
        {
            if (master is null || master.id <= 0) return;

            var rels = await Tools.AE.GetRelChildMatchesAsync(ShadowRelType, new List<int> { master.id }) ?? new List<Rel>();
            var shadowIds = rels.Select(r => r.idC).Distinct().ToList();

            if (shadowIds.Count == 0) return;

            var shadows = await LoadAttsAsync(shadowIds);

            foreach (var shadow in shadows.Values)
            {
                // The old name is passed along with the new one. A null shadow name is sent as an
                // empty string.
                if (shadow.D != master.D)
                {
                    await Tools.AE.UpdateObjDAsync(shadow.id, shadow.D ?? "", master.D);
                }

                if (shadow.C != master.C)
                {
                    await Tools.AE.UpdateObjXAsync("c", shadow.id, (int)master.C);
                }

                await CopySysAttsAsync(master, shadow, false);
                await MirrorLinksAsync(master.id, shadow.id);
            }
        }

        private static async Task MirrorLinksAsync(int masterId, int shadowId)
        {
            await MirrorLinkAsync(masterId, shadowId, id => new Rel_Attribute_WorldObject { idP = id });
            await MirrorLinkAsync(masterId, shadowId, id => new Rel_Attribute_WorldAttribute { idP = id });
        }

        private static async Task MirrorLinkAsync(int masterId, int shadowId, Func<int, Rel> make)
        {
            var want = (await Tools.AE.GetRelMatchesAsync(make(masterId)) ?? new List<Rel>())
                       .Select(r => r.rtB).OrderBy(x => x).ToList();
            var have = (await Tools.AE.GetRelMatchesAsync(make(shadowId)) ?? new List<Rel>())
                       .Select(r => r.rtB).OrderBy(x => x).ToList();

            // The targets are compared as sorted lists. Order alone never causes a rewrite, but a
            // duplicate target does count as a difference.
            if (want.SequenceEqual(have)) return;

            // On any difference, all of the shadow's links of this kind are deleted and then
            // rebuilt from the master's list.
            await Tools.AE.DeleteRelMatchesAsync(make(shadowId));

            foreach (int target in want)
            {
                var rel = make(shadowId);
                rel.rtB = target;

                await Tools.AE.CreateRelAsync(rel);
            }
        }

        /// <summary>
        /// The project's sets, and each set with exactly one member paired with that member.
        /// </summary>
        public static async Task<(List<SetChoice>, List<(SetChoice, DataAtt)>)> StepSetsAsync(int projectId)
        {
            var all = await ListAsync(projectId);
            var single = new List<(SetChoice, DataAtt)>();

            if (all.Count == 0) return (all, single);

            var members = await MemberIdsAsync(all.Select(s => s.Id));
            // Only sets with exactly one member are paired. Empty sets and sets with several
            // members appear only in the full list.
            var one = all.Where(s => members.TryGetValue(s.Id, out var ids) && ids.Count == 1).ToList();

            var atts = one.Count == 0
                ? new Dictionary<int, DataAtt>()
                : await LoadAttsAsync(one.Select(s => members[s.Id][0]).Distinct().ToList());

            foreach (var choice in one)
            {
                // A set is left out of the pairs when its single member could not be loaded.
                if (atts.TryGetValue(members[choice.Id][0], out var att))
                {
                    att.SetId = choice.Id;
                    att.SetName = choice.Name;
                    single.Add((choice, att));
                }
            }

            return (all, single);
        }

        #endregion

        private static int LibraryAttRelType { get { return 25; } }

        /// <summary>True when the project already has a set with this name — sets are matched by name.</summary>
        public static bool NameTaken(IEnumerable<SetChoice> sets, string name, int exceptId = 0)
        {
            // The name comparison ignores case, so "Size" and "size" clash. exceptId lets a set
            // being renamed keep its own name.
            return sets.Any(f => f.Id != exceptId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates a new set folder carrying its name, and links it to the project. Returns the new
        /// folder id (0 when it could not be made).
        /// </summary>
        public static async Task<int> CreateAsync(int projectId, string name)
        {
            var folder = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)ObjTypes.AttributeSet, 0, 0, name, 0);

            // When the folder could not be made, no project link is created and 0 is returned.
            if (folder is null) return 0;

            int seq = await Tools.AE.GetRelNextSequenceAsync(LibraryRelType, projectId);

            await Tools.AE.CreateRelAsync(projectId, folder.id, (RelTypes)LibraryRelType, 0, 0, seq);

            return folder.id;
        }

        public static Task RenameAsync(int setId, string oldName, string newName)
        {
            return Tools.AE.UpdateObjDAsync(setId, oldName, newName);
        }

        /// <summary>
        /// Creates a wizard-made check set: a new set (folder plus its project link), one Check library
        /// attribute named "Result" carrying the answer kind and, for Char answers, the given choices,
        /// and the link that puts it in the set. Throws when the set or its attribute cannot be made.
        /// </summary>
        /// <param name="kind">The answer kind of the attribute.</param>
        /// <param name="choices">Only for Char answers: the choices stored on the attribute.</param>
        public static async Task<AttributeSetDef> CreateCheckSetAsync(int projectId, string name, DataAtt.DataTypes kind,
                                                                      string choices)
        {
            int setId = await CreateAsync(projectId, name);

            // CreateAsync returns 0 on failure. The sequence goes no further once the set cannot
            // be made.
            if (setId <= 0) throw new InvalidOperationException("The set '" + name + "' could not be made.");

            var created = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)ObjTypes.DataAtt, projectId, (int)kind, "Result",
                                                                        (int)DataAtt.Category.ActivityTemplate);
            var attribute = created as DataAtt;

            // A created object that is not a DataAtt is wrapped in one, taking the data type and
            // category from the request.
            if (attribute is null && created != null)
            {
                attribute = new DataAtt
                {
                    id = created.id,
                    B = created.B,
                    C = kind,
                    D = created.D,
                    E = DataAtt.Category.ActivityTemplate
                };
            }

            if (attribute is null || attribute.id <= 0)
                throw new InvalidOperationException("The attribute of the set '" + name + "' could not be made.");

            int seq = await Tools.AE.GetRelNextSequenceAsync(LibraryAttRelType, projectId);

            await Tools.AE.CreateRelAsync(projectId, attribute.id, (RelTypes)LibraryAttRelType, 0, 0, seq);

            var writes = new List<DataValueWrite>();

            // Choices are stored only for Char answers that have a non-empty choices string. For
            // any other kind of answer the choices are ignored.
            if (kind == DataAtt.DataTypes.PickList && !string.IsNullOrEmpty(choices))
            {
                StoreSys(DataAtt.SysAttIdx.PickListValues, choices);
            }

            if (writes.Count > 0) await Tools.AE.SetSystemAttsManyAsync(writes);

            // The new set has no other members, so its only member link is given sequence 1
            // directly.
            await Tools.AE.CreateRelAsync(setId, attribute.id, (RelTypes)MemberRelType, 0, 0, 1);

            attribute.SetId = setId;
            attribute.SetName = name;

            return new AttributeSetDef
            {
                Id = setId,
                Name = name,
                Members = new List<DataAtt> { attribute }
            };

            void StoreSys(DataAtt.SysAttIdx idx, string v)
            {
                // The local DataRec is updated as well, so the returned attribute shows the
                // choices without a reload.
                var sa = attribute.SystemAtts[(int)idx];

                if (sa.DataRec is null)
                    sa.DataRec = new DataRec(sa.id, attribute.id, sa.C, v);
                else
                    sa.DataRec.v = v;

                writes.Add(new DataValueWrite(attribute.id, sa.id, DataAtt.DataTypes.String, v));
            }
        }
    }
}
