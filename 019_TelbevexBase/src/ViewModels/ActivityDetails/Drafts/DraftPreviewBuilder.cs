using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

/// <summary>
/// Produces the honest preview that makes an unsaved draft trustworthy to a careless user
/// (spec §4.4, §11.2). Builds on the shipped ActivityDraftRules; owns the formatting and
/// cut decisions the lens should not make.
/// </summary>
public static class DraftPreviewBuilder
{
   /// <summary>Show inline when the drafted answers number at most this (Appendix B.3).</summary>
   public const int InlineLimit = 3;

   /// <summary>Builds the preview of a draft against the form as it stands now.</summary>
   public static DraftPreview Build(
      ActivityDraft draft, DraftOpenContext ctx,
      CultureInfo culture = null
   )
   {
      // Formatting follows the caller's culture unless one is passed, so day and month names in
      // the preview come from the current culture by default.
      culture ??= CultureInfo.CurrentCulture;

      // Keeps only the first field per AttId, so a duplicated id in the form never makes
      // ToDictionary throw. The later byId lookup assumes every restored field id is present here.
      var byId = ctx.Form
         .GroupBy(f => f.AttId)
         .ToDictionary(g => g.Key, g => g.First());

      var savedSince = ActivityDraftRules.IsSavedSince(draft, ctx);

      // The drafted fields only (FieldsToRestore skips dropped ids) — joined to their
      // form counterpart for the label, the saved value, and the ordering.
      var rows = ActivityDraftRules.FieldsToRestore(draft, ctx.Form)
         .Select(f => new { Draft = f, Form = byId[f.AttId] })
         .Select(x =>
         {
            // The full saved and draft texts are kept alongside their cut forms, so "see all" can
            // show the uncut value.
            var saved = DisplayText(x.Form.Type, x.Form.SavedWire, culture);
            var (savedShort, savedCut) = Cut(saved);
            var (draftShort, draftCut) = Cut(DisplayText(x.Form.Type, x.Draft.DraftValue, culture));
            return new
            {
               X = x.Form,
               Row = new DraftPreviewRow(
                  x.Form.AttId,
                  x.Form.Label,
                  saved,
                  savedShort,
                  savedCut,
                  DisplayText(x.Form.Type, x.Draft.DraftValue, culture),
                  draftShort,
                  draftCut,
                  ActivityDraftRules.IsChangedSince(x.Draft, x.Form, ctx.IsOnline)
               )
            };
         })
         .OrderBy(x => x.X.SectionOrder)
         .ThenBy(x => x.X.RowOrder)
         .ToList();

      // Shape B's leading group, then one per section in form order. A group with no rows
      // is not rendered at all — an empty collapsible group is clutter, not information.
      var groups = new List<DraftPreviewGroup>();

      // A changed-since row appears only in this leading group, never also in its section group,
      // so every row is shown exactly once.
      var changedSince = rows.Where(r => r.Row.ChangedSince).Select(r => r.Row).ToList();
      if (changedSince.Count > 0)
      {
         groups.Add(new DraftPreviewGroup(
            "Changed since your draft",
            true,
            changedSince));
      }

      // Grouping on both order and title means two sections that share an order but differ in
      // title become separate groups. The rows' order within each group is kept from the earlier
      // sort.
      foreach (var section in rows
         .Where(r => !r.Row.ChangedSince)
         .GroupBy(r => (r.X.SectionOrder, r.X.SectionTitle))
         .OrderBy(g => g.Key.SectionOrder))
      {
         // A null section title becomes "", matching the untitled-section heading.
         groups.Add(new DraftPreviewGroup(
            section.Key.SectionTitle ?? string.Empty,
            false,
            section.Select(r => r.Row).ToList()));
      }

      // This counts the sections of all rows, including changed-since ones, so the headline can
      // name a section that has no group of its own.
      var sectionCount = rows.Select(r => r.X.SectionOrder).Distinct().Count();

      return new DraftPreview(
         rows.Count,
         sectionCount,
         rows.Count <= InlineLimit,
         savedSince,
         changedSince.Count,
         ActivityDraftRules.DroppedCount(draft, ctx.Form),
         groups);
   }

   /// <summary>
   /// A value exactly as the form would hold it: booleans to Yes/No, date day-numbers to a
   /// date, blank as "(empty)". Single-sourced here so the preview can never drift out of
   /// step with the form it previews.
   /// </summary>
   public static string DisplayText(DataAtt.DataTypes type, string wire, CultureInfo culture = null)
   {
      culture ??= CultureInfo.CurrentCulture;
      var value = wire ?? string.Empty;

      // Booleans are checked before the blank test, so a blank boolean also shows "(empty)" and
      // never "No".
      if (type == DataAtt.DataTypes.Boolean)
         return string.IsNullOrWhiteSpace(value)
            ? "(empty)"
            : UnsavedFieldRules.IsTicked(value)
               ? "Yes"
               : "No";

      if (string.IsNullOrWhiteSpace(value))
         return "(empty)";

      if (type == DataAtt.DataTypes.Date
         && UnsavedFieldRules.DayNumber(value) is { } day)
      {
         // The day number counts days from 0001-01-01. For example, day 1 gives 2 January 0001. A
         // day number outside DateTime's range throws here.
         return new DateTime(day * TimeSpan.TicksPerDay)
            .ToString("dddd, d MMMM yyyy", culture);
      }

      return value;
   }

   /// <summary>
   /// Length AND line cut (Appendix B.2). Length alone is not the whole rule — a
   /// three-line Short Description buries everything after it.
   /// </summary>
   public const int CutLength = 120;

   public static (string Text, bool IsCut) Cut(string value)
   {
      var text = value ?? string.Empty;
      var cut = false;

      // Line endings are normalised first so that "\r\n" and "\n" text are cut the same way. Only
      // the first two lines survive.
      var lines = text.Replace("\r\n", "\n").Split('\n');
      if (lines.Length > 2)
      {
         text = lines[0] + "\n" + lines[1];
         cut = true;
      }

      if (text.Length > CutLength)
      {
         // Break on a word boundary where one is reasonably near.
         var space = text.LastIndexOf(' ', CutLength);
         // The cut falls on a space only when that space is past index 60. Otherwise it cuts hard
         // at 120, so a single long word cannot shrink the text to a stub.
         text = text[..(space > 60 ? space : CutLength)];
         cut = true;
      }

      // Trailing spaces are trimmed before the ellipsis, so a word-boundary cut never shows " …".
      // Text that was not cut is returned unchanged.
      return cut
         ? (text.TrimEnd() + "…", true)
         : (text, false);
   }
}
