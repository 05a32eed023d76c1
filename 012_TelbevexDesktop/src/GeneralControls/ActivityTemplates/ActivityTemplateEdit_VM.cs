/*
 * Edits an activity template's design: Init loads the template's rows, set definitions and
 * snapshots of what is saved, AssessLossAsync compares the edited rows with those snapshots to
 * report captured activity values a save would cut off, and UpdateTemplate writes the rows back.
 * The snapshot dictionaries are shared state. Init fills them, the save path updates each entry as
 * it writes, and RememberSavedRows rebuilds the row and member snapshots after every load and
 * save. Init must run first. While DesignLoaded is false, AssessLossAsync returns an empty result
 * and UpdateTemplate only shows a notice, so a failed load can never overwrite the stored design.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base.Business;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.Data;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Newtonsoft.Json;
using DataTypes = Telbevex.Base.Objects.DataAtt.DataTypes;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates;

/// <summary>
/// Holds the template being edited, its DataAtts_VM and the last-saved values that decide which
/// writes a save actually issues.
/// </summary>
public class ActivityTemplateEdit_VM : Base_VM
{
    /// <summary>
    /// System attribute type ids passed to SetSystemAttBoolAsync and SetSystemAttNumericAsync when
    /// set-row and section-row flags are written.
    /// </summary>
    private const int SetCommentsAttType = 1008;
    private const int ExcludeFromPdfAttType = 1006;
    private const int SectionColumnsAttType = 1007;

    public ActivityTemplate template { get; private set; }
    public DataAtts_VM vm_atts { get; private set; }

    // Saved header text per section / set row, captured at load and after save — only changes are written.
    private readonly Dictionary<int, string> _savedSectionHeaders = new();
    // Saved placement slot per Attribute_Set row, captured at load and after save.
    private readonly Dictionary<int, int> _savedPlacementSlots = new();
    // Saved "exclude from PDF" flag per section header row.
    private readonly Dictionary<int, bool> _savedSectionExcludeFromPdf = new();
    // Saved column count per section header row.
    private readonly Dictionary<int, int> _savedSectionColumns = new();
    // Saved comments flag per Attribute_Set row.
    private readonly Dictionary<int, bool> _savedSetComments = new();
    // Set definitions keyed by set id, cached at load.
    public Dictionary<int, AttributeSetDef> SetDefs { get; private set; } = new();
    // Saved direct members per Attribute_Set row (the rows right after it that share its set id).
    private readonly Dictionary<int, List<int>> _savedPlacementMembers = new();
    // Saved rows keyed by row id.
    private readonly Dictionary<int, DataAtt> _savedRows = new();

    /// <summary>
    /// Only stores the template; none of the design state is usable until Init completes.
    /// </summary>
    public ActivityTemplateEdit_VM(ActivityTemplate template)
    {
        this.template = template;
    }

    // False until Init has loaded the design; UpdateTemplate saves nothing while it is false.
    public bool DesignLoaded { get; private set; }
    // Why the design failed to load; null when loaded.
    public string LoadError { get; private set; }

    /// <summary>
    /// Loads the design and rebuilds every snapshot from it; on a failed load it leaves an empty,
    /// unsaveable design.
    /// </summary>
    public async Task Init()
    {
        // System records are fetched before the design load, so they are present even when the
        // load fails.
        template.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(template);

        // A null list signals failure, with loadError explaining why.
        var (daLoaded, loadError) = await Tools.AE.TryGetObjDataAttsAsync(template.id, (int)RelTypes.ActivityTemplate_Attribute, 3);
        if (daLoaded is null)
        {
            // Failed template load: don't Init() tables that would wipe the persisted design on save.
            DesignLoaded = false;
            LoadError = loadError;
            // An empty row list gives the view something to bind to, while DesignLoaded stays
            // false so no save can treat every stored row as deleted.
            template.TemplateAtts = [];
            _savedSectionHeaders.Clear();
            _savedPlacementSlots.Clear();
            _savedSectionExcludeFromPdf.Clear();
            _savedSectionColumns.Clear();
            _savedSetComments.Clear();
            // Also clears the member and row snapshots, because the row list is empty here.
            RememberSavedRows();
            vm_atts = new DataAtts_VM(template.TemplateAtts, template);
            return;
        }

        DesignLoaded = true;
        LoadError = null;
        template.TemplateAtts = daLoaded;

        // Only stored (id > 0) section and set header rows get their system records, and they get
        // them before the snapshot loop below reads their flags.
        List<Obj> linkedAtts = template.TemplateAtts.Where(da => da.C is DataTypes.SectionHeader or DataTypes.SetHeader && da.id > 0).Cast<Obj>().ToList();
        await Tools.AE.GetSystemDataRecsManyAsync(linkedAtts);

        await AttributeSets.FillAsync(GeneralContext.projAE.id, template.TemplateAtts);

        // Resolve each set reference's definition once, cached for the dialog.
        Dictionary<int, AttributeSetDef> setDefs = await AttributeSets.LoadDefsAsync(GeneralContext.projAE.id,
            template.TemplateAtts.Where(da => da.C == DataTypes.SetHeader && da.SetId is > 0).Select(da => da.SetId!.Value));
        SetDefs = setDefs;

        _savedSectionHeaders.Clear();
        _savedPlacementSlots.Clear();
        _savedSectionExcludeFromPdf.Clear();
        _savedSectionColumns.Clear();
        _savedSetComments.Clear();
        foreach (DataAtt da in template.TemplateAtts)
        {
            if (da.C == DataTypes.SetHeader && da.id > 0)
            {
                _savedSectionHeaders[da.id] = da.D ?? "";
                // A slot of zero or below is stored as 1, the same normalisation the save path
                // applies, so an unset slot is not later seen as a change (Slot 0 saves as 1 and
                // compares equal to 1).
                _savedPlacementSlots[da.id] = da.Slot <= 0 ? 1 : da.Slot;
                _savedSetComments[da.id] = da.HasComments();
            }
            else if (da.C == DataTypes.SectionHeader && da.id > 0)
            {
                _savedSectionHeaders[da.id] = da.D ?? "";
                _savedSectionExcludeFromPdf[da.id] = da.IsExcludedFromPdf();
                _savedSectionColumns[da.id] = da.SectionColumns();
            }
        }
        // Rebuilt after the header snapshots so the row snapshot matches the list handed to
        // DataAtts_VM.
        RememberSavedRows();
        vm_atts = new DataAtts_VM(template.TemplateAtts, template);
    }

    // Snapshots the saved rows and each set row's direct members in layout order.
    private void RememberSavedRows()
    {
        // Cleared first so rows dropped since the last snapshot leave no stale entries.
        _savedPlacementMembers.Clear();
        _savedRows.Clear();
        int containerId = 0, setId = 0;
        foreach (DataAtt da in template.TemplateAtts)
        {
            if (da.id > 0)
                _savedRows[da.id] = da;
            if (da.C == DataTypes.SetHeader && da.id > 0)
            {
                (containerId, setId) = (da.id, da.SetId ?? 0);
                _savedPlacementMembers[containerId] = [];
            }
            else if (containerId > 0 && setId > 0 && da.SetId == setId && da.C != DataTypes.SectionHeader && da.id > 0)
                _savedPlacementMembers[containerId].Add(da.id);
            else
                (containerId, setId) = (0, 0);
        }
    }

    /// <summary>
    /// Returns one CapturedLoss per group, keyed by the group's id, which is the set row's id or
    /// the deleted row's own id.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, CapturedLoss>> AssessLossAsync()
    {
        if (!DesignLoaded)
            return new Dictionary<int, CapturedLoss>();
        // Saved rows that the current design would unlink, grouped per deleted set (with its deleted members), per set whose comments were switched off,
        // and per other deleted row that can hold values — each with the captured values it would lose.
        HashSet<int> keptIds = [];
        // Only stored rows can be kept; new rows (id 0) have nothing captured yet.
        foreach (DataAtt da in template.TemplateAtts)
        {
            if (da.id > 0)
                keptIds.Add(da.id);
        }

        // Links are read from the store, not from the snapshot, so rows linked since the last load
        // are also weighed.
        List<Rel> currentRels = await Tools.AE.GetRelMatchesAsync((int)RelTypes.ActivityTemplate_Attribute, rtB: 0, idP: template.id, idC: 0);
        HashSet<int> deletedDirect = TypeDesignLoadRules.RowsToUnlink(currentRels.Select(r => r.idC), keptIds, _savedRows.Keys, DesignLoaded).ToHashSet();

        List<(int groupId, List<int> unlinkedIds, int containerId, string groupName)> groups = [];
        HashSet<int> consumed = [];
        // A deleted set row forms one group together with those of its snapshot members that are
        // also deleted; surviving members are not counted.
        foreach ((int containerId, List<int> members) in _savedPlacementMembers)
        {
            if (!deletedDirect.Contains(containerId))
                continue;
            List<int> memberIds = members.Where(deletedDirect.Contains).ToList();
            consumed.Add(containerId);
            // Consumed ids are not reported a second time as stand-alone rows below.
            consumed.UnionWith(memberIds);
            groups.Add((containerId, memberIds, containerId, _savedRows.GetValueOrDefault(containerId)?.D));
        }

        // A switched-off comments flag loses the notes held on the set row itself.
        foreach (DataAtt header in CommentsSwitchedOffHeaders())
            groups.Add((header.id, [], header.id, header.D));

        // Remaining deleted rows are reported on their own, except section headers and text,
        // hyperlink, attachment and image blocks. A row missing from the snapshot is still
        // reported, with a null name, and containerId 0 means there is no container count.
        foreach (int id in deletedDirect.Where(id => !consumed.Contains(id)))
        {
            DataAtt row = _savedRows.GetValueOrDefault(id);
            if (row is null || (row.C != DataTypes.SectionHeader && row.C != DataTypes.TextBlock && row.C != DataTypes.HyperlinkBlock && row.C != DataTypes.AttachmentBlock && row.C != DataTypes.ImageBlock))
                groups.Add((id, [id], 0, row?.D));
        }

        Dictionary<int, CapturedLoss> result = new();
        if (groups.Count == 0)
            return result;

        // One read covers every member and container id; container id 0 is filtered out, and
        // Distinct avoids counting a row twice.
        Dictionary<int, (int count, HashSet<int> objs)> counts = await CountCapturedValuesByAttAsync(groups.SelectMany(g => g.unlinkedIds.Append(g.containerId)).Where(id => id > 0).Distinct().ToList());
        foreach ((int groupId, List<int> unlinkedIds, int containerId, string groupName) in groups)
        {
            // The true flag marks the group as unreadable rather than as having nothing captured.
            if (counts is null)
            {
                // The activity values couldn't be read: report the group without counts.
                result[groupId] = new CapturedLoss(groupId, 0, 0, [], true, null, groupName);
                continue;
            }
            // Member and container values are summed separately, while objects are merged.
            // Example: members 11 (3 values, objects {100, 101}) and 12 (2, {101}) plus container
            // 10 (1, {102}) give members 5, containerCount 1 and objects {100, 101, 102}.
            int members = 0, containerCount = 0;
            HashSet<int> capturedObjs = new();
            foreach (int memberId in unlinkedIds)
            {
                if (!counts.TryGetValue(memberId, out (int count, HashSet<int> objs) m))
                    continue;
                members += m.count;
                capturedObjs.UnionWith(m.objs);
            }
            if (containerId > 0 && counts.TryGetValue(containerId, out (int count, HashSet<int> objs) c))
            {
                containerCount += c.count;
                capturedObjs.UnionWith(c.objs);
            }
            // Only a single-row group names the affected row; a comments group has no unlinked ids
            // and so gets null.
            string impactAttName = unlinkedIds.Count == 1 ? _savedRows.GetValueOrDefault(unlinkedIds[0])?.D : null;
            result[groupId] = new CapturedLoss(groupId, members, containerCount, [.. capturedObjs], false, impactAttName, groupName);
        }
        return result;
    }

    /// <summary>
    /// The row snapshot is refreshed only after a completed save, so ids created during the save
    /// become part of the next comparison.
    /// </summary>
    public async Task UpdateTemplate()
    {
        if (!DesignLoaded)
        {
            // A notice is shown instead of a save, because the rows in memory do not reflect the
            // stored design.
            Display.Notify("Design not saved", "The design was not loaded, so nothing on the Design tab was saved. Close and try again.", Display2.Category.Error);
            return;
        }
        await UpdateExistingTemplateAsync();
        RememberSavedRows();
    }

    // Saved set rows whose comments flag was on and is now off.
    private List<DataAtt> CommentsSwitchedOffHeaders() =>
        template.TemplateAtts.Where(da => da.C == DataTypes.SetHeader && da.id > 0
                && _savedSetComments.TryGetValue(da.id, out bool was) && was && !da.HasComments()).ToList();

    // Counts the captured values per attribute (value count, distinct objects) across the template's activities.
    // Returns null if the values couldn't be read.
    private async Task<Dictionary<int, (int count, HashSet<int> objs)>> CountCapturedValuesByAttAsync(List<int> attIds)
    {
        // Any exception is turned into null, the same result as a failed batch read, which callers
        // report as unreadable.
        try
        {
            Dictionary<int, (int count, HashSet<int> objs)> byAtt = new();
            if (attIds.Count == 0)
                return byAtt;

            List<int> objIds = [];
            // Collects idP from ActivityRuleset_ActivityTemplate links whose idC is this template,
            // then also collects the ActivityRuleset_ActivityInstance children of each of those.
            foreach (Rel r in await Tools.AE.GetRelMatchesAsync((int)RelTypes.ActivityRuleset_ActivityTemplate, rtB: 0, idP: 0, idC: template.id))
                objIds.Add(r.idP);
            List<int> childObjIds = [];
            foreach (int objId in objIds.Distinct())
                foreach (Rel r in await Tools.AE.GetRelMatchesAsync((int)RelTypes.ActivityRuleset_ActivityInstance, rtB: 0, idP: objId, idC: 0))
                    childObjIds.Add(r.idC);

            List<int> scanIds = objIds.Concat(childObjIds).Distinct().ToList();
            // Read in batches to keep each request bounded.
            const int scanBatch = 500;
            // Example: 1200 ids are read as batches of 500, 500 and 200.
            for (int offset = 0; offset < scanIds.Count; offset += scanBatch)
            {
                List<int> batch = scanIds.Skip(offset).Take(scanBatch).ToList();
                AEToolResult<List<ObjRawValuesResult>> scan = await GeneralContext.Tools.Execute(
                    new GetObjRawValuesManyTool(),
                    new GetObjRawValuesManyInput(batch, attIds, ToolDbTarget.AE));
                // One failed batch discards every count gathered so far.
                if (!scan.Success)
                    return null;
                foreach (ObjRawValuesResult r in scan.Value ?? [])
                    foreach (RawAttValue v in r.Values ?? [])
                        if (!string.IsNullOrWhiteSpace(v.Value))
                        {
                            if (!byAtt.TryGetValue(v.AttId, out (int count, HashSet<int> objs) t))
                                t = (0, new HashSet<int>());
                            t.objs.Add(r.ObjId);
                            // The tuple is written back because it is a value type, while the
                            // HashSet inside it is the same instance carried forward. Count
                            // tallies values, and objs holds the distinct objects.
                            byAtt[v.AttId] = (t.count + 1, t.objs);
                        }
            }
            return byAtt;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the rows in list order, then unlinks what is no longer present, resyncs activities
    /// and finally deletes dropped header objects.
    /// </summary>
    private async Task UpdateExistingTemplateAsync()
    {
        Rel_ActivityTemplate_Attribute templateAttribRel = new() { idP = template.id };

        // Links are read before any writes, so rows created below are never unlinked as strays.
        List<Rel> existingMatches = await Tools.AE.GetRelMatchesAsync(templateAttribRel);

        // processed_da tracks the attribute rows this save kept (created or updated).
        List<int> processed_da = [];

        // row is the 1-based position in the list and becomes each link's sequence, so the stored
        // order follows the edited order.
        int row = 1;
        foreach (DataAtt da in template.TemplateAtts)
        {
            // A new row gets a created object and a link at its position, and its id is copied
            // back so later steps and snapshots refer to the stored row.
            if (da.id == 0)
            {
                Obj d = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)da.A, da.B, (int)da.C, da.D, (int)da.E);
                DataAtt loaded_da = (DataAtt)d;
                await Tools.AE.CreateRelAsync(templateAttribRel.idP, loaded_da.id, templateAttribRel.rtA, 0, 0, row);
                da.id = loaded_da.id;
                if (da.C == DataTypes.SectionHeader)
                {
                    _savedSectionHeaders[da.id] = da.D ?? "";
                }
                if (da.C == DataTypes.SetHeader)
                {
                    // The set link carries the normalised slot, and only a row with a positive
                    // SetId gets one.
                    if (da.SetId is > 0)
                        await Tools.AE.CreateRelAsync(da.id, da.SetId.Value, RelTypes.SetHeader_AttributeSet, 0, 0, da.Slot <= 0 ? 1 : da.Slot);
                    _savedSectionHeaders[da.id] = da.D ?? "";
                    _savedPlacementSlots[da.id] = da.Slot <= 0 ? 1 : da.Slot;
                    bool comments = da.HasComments();
                    // Only a true flag is written for a new set row; a false flag is just recorded
                    // in the snapshot.
                    if (comments)
                        await Tools.AE.SetSystemAttBoolAsync(da.id, SetCommentsAttType, true);
                    _savedSetComments[da.id] = comments;
                }
                switch (da.C)
                {
                    case DataTypes.AttachmentBlock:
                    case DataTypes.ImageBlock:
                        FileAddition fileAddition;
                        // The file payload is either an already-typed FileAddition or text that is
                        // deserialized from JSON.
                        if (da.DataRec.v is FileAddition addition)
                            fileAddition = addition;
                        else
                            fileAddition = JsonConvert.DeserializeObject<FileAddition>(da.DataRec.v.ToString());
                        int newBlobId = await Tools.AE.WriteBlobAsync(fileAddition);
                        Rel_Attribute_BlobFile temprel_attr_blob = new() { idP = loaded_da.id, idC = newBlobId };
                        await Tools.AE.CreateRelAsync(temprel_attr_blob);
                        break;
                    case DataTypes.TextBlock:
                    case DataTypes.HyperlinkBlock:
                    case DataTypes.SectionHeader:
                        // The text is taken from the edited row's first system record. When that
                        // record has no row id yet, the id is taken from the created object's
                        // record, so the write lands on the stored record.
                        if (da.SystemAtts[0].DataRec != null)
                        {
                            DataRec dr = da.SystemAtts[0].DataRec;
                            string s = dr.vString();
                            if (dr.idD == 0)
                            {
                                DataRec dr_loaded = loaded_da.SystemAtts[0].DataRec;
                                dr.idD = dr_loaded.idD;
                            }
                            await Tools.AE.UpdateStringByRowIdAsync(dr.idD, s);
                        }
                        break;
                    default:
                        break;
                }
                // Section defaults (exclude / columns) are written for new section headers.
                if (da.C == DataTypes.SectionHeader)
                {
                    bool excluded = da.IsExcludedFromPdf();
                    if (excluded)
                        await Tools.AE.SetSystemAttBoolAsync(da.id, ExcludeFromPdfAttType, true);
                    _savedSectionExcludeFromPdf[da.id] = excluded;
                    int columns = da.SectionColumns();
                    if (columns != 0)
                        await Tools.AE.SetSystemAttNumericAsync(da.id, SectionColumnsAttType, columns);
                    _savedSectionColumns[da.id] = columns;
                }
            }
            else
            {
                if (da.id > 0)
                {
                    bool textBox = da.C is DataTypes.TextBlock or DataTypes.HyperlinkBlock;
                    if (textBox)
                    {
                        // Text and hyperlink blocks have D and their string record rewritten on
                        // every save, whether or not they changed.
                        await Tools.AE.UpdateObjDAsync(da.id, "", da.D);
                        DataRec dr_existing = da.SystemAtts[0].DataRec;
                        if (dr_existing != null)
                        {
                            var dr_d_updated = dr_existing.vString();
                            await Tools.AE.UpdateStringByRowIdAsync(dr_existing.idD, dr_d_updated);
                        }
                    }
                    // Header text is written only when it differs from the snapshot or has no
                    // snapshot entry yet.
                    if (da.C is DataTypes.SectionHeader or DataTypes.SetHeader && (!_savedSectionHeaders.TryGetValue(da.id, out var savedHeader) || savedHeader != (da.D ?? "")))
                    {
                        await Tools.AE.UpdateObjDAsync(da.id, "", da.D);
                        _savedSectionHeaders[da.id] = da.D ?? "";
                    }
                }
                // A slot change is written only for a set row that already has a slot snapshot.
                if (da.id > 0 && da.C == DataTypes.SetHeader
                    && da.SetId is > 0 && _savedPlacementSlots.TryGetValue(da.id, out int savedSlot))
                {
                    int slot = da.Slot <= 0 ? 1 : da.Slot;
                    if (slot != savedSlot)
                    {
                        await Tools.AE.UpdateRelSeqAsync((int)RelTypes.SetHeader_AttributeSet, da.id, da.SetId.Value, da.Slot <= 0 ? 1 : da.Slot);
                        _savedPlacementSlots[da.id] = slot;
                    }
                }
                if (da.id > 0 && da.C == DataTypes.SectionHeader)
                {
                    bool excluded = da.IsExcludedFromPdf();
                    // A missing snapshot reads as false (and 0 for columns below), so a row
                    // without one writes only non-default values.
                    _savedSectionExcludeFromPdf.TryGetValue(da.id, out bool savedExcluded);
                    if (excluded != savedExcluded)
                    {
                        await Tools.AE.SetSystemAttBoolAsync(da.id, ExcludeFromPdfAttType, excluded);
                        _savedSectionExcludeFromPdf[da.id] = excluded;
                    }
                    int columns = da.SectionColumns();
                    _savedSectionColumns.TryGetValue(da.id, out int savedColumns);
                    if (columns != savedColumns)
                    {
                        await Tools.AE.SetSystemAttNumericAsync(da.id, SectionColumnsAttType, columns);
                        _savedSectionColumns[da.id] = columns;
                    }
                }
                if (da.id > 0 && da.C == DataTypes.SetHeader)
                {
                    bool comments = da.HasComments();
                    _savedSetComments.TryGetValue(da.id, out bool savedComments);
                    if (comments != savedComments)
                    {
                        await Tools.AE.SetSystemAttBoolAsync(da.id, SetCommentsAttType, comments);
                        _savedSetComments[da.id] = comments;
                    }
                }

                // An existing link is only reordered to the current position; a stored row without
                // a link gets a new link.
                bool foundrel = false;
                foreach (Rel rel in existingMatches)
                {
                    if (rel.idC == da.id)
                    {
                        foundrel = true;
                        break;
                    }
                }
                if (foundrel)
                    await Tools.AE.UpdateRelSeqAsync((int)RelTypes.ActivityTemplate_Attribute, template.id, da.id, row);
                else
                    await Tools.AE.CreateRelAsync(template.id, da.id, RelTypes.ActivityTemplate_Attribute, 0, 0, row);
            }
            // New rows are added with their freshly assigned ids, so they count as kept in the
            // unlink step below.
            processed_da.Add(da.id);
            row++;
        }

        // Saved rows no longer in the design are unlinked; dropped section headers and sets are deleted after the resync.
        List<int> droppedHeaders = new();
        if (existingMatches != null)
        {
            // RowsToUnlink receives the linked ids, the ids this save kept, the snapshot ids and
            // the load flag, and returns the link targets to remove.
            HashSet<int> unlink = TypeDesignLoadRules.RowsToUnlink(
                existingMatches.Select(m => m.idC), processed_da, _savedRows.Keys, DesignLoaded).ToHashSet();
            foreach (Rel match in existingMatches)
            {
                if (unlink.Contains(match.idC))
                {
                    await Tools.AE.DeleteRelAsync(GeneralContext.userTelbevex.id, match.id);
                    // Only rows with a header snapshot, meaning section or set headers, are queued
                    // for object deletion; other unlinked rows keep their objects.
                    if (_savedSectionHeaders.ContainsKey(match.idC))
                        droppedHeaders.Add(match.idC);
                }
            }
        }

        await Tools.AE.ResyncActivitiesWithTemplateAsync(template.id);

        // Each dropped header's SetHeader_AttributeSet links are removed before the object itself
        // is deleted.
        foreach (int headerId in droppedHeaders)
        {
            List<Rel> headerCarriers = await Tools.AE.GetRelMatchesAsync((int)RelTypes.SetHeader_AttributeSet, rtB: 0, idP: headerId, idC: 0);
            foreach (Rel carrier in headerCarriers ?? [])
                await Tools.AE.DeleteRelAsync(GeneralContext.userTelbevex.id, carrier.id);
            await Tools.AE.DeleteObjAsync(headerId);
            // Removing every snapshot entry keeps a later save or loss check from treating the
            // deleted header as still saved.
            _savedSectionHeaders.Remove(headerId);
            _savedPlacementSlots.Remove(headerId);
            _savedSectionExcludeFromPdf.Remove(headerId);
            _savedSectionColumns.Remove(headerId);
            _savedSetComments.Remove(headerId);
        }
    }
}
