using System.Collections.Generic;
using System.Linq;

using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;
using Telbevex.UI.Core.ActivityDetails.Data;

namespace Telbevex.UI.Core.ActivityDetails.Drafts;

/// <summary>Reads and applies the fields of the activity form as a draft sees them.</summary>
/// <remarks>
///     <para>
///         The single place that knows the shape of the fields. Every platform's save, restore
///         and "your saved changes conflict" check go through here rather than each walking the
///         sections again: two copies of that walk would name the same field two different ways.
///     </para>
///     <para>
///         Static: it is a pure projection of the sections, and every caller already holds the sections.
///     </para>
/// </remarks>
public static class ActivityDraftForm
{
    /// <summary>Every editable field, in the order the user reads them.</summary>
    public static IReadOnlyList<(DataPanelRow_VM row, DraftFormField field)> Read(ActivityDataSections_VM? sections)
    {
        // Always a fresh list, never null, so callers can count or enumerate without a null check.
        var result = new List<(DataPanelRow_VM, DraftFormField)>();
        // A missing form reads as no fields, which makes every count, change list and restore
        // below come out empty or zero.
        if (sections == null) return result;

        // Section and row positions are 1-based and count every row, skipped ones included, so a
        // field keeps its position when a neighbour holds no value.
        var sectionIndex = 0;
        foreach (var section in sections.SectionsAfterStep1Split)
        {
            sectionIndex++;
            var rowIndex = 0;
            foreach (var row in section.Rows)
            {
                rowIndex++;
                var cell = row.cell;
                // Full-width rows and rows without a record or attribute have no value a draft
                // could hold.
                if (cell == null || cell.dr == null || cell.da == null) continue;

                // Some rows are editable in fact and still hold no data. The rules say which, and hold nothing back.
                if (!UnsavedFieldRules.HoldsValue(cell.dr.dt)) continue;

                // Falls back from the row label to the cell header, then to the attribute's D, so
                // a hidden or compact label still gives the field a name.
                var name = row.label_text ?? cell.header_text ?? cell.da.D ?? string.Empty;
                result.Add((row, new DraftFormField(
                    cell.da.id,
                    cell.dr.dt,
                    name,
                    section.Header ?? string.Empty,
                    sectionIndex,
                    rowIndex,
                    cell.SavedWireValue(),
                    cell.CurrentWireValue())));
            }
        }

        return result;
    }

    /// <summary>The same fields, without the rows - which is all a draft needs.</summary>
    public static IReadOnlyList<DraftFormField> Fields(ActivityDataSections_VM? sections)
        => Read(sections).Select(x => x.field).ToList();

    /// <summary>How many fields have an unsaved change.</summary>
    public static int UnsavedCount(ActivityDataSections_VM? sections)
        => Read(sections).Count(x => x.row.cell.IsUnsavedChange());

    /// <summary>The changes themselves - what "just keep mine" must push.</summary>
    public static List<Tuple2_IntString> UnsavedChanges(ActivityDataSections_VM? sections)
        => Read(sections).Where(x => x.row.cell.IsUnsavedChange()).Select(x => x.row.cell.GetDataChange()).ToList();

    /// <summary>Puts the marks where the changes are, and nowhere else.</summary>
    /// <remarks>
    ///     The whole active form is re-read for marks, and a mark whose change is gone is cleared.
    /// </remarks>
    public static int RefreshMarks(ActivityDataSections_VM? sections, bool enabled)
    {
        // A missing form has nothing to mark.
        if (sections == null) return 0;

        var marked = 0;
        foreach (var section in sections.SectionsAfterStep1Split)
        {
            foreach (var row in section.Rows)
            {
                // Walks every row, not only those Read returns, so a mark left on a row that no
                // longer holds a value is cleared too.
                if (row.RefreshUnsavedMark(enabled)) marked++;
            }
        }
        return marked;
    }

    /// <summary>
    ///     Puts the saved values back into the form, and says how many fields that fitted.
    /// </summary>
    /// <remarks>
    ///     Rows are matched by attribute id, never by position: the form may have been reordered,
    ///     extended, or lost an attribute since the draft was taken, and a positional match would
    ///     then restore the wrong value into the wrong field without ever noticing.
    /// </remarks>
    public static int Apply(ActivityDataSections_VM? sections, IEnumerable<ActivityDraftField> fields)
    {
        // If two rows share an attribute id, only the first in reading order receives the value.
        var byAttId = Read(sections)
            .GroupBy(x => x.field.AttId)
            .ToDictionary(g => g.Key, g => g.First().row);

        var restored = 0;
        foreach (var field in fields)
        {
            // A draft field whose attribute is gone from the form is skipped and not counted.
            if (!byAttId.TryGetValue(field.AttId, out var row)) continue;
            var cell = row.cell;
            if (cell == null) continue;
            cell.ApplyDraftValue(field.DraftValue);
            restored++;
        }
        // Counts applied values only, so a result lower than the draft's field count means part of
        // the draft no longer fits the form.
        return restored;
    }
}
