using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.Base.Business;

/// <summary>
/// Pure rules behind the spreadsheet import (paste or file): how columns map to
/// the type's attributes, and what each data row turns into before anything is
/// sent to the server.
///
/// Dates travel as ticks, numbers in the current culture, booleans as 1 or 0
/// and picklists as their matching value. The client checks enough to tell the
/// user which row and column is wrong.
/// </summary>
public static class SpreadsheetImportRules
{
    // The longest description a row may carry.
    public const int MaxDescriptionLength = 50;

    // How many activities go to the server in one request.
    public const int BatchSize = 50;

    public const string DescriptionLabel = "Description";
    public const string NotImportedLabel = "Not imported";
    public const string DefaultsLead = "Each activity is raised the way the Raise window is set now: ";

    public static readonly IReadOnlyList<string> DescriptionHeaders =
        ["Description", "Activity", "Name"];

    /// <summary>
    /// Description headers are kept in normalised form so that the lookup in MapColumns ignores
    /// case and spacing.
    /// </summary>
    private static readonly HashSet<string> DescriptionKeys = new(
        DescriptionHeaders.Select(NormaliseHeader));

    // ISO 8601 forms are read in the invariant culture; anything else goes
    // through the user's culture.
    private static readonly string[] IsoDateFormats =
        ["yyyy-MM-dd", "yyyy-M-d", "yyyy/MM/dd", "yyyy/M/d",
         "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm"];

    /// <summary>
    /// What the activity's defaults are going to be, named for the page. Used
    /// for the Defaults summary line.
    /// </summary>
    public sealed record RaiseDefaults(
        string StateName,                  // The name of the start state
        string ExecutionTeam,              // The execution team's name - empty if none
        int TeamMembers,                   // Members of the team
        int Files,                         // Files attached
        int CopiedIn,                      // People the activity is copied (subscribed) to
        bool HasComment);                  // A comment is written in the Comment box

    /// <summary>
    /// The defaults as one line, e.g. "Planned, assigned to Field team, no
    /// files, no one copied in": the start state first, then who it is
    /// assigned to, the files, the copies and whether there is a comment.
    /// </summary>
    public static string DefaultsText(RaiseDefaults d)
    {
        var lead = new List<string> { d.StateName };
        // A named execution team wins over a member count. The count is used only when no team
        // name is given.
        if (!string.IsNullOrWhiteSpace(d.ExecutionTeam))
            lead.Add("assigned to " + d.ExecutionTeam);
        else if (d.TeamMembers > 0)
            lead.Add(d.TeamMembers == 1
                ? "assigned to 1 team member"
                : $"assigned to {d.TeamMembers} team members");
        else
            lead.Add("assigned to no one");

        // Counts of 0 and 1 get their own wording; anything else, negatives included, uses the
        // plural form.
        lead.Add(d.Files switch { 0 => "no files", 1 => "1 file attached", _ => $"{d.Files} files attached" });
        lead.Add(d.CopiedIn switch { 0 => "no one copied in", 1 => "1 person copied in", _ => $"{d.CopiedIn} people copied in" });
        if (d.HasComment)
            lead.Add("with a comment");

        return string.Join(", ", lead);
    }

    /// <summary>
    /// The start state's name from its value: 'Planned' for a created
    /// activity, 'In Progress' once it is allocated or assigned.
    /// </summary>
    public static string StateWord(ActivityInstance.State state) =>
        state switch
        {
            ActivityInstance.State.PC_Created => "Planned",
            ActivityInstance.State.TL_AssignedTo_TM => "In Progress",
            ActivityInstance.State.PC_AllocatedTo_TL => "In Progress",
            _ => state.ToString()
        };

    /// <summary>
    /// The Raise button's number, in words: 0 "Raise activities", 1 "Raise 1
    /// activity", more "Raise N activities".
    /// </summary>
    public static string RaiseButtonText(int toRaise) =>
        toRaise switch
        {
            0 => "Raise activities",
            1 => "Raise 1 activity",
            _ => $"Raise {toRaise} activities"
        };

    /// <summary>
    /// Splits the ready rows into the batches that go to the server one at a
    /// time (50 by default).
    /// </summary>
    public static List<List<T>> Batches<T>(IReadOnlyList<T> items, int size = BatchSize)
    {
        // A size below 1 is raised to 1. Otherwise the loop step would be zero or negative and the
        // loop would never end.
        if (size < 1) size = 1;
        var batches = new List<List<T>>();
        // For example, 120 items with size 50 give batches of 50, 50 and 20. An empty list gives
        // no batches.
        for (var start = 0; start < items.Count; start += size)
            batches.Add(items.Skip(start).Take(size).ToList());
        return batches;
    }

    /// <summary>
    /// The Raise button while the batches go out: how many of the ready
    /// rows have been sent so far.
    /// </summary>
    public static string ProgressText(int upTo, int total) =>
        $"Raising {upTo} of {total}...";

    /// <summary>
    /// The activity ids the server returned, paired with the rows that were
    /// sent, in order: each row with its activity id and its description.
    /// </summary>
    public static List<RaisedRow> PairResults(IReadOnlyList<RowResult> sent, IReadOnlyList<int>? ids)
    {
        var results = new List<RaisedRow>();
        if (ids == null)
            return results;
        // Rows and ids are paired by position up to the shorter list. Rows beyond the returned ids
        // get no result. A null id list means nothing was confirmed.
        for (var i = 0; i < sent.Count && i < ids.Count; i++)
            results.Add(new RaisedRow(sent[i].SheetRow, ids[i], sent[i].Description));
        return results;
    }

    /// <summary>
    /// "12 activities raised in 1.4 seconds." Sub 0.1 seconds reads as 0.1.
    /// </summary>
    public static string ResultText(int raised, TimeSpan elapsed)
    {
        if (raised == 0)
            return "No activities were raised.";
        // For example, 0.04 s reads "0.1", 1.44 s reads "1.4" and 12.6 s reads "13". One decimal
        // is shown only under 10 seconds.
        var seconds = elapsed.TotalSeconds < 0.1
            ? "0.1"
            : elapsed.TotalSeconds.ToString(elapsed.TotalSeconds < 10 ? "0.0" : "0", CultureInfo.InvariantCulture);
        return $"{raised} {(raised == 1 ? "activity" : "activities")} raised in {seconds} seconds.";
    }

    /// <summary>
    /// What the rows left behind were left for, each reason once - "Rows 13-15
    /// were not raised (unticked). Row 3 was not raised (it has a problem)." -
    /// or "" when nothing was left behind.
    /// </summary>
    public static string LeftOutText(IEnumerable<int> untickedRows, IEnumerable<int> problemRows)
    {
        // Rows are de-duplicated and sorted before counting, so the singular wording follows the
        // distinct count.
        var unticked = untickedRows.Distinct().OrderBy(r => r).ToList();
        var problems = problemRows.Distinct().OrderBy(r => r).ToList();
        var sentences = new List<string>();
        if (unticked.Count > 0)
            sentences.Add(unticked.Count == 1
                ? $"Row {unticked[0]} was not raised (unticked)"
                : $"Rows {RowList(unticked)} were not raised (unticked)");
        if (problems.Count > 0)
            sentences.Add(problems.Count == 1
                ? $"Row {problems[0]} was not raised (it has a problem)"
                : $"Rows {RowList(problems)} were not raised (they have problems)");
        // A closing hint is added only when at least one sentence is present; with nothing left
        // out the result is "".
        return sentences.Count == 0
            ? ""
            : string.Join(". ", sentences) + ". Paste again to raise more.";
    }

    /// <summary>The raised rows as tab-separated text: sheet row, activity id and name, under a heading line.</summary>
    public static string ResultTsv(IEnumerable<RaisedRow> rows)
    {
        var lines = new List<string> { "Row\tActivity\tName" };
        lines.AddRange(rows.Select(r => $"{r.SheetRow}\t{r.ActivityId}\t{r.Name}"));
        return string.Join("\r\n", lines);
    }

    /// <summary>
    /// What went wrong when the server stopped confirming: how much was raised
    /// before, and which sheet rows are still to raise.
    /// </summary>
    public static string StoppedText(int raised, IEnumerable<int> notRaisedRows)
    {
        var notRaised = notRaisedRows.ToList();
        var raisedText = raised switch
        {
            0 => "No activities were raised: the server did not confirm the raise.",
            1 => "1 activity was raised, then the server did not confirm the next batch.",
            _ => $"{raised} activities were raised, then the server did not confirm the next batch."
        };
        // The row list is left off entirely when there are no rows left to raise.
        return notRaised.Count == 0
            ? raisedText
            : $"{raisedText} {(notRaised.Count == 1 ? "Row" : "Rows")} not raised: {RowList(notRaised)}.";
    }

    /// <summary>Sheet rows in order, each once, runs written as ranges: "3, 4, 7-10".</summary>
    public static string RowList(IEnumerable<int> rows)
    {
        // Duplicates and order in the input do not matter; each row appears once, in ascending
        // order.
        var sorted = rows.Distinct().OrderBy(r => r).ToList();
        var parts = new List<string>();
        for (var i = 0; i < sorted.Count; i++)
        {
            var first = sorted[i];
            // Consecutive numbers are folded into one run. A run of two is written as a pair, not
            // a range: {3, 4, 7, 8, 9, 10} gives "3, 4, 7-10".
            while (i + 1 < sorted.Count && sorted[i + 1] == sorted[i] + 1)
                i++;
            var last = sorted[i];
            parts.Add(last == first
                ? first.ToString(CultureInfo.InvariantCulture)
                : last == first + 1 ? $"{first}, {last}" : $"{first}-{last}");
        }
        return string.Join(", ", parts);
    }

    public enum ColumnKind { Ignored, Description, Attribute }

    /// <summary>
    /// A user-type attribute as the import needs it: the definition's id, name
    /// and type, plus the picklist values when there are any. Built from the
    /// activity type's DataAtt list; only the importable types are kept
    /// (<see cref="IsImportable"/>).
    /// </summary>
    public sealed record ImportAttribute(
        int Id,
        string Name,
        DataAtt.DataTypes Type,
        IReadOnlyList<string>? PickListValues = null);

    /// <summary>The list of the import's target boxes, 'Description' first, then each of the type's own, then 'Not imported'.</summary>
    public static List<ColumnChoice> Choices(IReadOnlyList<ImportAttribute> atts)
    {
        var choices = new List<ColumnChoice>
        {
            new(ColumnKind.Description, null, DescriptionLabel)
        };
        choices.AddRange(atts.Select(a => new ColumnChoice(ColumnKind.Attribute, a, a.Name)));
        choices.Add(new ColumnChoice(ColumnKind.Ignored, null, NotImportedLabel));
        return choices;
    }

    /// <summary>The template's header row: 'Description' first, then each attribute's name.</summary>
    public static List<string> TemplateHeaders(IReadOnlyList<ImportAttribute> atts)
    {
        var headers = new List<string> { DescriptionLabel };
        headers.AddRange(atts.Select(a => a.Name));
        return headers;
    }

    /// <summary>What the template says a column expects: a date, a number, Yes or No, one of the list values, or text.</summary>
    public static string TemplateHint(ImportAttribute att) =>
        att.Type switch
        {
            DataAtt.DataTypes.Date => "a date",
            DataAtt.DataTypes.Numeric or DataAtt.DataTypes.Currency => "a number",
            DataAtt.DataTypes.Boolean => "Yes or No",
            DataAtt.DataTypes.PickList when att.PickListValues is { Count: > 0 } =>
                "one of: " + string.Join(", ", att.PickListValues.Where(v => !string.IsNullOrWhiteSpace(v))),
            _ => "text"
        };

    /// <summary>"Import [type].xlsx", with the characters a file name can't hold left out.</summary>
    public static string TemplateFileName(string? typeName)
    {
        // Characters that Windows file names cannot hold are removed before trimming. A name that
        // ends up empty falls back to "activities".
        var name = new string((typeName ?? "").Where(ch => !"\\/:*?\"<>|".Contains(ch)).ToArray()).Trim();
        if (name.Length == 0)
            name = "activities";
        return "Import " + name + ".xlsx";
    }

    /// <summary>The importable, named attributes of a type's definitions, with picklist values where the type has them.</summary>
    public static List<ImportAttribute> FromTemplate(IEnumerable<DataAtt>? atts)
    {
        var result = new List<ImportAttribute>();
        if (atts == null)
            return result;
        foreach (var att in atts)
        {
            // Attributes with a blank name are left out, because a column could never be matched
            // to them by header.
            if (att != null && IsImportable(att.C) && !string.IsNullOrWhiteSpace(att.D))
            {
                // Picklist values are gathered only for picklist attributes; other types carry
                // null.
                IReadOnlyList<string>? values = att.C == DataAtt.DataTypes.PickList ? DataRowRules.PicklistItems(att) : null;
                result.Add(new ImportAttribute(att.id, att.D.Trim(), att.C, values));
            }
        }
        return result;
    }

    public sealed record ColumnChoice(
        ColumnKind Kind,
        ImportAttribute? Attribute,
        string Label)
    {
        /// <summary>
        /// For attribute choices the attribute id decides the match, not the label, so two
        /// attributes with the same name stay apart.
        /// </summary>
        public bool Matches(ColumnMatch column) =>
            column.Kind == Kind && (Kind != ColumnKind.Attribute || column.Attribute?.Id == Attribute?.Id);
    }

    /// <summary>A header as compared: whitespace removed, lower case.</summary>
    public static string NormaliseHeader(string? header) =>
        new string((header ?? "").Where(ch => !char.IsWhiteSpace(ch)).ToArray()).ToLowerInvariant();

    /// <remarks>One target per row, so a repeated attribute isn't doubled — the first column naming it keeps it, the others are left out.</remarks>
    public static List<ColumnMatch> MapColumns(IReadOnlyList<string> headers, IReadOnlyList<ImportAttribute> atts)
    {
        var columns = new List<ColumnMatch>();
        var descriptionTaken = false;
        var taken = new HashSet<int>();
        for (var index = 0; index < headers.Count; index++)
        {
            var header = (headers[index] ?? "").Trim();
            var key = NormaliseHeader(header);
            // A blank header gives an ignored column, but it still keeps its place so column
            // indexes stay in step with the cells.
            if (key.Length == 0)
            {
                columns.Add(new ColumnMatch(index, header, ColumnKind.Ignored));
                continue;
            }

            // Only the first column whose header is a description name becomes the Description.
            // Later ones fall through and are matched against attribute names.
            if (!descriptionTaken && DescriptionKeys.Contains(key))
            {
                descriptionTaken = true;
                columns.Add(new ColumnMatch(index, header, ColumnKind.Description));
                continue;
            }

            // Attribute names are compared after NormaliseHeader, so "Due Date" matches a header
            // "duedate".
            var att = atts.FirstOrDefault(a => NormaliseHeader(a.Name) == key);
            // HashSet.Add returns false for an id already taken, so a second column naming the
            // same attribute is ignored.
            if (att != null && taken.Add(att.Id))
                columns.Add(new ColumnMatch(index, header, ColumnKind.Attribute, att));
            else
                columns.Add(new ColumnMatch(index, header, ColumnKind.Ignored));
        }
        return columns;
    }

    /// <summary>
    /// Points one column at a new target. Any other column that had the same
    /// target (the Description, or the same attribute) is set to not imported.
    /// </summary>
    public static List<ColumnMatch> Remap(IReadOnlyList<ColumnMatch> columns, int index, ColumnKind kind, ImportAttribute? att)
    {
        // An attribute target with no attribute cannot be sent, so it becomes Not imported.
        if (kind == ColumnKind.Attribute && att is null)
            kind = ColumnKind.Ignored;
        var remapped = new List<ColumnMatch>(columns.Count);
        foreach (var column in columns)
        {
            if (column.Index == index)
                remapped.Add(column with { Kind = kind, Attribute = kind == ColumnKind.Attribute ? att : null });
            else if (kind != ColumnKind.Ignored && column.Kind == kind
                     && (kind != ColumnKind.Attribute || column.Attribute?.Id == att!.Id))
                remapped.Add(column with { Kind = ColumnKind.Ignored, Attribute = null });
            else
                remapped.Add(column);
        }
        return remapped;
    }

    /// <summary>The plan for a whole pasted block: the first row holds the headers, the rest the data.</summary>
    public static ImportPlan Build(IReadOnlyList<IReadOnlyList<string>>? block, IReadOnlyList<ImportAttribute> atts, CultureInfo? culture = null)
    {
        // With no block at all there are no headers either, so the empty plan is returned before
        // any mapping.
        if (block == null || block.Count == 0)
            return ImportPlan.Empty;
        return Build(block[0], block.Skip(1).ToList(), atts, culture);
    }

    public static ImportPlan Build(IReadOnlyList<string>? headers, IReadOnlyList<IReadOnlyList<string>>? dataRows, IReadOnlyList<ImportAttribute>? atts, CultureInfo? culture = null) =>
        Build(MapColumns(headers ?? Array.Empty<string>(), atts ?? Array.Empty<ImportAttribute>()), dataRows, culture);

    /// <summary>Checks every data row that is not blank; sheet rows count from 2, below the header row.</summary>
    public static ImportPlan Build(IReadOnlyList<ColumnMatch> columns, IReadOnlyList<IReadOnlyList<string>>? dataRows, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        var rows = new List<RowResult>();
        // Data row index 0 is sheet row 2, because row 1 holds the headers.
        for (var i = 0; i < (dataRows?.Count ?? 0); i++)
        {
            var cells = dataRows![i] ?? Array.Empty<string>();
            // All-blank rows are dropped, but the sheet numbers of the rows after them still count
            // them. With a blank at index 1, the next row is still sheet row 4.
            if (!cells.All(string.IsNullOrWhiteSpace))
                rows.Add(CheckRow(cells, columns, i + 2, culture));
        }
        return new ImportPlan(columns, rows);
    }

    /// <summary>The plan with one column pointed at a new target and every row checked again.</summary>
    public static ImportPlan Remap(ImportPlan plan, int index, ColumnKind kind, ImportAttribute? att, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        var columns = Remap(plan.Columns, index, kind, att);
        // Every row is checked again from its stored cells, since moving one column can change any
        // row's description or changes.
        var rows = plan.Rows.Select(r => CheckRow(r.Cells, columns, r.SheetRow, culture)).ToList();
        return new ImportPlan(columns, rows);
    }

    /// <summary>The plan with one cell edited and its row checked again; out-of-range positions leave the plan as it is.</summary>
    public static ImportPlan WithCell(ImportPlan plan, int rowIndex, int columnIndex, string? text, CultureInfo? culture = null)
    {
        if (rowIndex < 0 || rowIndex >= plan.Rows.Count || columnIndex < 0 || columnIndex >= plan.Columns.Count)
            return plan;
        culture ??= CultureInfo.CurrentCulture;
        var row = plan.Rows[rowIndex];
        // The cells are copied so that the plan passed in stays unchanged; the caller gets a new
        // plan.
        var cells = row.Cells.ToArray();
        // Edited text is trimmed like pasted text, so CheckRow sees the same form either way.
        cells[columnIndex] = (text ?? "").Trim();
        var rows = plan.Rows.ToList();
        rows[rowIndex] = CheckRow(cells, plan.Columns, row.SheetRow, culture);
        return new ImportPlan(plan.Columns, rows);
    }

    public sealed record ColumnMatch(
        int Index, string Header, ColumnKind Kind, ImportAttribute? Attribute = null)
    {
        /// <summary>The name this column is raised as.</summary>
        public string TargetLabel => Kind switch
        {
            ColumnKind.Description => DescriptionLabel,
            ColumnKind.Attribute => Attribute?.Name ?? NotImportedLabel,
            _ => NotImportedLabel
        };

        /// <summary>`true` when the Excel column is spelled exactly as the target is.</summary>
        public bool HeaderIsTarget =>
            Kind != ColumnKind.Ignored && NormaliseHeader(Header) == NormaliseHeader(TargetLabel);
    }

    /// <summary>
    /// One data row through the client's checks, ready to send: the activity's
    /// description and its data changes (attribute id and value in the wire
    /// format), or the reasons why not. Cells follow the sheet's columns in
    /// order, trimmed, with the messages that belong to them.
    /// </summary>
    public sealed record RowResult(
        int SheetRow,
        string Description,
        IReadOnlyList<Tuple2_IntString> DataChanges,
        IReadOnlyList<string> Problems,
        IReadOnlyList<string> Cells,
        IReadOnlyList<string?> CellProblems)
    {
        /// <summary>
        /// A row is ready exactly when it has no problems; the description check alone can block
        /// it.
        /// </summary>
        public bool IsReady => Problems.Count == 0;

        /// <summary>All of the row's problems, joined by semicolons.</summary>
        public string ProblemText => string.Join("; ", Problems);
    }

    /// <summary>A raised row: its sheet row, the new activity's id and its name.</summary>
    public sealed record RaisedRow(int SheetRow, int ActivityId, string Name)
    {
        public string ActivityIdText => ActivityId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Checks one row's cells against the columns the header mapped:
    /// description length and presence, and each attribute value through its
    /// type. Blank attribute cells are simply skipped.
    /// </summary>
    public static RowResult CheckRow(
        IReadOnlyList<string> cells,
        IReadOnlyList<ColumnMatch> columns,
        int sheetRow,
        CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;

        // A row shorter than the header yields "" for its missing cells, so a ragged paste reads
        // as blanks and not as an index error.
        string Cell(int index) => index < cells.Count ? (cells[index] ?? "").Trim() : "";

        var problems = new List<string>();
        var byColumn = new string?[columns.Count];

        var descriptionColumn = columns.FirstOrDefault(c => c.Kind == ColumnKind.Description);
        var description = descriptionColumn == null ? "" : Cell(descriptionColumn.Index);
        string? descriptionProblem = null;
        if (description.Length == 0)
            descriptionProblem = "Description missing";
        else if (description.Length > MaxDescriptionLength)
            descriptionProblem = $"Description over {MaxDescriptionLength} characters ({description.Length})";
        if (descriptionProblem is not null)
        {
            problems.Add(descriptionProblem);
            // The index guard keeps the per-column message array in bounds when columns and
            // byColumn could differ in length.
            if (descriptionColumn != null && descriptionColumn.Index < byColumn.Length)
                byColumn[descriptionColumn.Index] = descriptionProblem;
        }

        var changes = new List<Tuple2_IntString>();
        foreach (var column in columns.Where(c => c.Kind == ColumnKind.Attribute))
        {
            var text = Cell(column.Index);
            // A blank attribute cell sends no change at all, so the activity keeps the type's
            // default for that attribute.
            if (text.Length == 0) continue;
            // Attribute is non-null here because MapColumns and Remap only ever set Kind to
            // Attribute together with an attribute.
            if (TryConvert(column.Attribute!, text, culture, out var wire, out var problem))
                changes.Add(new Tuple2_IntString(column.Attribute!.Id, wire));
            else
            {
                // The row-level message names the sheet's own header, while the per-cell message
                // holds only the bare problem.
                problems.Add($"Column '{column.Header}': {problem}");
                if (column.Index < byColumn.Length)
                    byColumn[column.Index] = problem;
            }
        }

        return new RowResult(
            sheetRow, description, changes, problems,
            columns.Select(c => Cell(c.Index)).ToList(),
            byColumn);
    }

    /// <summary>
    /// One cell's value, checked against its column's type and turned into the
    /// wire format. Dates become ticks, numbers the culture's number text,
    /// booleans 1 or 0, picklists the matching value; everything else goes as
    /// its text.
    /// </summary>
    public static bool TryConvert(ImportAttribute att, string text, CultureInfo culture, out string wire, out string? problem)
    {
        text = (text ?? "").Trim();
        wire = "";
        problem = null;

        switch (att.Type)
        {
            case DataAtt.DataTypes.Date:
                if (TryParseDate(text, culture, out var date))
                {
                    // Ticks are written with the invariant culture, so the wire text is plain
                    // digits with no group separators.
                    wire = ScheduleDerivation.DateAttTicks(date).ToString(CultureInfo.InvariantCulture);
                    return true;
                }
                problem = $"'{text}' is not a date";
                return false;

            case DataAtt.DataTypes.Numeric:
            case DataAtt.DataTypes.Currency:
            {
                const NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                    NumberStyles.AllowThousands | NumberStyles.AllowExponent;
                // double.TryParse accepts the culture's NaN and infinity symbols, so those are
                // turned away here; they would otherwise reach the server as a number.
                if (double.TryParse(text, styles, culture, out var number)
                    && !double.IsNaN(number) && !double.IsInfinity(number))
                {
                    // The wire text is written back in the same culture it was read in, not the
                    // invariant one. For example, "1.234,5" read in a German culture goes out as
                    // "1234,5". The server has to read it in that culture too.
                    wire = number.ToString(culture);
                    return true;
                }
                problem = $"'{text}' is not a number";
                return false;
            }

            case DataAtt.DataTypes.Boolean:
                // Only the spellings in ParseYesNo count. Any other text, including "Yes " with
                // inner characters, is a problem for the cell.
                if (ParseYesNo(text) is { } bool_)
                {
                    wire = bool_ ? "1" : "0";
                    return true;
                }
                problem = $"'{text}' is not yes or no";
                return false;

            case DataAtt.DataTypes.PickList:
            {
                var items = att.PickListValues;
                // When the list has no non-blank values there is nothing to check against, so any
                // text is accepted as it stands.
                if (items == null || items.All(string.IsNullOrWhiteSpace))
                {
                    wire = text; // nothing to check against
                    return true;
                }
                // The match ignores case and trims the list value, but the wire carries the list
                // value exactly as stored. For example, "  High " in the list matched by "high"
                // sends "  High ". The first matching value wins.
                var match = items.FirstOrDefault(v => string.Equals((v ?? "").Trim(), text, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    wire = match;
                    return true;
                }
                problem = $"'{text}' is not one of the list values";
                return false;
            }

            // Types with no case of their own, among them the importable text-like ones, go as the
            // trimmed text with no check.
            default:
                wire = text;
                return true;
        }
    }

    /// <summary>
    /// A date cell: ISO dates in any supported form first (invariant culture),
    /// then the user's culture - pasting from Excel usually arrives as a
    /// localised short date. Both read at midnight.
    /// </summary>
    public static bool TryParseDate(string text, CultureInfo culture, out DateTime date)
    {
        // ISO forms are tried first with the invariant culture so that a year-first date is never
        // read through the user's own day and month order. Only text that matches none of them
        // falls through to the culture parse.
        if (DateTime.TryParseExact(text, IsoDateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces, out date)
            || DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out date))
        {
            // Any time of day is dropped, so "2024-03-05 14:30" and "2024-03-05" give the same
            // ticks.
            date = date.Date;
            return true;
        }
        date = default;
        return false;
    }

    /// <summary>Yes/no in several spellings, in the common wordings and their first letters: yes true 1 y / no false 0 n.</summary>
    public static bool? ParseYesNo(string text) =>
        (text ?? "").Trim().ToLowerInvariant() switch
        {
            "yes" or "true" or "1" or "y" => true,
            "no" or "false" or "0" or "n" => false,
            _ => null
        };


    /// <summary>"7 rows, 5 ready, 2 with problems; columns matched: Description, Code, Owner; ignored: Extra".</summary>
    public static string Summary(ImportPlan plan)
    {
        var matched = plan.Matched.Count == 0 ? "none" : string.Join(", ", plan.Matched);
        var text = $"{plan.Rows.Count} {(plan.Rows.Count == 1 ? "row" : "rows")}, " +
                   $"{plan.Ready} ready, " +
                   $"{plan.WithProblems} with problems; columns matched: {matched}";
        if (plan.Ignored.Count > 0)
            text += "; ignored: " + string.Join(", ", plan.Ignored);
        return text;
    }

    public sealed record ImportPlan(IReadOnlyList<ColumnMatch> Columns, IReadOnlyList<RowResult> Rows) : System.IEquatable<ImportPlan>
    {
        public int Ready => Rows.Count(r => r.IsReady);

        /// <summary>
        /// Every row is either ready or has problems, so the two counts always add up to
        /// Rows.Count.
        /// </summary>
        public int WithProblems => Rows.Count - Ready;

        public IReadOnlyList<RowResult> ReadyRows => Rows.Where(r => r.IsReady).ToList();

        /// <summary>
        /// Matched lists the sheet's headers, not the target names, so a renamed mapping still
        /// shows what the user pasted.
        /// </summary>
        public IReadOnlyList<string> Matched =>
            Columns.Where(c => c.Kind != ColumnKind.Ignored).Select(c => c.Header).ToList();

        /// <summary>
        /// Ignored columns with an empty header are not listed, and repeated headers appear once
        /// regardless of case.
        /// </summary>
        public IReadOnlyList<string> Ignored =>
            Columns.Where(c => c.Kind == ColumnKind.Ignored && c.Header.Length > 0)
                   .Select(c => c.Header).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        public static ImportPlan Empty { get; } = new(
            Array.Empty<ColumnMatch>(), Array.Empty<RowResult>());
    }

    /// <summary>"14 rows from the clipboard: 9 ready, 5 with problems". Without a sheet there are no rows to raise.</summary>
    public static string CountLine(ImportPlan plan, string source)
    {
        var total = plan.Rows.Count;
        if (total == 0)
            return $"No rows from {source}. The first row must hold the headings, the rows below it the activities.";
        var count = $"{total} {(total == 1 ? "row" : "rows")} from {source}";
        // "all ready" and "all with problems" are used only when every row falls on one side.
        if (plan.WithProblems == 0)
            return count + (total == 1 ? ", ready" : ", all ready");
        if (plan.Ready == 0)
            return count + (total == 1 ? ", with a problem" : ", all with problems");
        return $"{count}: {plan.Ready} ready, {plan.WithProblems} with {(plan.WithProblems == 1 ? "a problem" : "problems")}";
    }

    /// <summary>
    /// What one Raise click raises: the ready rows (<see cref="RowResult.IsReady"/>)
    /// that are not unticked.
    /// </summary>
    public static List<RowResult> RowsToRaise(ImportPlan plan, ISet<int>? untickedSheetRows) =>
        plan.Rows.Where(r => r.IsReady && (untickedSheetRows == null || !untickedSheetRows.Contains(r.SheetRow))).ToList();

    /// <summary>The text over the Raise button: "All 12 rows will be raised", "3 of 12 rows will be raised", "No rows will be raised".</summary>
    public static string RaiseLine(int toRaise, int total)
    {
        // A zero total wins over everything else, so a count above a zero total never shows as "of
        // 0".
        if (total == 0 || toRaise == 0)
            return "No rows will be raised";
        if (toRaise == total)
            return total == 1 ? "The row will be raised" : $"All {total} rows will be raised";
        return $"{toRaise} of {total} rows will be raised";
    }

    /// <summary>Which attributes the import may recognize: string, date, numeric, boolean, hyperlink, currency, picklist, barcode, geo coords and time.</summary>
    public static bool IsImportable(DataAtt.DataTypes type) =>
        type is DataAtt.DataTypes.String
            or DataAtt.DataTypes.Date
            or DataAtt.DataTypes.Numeric
            or DataAtt.DataTypes.Boolean
            or DataAtt.DataTypes.Hyperlink
            or DataAtt.DataTypes.Currency
            or DataAtt.DataTypes.PickList
            or DataAtt.DataTypes.Barcode
            or DataAtt.DataTypes.GeoCoords
            or DataAtt.DataTypes.Time;
}
