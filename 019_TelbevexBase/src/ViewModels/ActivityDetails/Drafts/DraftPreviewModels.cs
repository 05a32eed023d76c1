using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>
/// One field row in the re-open preview. `SavedNow` and `Draft` are the already-formatted,
/// already-cut display strings — the lens renders them verbatim. The `*Short` pair is the
/// inline-sized version; `*IsCut` says whether to offer a "see all" affordance.
/// </summary>
public sealed record DraftPreviewRow(
   int AttId,
   string Label,
   string SavedNow,
   string SavedNowShort,
   bool SavedNowIsCut,
   string Draft,
   string DraftShort,
   bool DraftIsCut,
   bool ChangedSince
);

/// <summary>
/// A section of rows. `Title` is the section's own heading ("" when the form has one
/// untitled section); `IsChangedSince` is the leading conflict group added by Shape B.
/// </summary>
public sealed record DraftPreviewGroup(
   string Title,
   bool IsChangedSince,
   IReadOnlyList<DraftPreviewRow> Rows
)
{
   /// <summary>
   /// Count is the number of rows in this group only.
   /// </summary>
   public int Count => Rows.Count;
}

/// <summary>
/// Everything the re-open banner needs, computed once at open (spec Appendix A.3).
/// </summary>
public sealed record DraftPreview(
   /// <summary>How many fields have a draft value at all.</summary>
   int ChangeCount,
   /// <summary>Sections the rows span — the headline is 'in N sections'.</summary>
   int SectionCount,
   /// <summary>&lt;= 3 changes: inline disclosure; more: banner + preview page.</summary>
   bool ShowInline,
   /// <summary>Shape B (A.4).</summary>
   bool SavedSince,
   /// <summary>Rows in the "Changed since your draft" group.</summary>
   int ChangedSinceCount,
   /// <summary>Drafted field ids the form no longer has (A.5).</summary>
   int DroppedCount,
   /// <summary>"Changed since your draft" first, then one group per section that has rows.</summary>
   IReadOnlyList<DraftPreviewGroup> Groups
)
{
   /// <summary>
   /// Every row across the groups, in display order.
   /// </summary>
   public IEnumerable<DraftPreviewRow> AllRows => Groups.SelectMany(g => g.Rows);
}
