using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Maps saved ruleset placements to spreadsheet columns.
///
/// Each set of a ruleset becomes a <see cref="SheetFormItem"/> under its section heading.
/// When a saved query names its column placements
/// (<c>QueryAttributeDataAtt.PlacementId</c> / <c>SavedPlacementIds</c>), that plan is rebuilt
/// instead of regrouping by set.
///
/// Reconciling the saved ids to the form happens here, not in the control, so the rule is
/// unit-testable. Faults are collected rather than thrown: a saved query can lag the
/// ruleset, and the control reports the missing columns instead of refusing to open.
/// </summary>
public static class SpreadsheetPlacementRules
{
    /// <summary>
    /// The form's grouping plan: one section per section header, with an item per set
    /// and per loose attribute. Attributes the ruleset does not mark columnable produce
    /// no column.
    /// </summary>
    public static SheetTypeForm BuildForm(
        int rulesetId,
        string name,
        IReadOnlyList<DataAtt> rows,
        IReadOnlyDictionary<int, DataAtt> columnable)
    {
        // A null name becomes empty so the form always has a caption.
        var form = new SheetTypeForm
        {
            RulesetId = rulesetId,
            Name = name ?? ""
        };

        int sectionNo = 0;
        // The key is the ruleset plus the running section number, for example "7:2", so equal
        // titles in one ruleset still get distinct keys.
        string SectionKey()
            => rulesetId + ":" + sectionNo;

        // Rows before the first section header fall into an untitled section; it is dropped below
        // if it ends up with no items.
        var current = new SheetFormSection { Title = null };
        form.Sections.Add(current);

        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            if (row == null) continue;

            // A section header opens a new group; the running number keeps two
            // sections with the same name distinct.
            if (row.C == DataAtt.DataTypes.SectionHeader) {
                sectionNo++;
                current = new SheetFormSection { Title = (row.D ?? "").Trim() };
                form.Sections.Add(current);
                continue;
            }

            // A header is followed by its member attributes as adjacent rows. A set is a
            // column per member; a loose attribute is a column of its own.
            if (row.C == DataAtt.DataTypes.SetHeader)
            {
                var item = new SheetFormItem {
                    RulesetId = rulesetId,
                    PlacementId = row.id,
                    Label = SectionLayoutRules.SetCaption(row),
                    SetName = row.SetName,
                    SectionKey = SectionKey()
                };

                // Consume the set's members here so the outer loop does not see them again as
                // loose attributes; the run stops at the first row that is not a member.
                while (i + 1 < rows.Count && IsMemberOf(rows[i + 1], row.SetId))
                {
                    i++;
                    if (columnable.TryGetValue(rows[i].id, out var mc))
                        item.Fields.Add(mc);
                }

                // A set whose members are none of them columnable produces no item.
                if (item.Fields.Count > 0) current.Items.Add(item);
                continue;
            }

            // Shadow rows and attributes the ruleset does not mark columnable produce no column.
            if (row.IsShadow() || !columnable.TryGetValue(row.id, out var loose)) continue;

            // PlacementId 0 marks a loose attribute rather than a placement.
            var one = new SheetFormItem {
                RulesetId = rulesetId,
                PlacementId = 0,
                Label = loose.D ?? "",
                SectionKey = SectionKey()
            };
            one.Fields.Add(loose);
            current.Items.Add(one);
        }

        // Empty sections are removed, and a form with no sections at all comes back null.
        form.Sections.RemoveAll(s => s.Items.Count == 0);
        return form.Sections.Count > 0 ? form : null;
    }

    /// <summary>
    /// A null or non-positive set id matches nothing, so a set header without one takes no members.
    /// </summary>
    private static bool IsMemberOf(DataAtt row, int? setId)
        => row != null &&
           setId.HasValue && setId.Value > 0 &&
           row.C != DataAtt.DataTypes.SectionHeader && row.C != DataAtt.DataTypes.SetHeader &&
           row.SetId == setId;

    /// <summary>What comes back when the saved columns are laid out against the form.</summary>
    public sealed record Resolved(List<QueryAttributeBase> Columns, int MissingCount);

    /// <summary>
    /// Lays the server's saved columns out in form order — each placement under its
    /// heading. General data columns come first; planned ruleset and world data source
    /// columns follow the placed ones. Saved attribute columns the form no longer has
    /// are counted, never thrown.
    ///
    /// Every carried column keeps the layout it asked for — see
    /// <see cref="SpreadsheetColumnWidthRules.CarryLayout"/>.
    /// </summary>
    public static Resolved ResolveSaved(
        IReadOnlyList<QueryAttributeBase> saved,
        IReadOnlyList<SheetTypeForm> forms)
    {
        // Nothing saved lays out nothing; with no form to place against, the saved columns are
        // returned as they are and none are counted missing.
        if (saved == null || saved.Count == 0) return new Resolved(new(), 0);
        if (forms == null || forms.Count == 0) return new Resolved(saved.ToList(), 0);

        var items = forms.SelectMany(f => f.Items).ToList();

        // Index the form: item per placement, and which placements hold an attribute.
        var item = new Dictionary<int, SheetFormItem>();
        // One attribute can sit in several sets, so each attribute id maps to every placement that
        // holds it.
        var holders = new Dictionary<int, List<SheetFormItem>>();
        var columnableIds = new HashSet<int>();
        foreach (var it in items)
        {
            if (!it.IsPlacement) {
                foreach (var f in it.Fields) columnableIds.Add(f.id);
                continue;
            }

            // Only placement items are indexed by placement id; loose items only mark their
            // attributes as columnable.
            item[it.PlacementId] = it;
            foreach (var f in it.Fields)
            {
                if (!holders.TryGetValue(f.id, out var list))
                    holders[f.id] = list = new List<SheetFormItem>();
                list.Add(it);
            }
        }

        var ordered = new HashSet<int>();
        var pickedLoose = new HashSet<int>();
        var missing = new HashSet<int>();
        var byUid = new Dictionary<int, QueryAttributeDataAtt>();

        var general = new List<QueryAttributeBase>();
        var planned = new List<QueryAttributeBase>();
        var world = new List<QueryAttributeBase>();

        foreach (var column in saved)
        {
            if (column is not QueryAttributeDataAtt ai) {
                switch (column.colType)
                {
                    case QueryColumn.ColTypes.GeneralData: general.Add(column); break;
                    case QueryColumn.ColTypes.PlannedRuleset: planned.Add(column); break;
                    case QueryColumn.ColTypes.WorldDataSource: world.Add(column); break;
                }
                continue;
            }

            var id = ai.UniqueId;
            // The first saved column per attribute supplies the layout carried onto the rebuilt
            // columns.
            byUid.TryAdd(id, ai);

            // SavedPlacementIds wins over PlacementId; a column with neither has no ids and falls
            // through to the fallbacks below.
            var ids = ai.SavedPlacementIds ?? (ai.PlacementId > 0 ? new List<int> { ai.PlacementId } : new List<int>());
            bool placed = false;

            foreach (var pid in ids)
            {
                if (pid == 0)
                {
                    // A no-placement column is a loose attribute.
                    if (columnableIds.Contains(id))
                    {
                        pickedLoose.Add(id);
                        placed = true;
                    }
                    continue;
                }

                // A saved placement id only counts if the form still has that placement and it
                // still holds this attribute.
                if (pid < 0 || !item.TryGetValue(pid, out var it)) continue;
                if (!it.Fields.Any(f => f.id == id)) continue;

                ordered.Add(pid);
                placed = true;
            }

            // When no saved placement matches, the attribute is shown under every placement that
            // now holds it, so a moved column is still found.
            if (!placed && holders.TryGetValue(id, out var held))
            {
                foreach (var h in held) ordered.Add(h.PlacementId);
                placed = true;
            }

            // The last fallback is a loose column; an attribute that fits nowhere is counted
            // missing once, however many times it was saved.
            if (!placed && columnableIds.Contains(id))
            {
                pickedLoose.Add(id);
                placed = true;
            }

            if (!placed) missing.Add(id);
        }

        // Form order, each placement under its heading; a loose attribute is added once.
        // Different placements of one attribute each keep their own columns.
        var columns = new List<QueryAttributeBase>(general);
        var looseDone = new HashSet<int>();
        foreach (var it in items)
        {
            // A loose item is wanted only while one of its picked attributes has not yet been
            // emitted.
            bool want = it.IsPlacement ? ordered.Contains(it.PlacementId)
                                       : it.Fields.Any(f => pickedLoose.Contains(f.id) && !looseDone.Contains(f.id));
            if (!want) continue;

            foreach (QueryAttributeDataAtt f in it.Columns())
            {
                // Loose columns are de-duplicated across items; placement columns are not, so one
                // attribute can appear under several headings.
                if (!it.IsPlacement && !looseDone.Add(f.UniqueId)) continue;
                if (byUid.TryGetValue(f.UniqueId, out var got))
                    SpreadsheetColumnWidthRules.CarryLayout(got, f);

                columns.Add(f);
            }
        }

        // Planned ruleset and world data source columns always follow the placed ones; other
        // non-attribute column types are dropped.
        columns.AddRange(planned);
        columns.AddRange(world);

        return new Resolved(columns, missing.Count);
    }

    /// <summary>
    /// Merges the report menu's copies of one spreadsheet into one column set.
    ///
    /// Keep one column per attribute and record every placement it holds in
    /// <c>SavedPlacementIds</c>, so <see cref="ResolveSaved"/> can lay it out under each
    /// heading.
    /// </summary>
    public static List<QueryAttributeBase> MergeForReport(
        IReadOnlyList<QueryAttributeBase> columns)
    {
        var merged = new List<QueryAttributeBase>();
        var byUid = new Dictionary<int, QueryAttributeDataAtt>();

        foreach (var col in columns ?? Array.Empty<QueryAttributeBase>())
        {
            if (col is not QueryAttributeDataAtt ai) { merged.Add(col); continue; }

            if (!byUid.TryGetValue(ai.UniqueId, out var first))
            {
                // The first copy of an attribute sets width and sort; later copies only add their
                // placement ids.
                first = new QueryAttributeDataAtt(ai.da)
                {
                    Width          = ai.Width,
                    WidthIsChosen  = ai.WidthIsChosen,
                    Sort_dir       = ai.Sort_dir,
                    Sort_index     = ai.Sort_index,
                    SavedPlacementIds = new List<int>()
                };
                byUid[ai.UniqueId] = first;
                merged.Add(first);
            }

            // With no list, the single PlacementId is used, and a negative one is treated as loose
            // (0).
            var ids = ai.SavedPlacementIds ?? new List<int> { Math.Max(0, ai.PlacementId) };
            foreach (var pid in ids)
                if (!first.SavedPlacementIds.Contains(pid)) first.SavedPlacementIds.Add(pid);
        }

        // A lone loose placement needs no list.
        foreach (var first in byUid.Values)
        {
            var ids = first.SavedPlacementIds;
            // A list holding only 0 is cleared back to null, so a loose-only column is saved as a
            // plain column.
            if (ids is { Count: 1 } && ids[0] == 0) first.SavedPlacementIds = null;
        }

        return merged;
    }

    /// <summary>
    /// Column ranges that share a placement, for the bands drawn under the headings.
    /// </summary>
    public static List<SheetBand> Bands(IReadOnlyList<QueryAttributeBase> columns)
    {
        // A section break opens a band.
        var breaks = new HashSet<int>(SectionStarts(columns));

        var bands = new List<SheetBand>();
        for (int i = 0; i < columns.Count; i++)
        {
            // Loose and non-attribute columns get no band.
            if (columns[i] is not QueryAttributeDataAtt ai || ai.PlacementId <= 0) continue;

            int span = 1;
            // A band spans the run of adjacent columns with the same placement id; the same
            // placement further on starts a new band.
            while (i + span < columns.Count
                && columns[i + span] is QueryAttributeDataAtt next
                && next.PlacementId == ai.PlacementId)
                span++;

            bands.Add(new SheetBand(i, span, ai.PlacementLabel ?? "", ai.SetName, ai.PlacementId) {
                StartsSection = breaks.Contains(i)
            });
            // Skip past the band so its columns are not banded again.
            i += span - 1;
        }
        return bands;
    }

    /// <summary>
    /// The index of each column that opens a new section — the divider drawn above it.
    /// The first column never has one.
    /// </summary>
    public static List<int> SectionStarts(IReadOnlyList<QueryAttributeBase> columns)
    {
        var starts = new List<int>();
        for (int i = 1; i < columns.Count; i++)
        {
            // A column without a section key, or next to one without, never marks a section start.
            if (columns[i] is not QueryAttributeDataAtt cur || string.IsNullOrEmpty(cur.SectionKey)) continue;
            if (columns[i - 1] is not QueryAttributeDataAtt prev || string.IsNullOrEmpty(prev.SectionKey)) continue;
            if (cur.SectionKey != prev.SectionKey) starts.Add(i);
        }
        return starts;
    }

    /// <summary>
    /// How wide a column needs to be to show its whole header and its whole content.
    /// Current width is deliberately not an input: it has no lower bound, so a column
    /// squeezed down to nothing would otherwise claim to need nothing. The floor keeps a
    /// narrow column readable.
    /// </summary>
    /// <param name="headerTextWidth">The measured width of the header text, not the edit box.</param>
    /// <param name="widestValue">The widest content measured, or <c>0</c> if there is none.</param>
    public static double ColumnWidth(
        double headerTextWidth, double headerPadding,
        double widestValue, double valuePadding,
        double minWidth)
    {
        // With no content measured, only the header and the floor count.
        double fitted = widestValue > 0 ? widestValue + valuePadding : 0;
        return Math.Max(Math.Max(headerTextWidth + headerPadding, fitted), minWidth);
    }

    /// <summary>
    /// Report text for saved columns the current ruleset no longer has.
    /// </summary>
    public static string MissingColumnsMessage(int count)
        => count switch
        {
            <= 0 => null,
            1 => "1 saved column no longer exists and was left out.",
            _ => count + " saved columns no longer exist and were left out."
        };
}
