/*
 * These tests drive the static spreadsheet import rules end to end. FromTemplate turns data
 * attributes into import targets, and MapColumns and Remap pair header cells with those targets.
 * Build and WithCell check the rows into a plan. Summary, CountLine, RowsToRaise, Batches and
 * LeftOutText then report on that plan or cut it up. Every test reads from the shared Atts list,
 * so its contents and order shape the expected values.
 */
using System.Globalization;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Xunit;
using static Telbevex.Base.Business.SpreadsheetImportRules;

namespace Telbevex.Tests.Base;

/// <summary>The spreadsheet import: headers mapped to a type's attributes, rows checked and
/// turned into the wire values that are raised.</summary>
public class SpreadsheetImportRulesTests
{
    /// <summary>
    /// Under this culture "31/12/2024" is read day first and "1,234.5" takes the comma as a
    /// thousands separator.
    /// </summary>
    static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-GB");

    /// <summary>
    /// Makes an activity-template attribute. A pick list, when given, is stored as a String DataRec
    /// in the third system attribute, and that is where the list values for the Priority checks
    /// come from.
    /// </summary>
    static DataAtt Att(int id, string name, DataAtt.DataTypes type, string? pickList = null)
    {
        var da = new DataAtt { id = id, D = name, C = type, E = DataAtt.Category.ActivityTemplate };
        if (pickList != null) da.SystemAtts[2].DataRec = new DataRec(1003, id, DataAtt.DataTypes.String, pickList);
        return da;
    }

    /// <summary>
    /// FromTemplate keeps only the attributes that can be imported and have a name, in template
    /// order. The image block and the blank-named string drop out, which leaves the four targets
    /// asserted at the start of the first test.
    /// </summary>
    static readonly List<ImportAttribute> Atts = FromTemplate(new[]
    {
        Att(11, "Due Date", DataAtt.DataTypes.Date),
        Att(12, "Done", DataAtt.DataTypes.Boolean),
        Att(13, "Priority", DataAtt.DataTypes.PickList, "  High ;Low"),
        Att(14, "Hours", DataAtt.DataTypes.Numeric),
        Att(15, "Photo", DataAtt.DataTypes.ImageBlock),   // not importable
        Att(16, "  ", DataAtt.DataTypes.String),          // no name to match
    });

    static IReadOnlyList<string> R(params string[] cells) => cells;

    [Fact]
    public void A_pasted_block_becomes_rows_ready_to_raise()
    {
        Assert.Equal(new[] { "Due Date", "Done", "Priority", "Hours" }, Atts.Select(a => a.Name));

        // The first row is the header, and sheet rows are counted from it as row 1. So the data
        // rows are 2 to 5, and the blank row 3 is skipped without shifting the numbers.
        var plan = Build(new[]
        {
            R("Activity", "due date", "Done", "Priority", "Extra"),
            R("Check pump", "2024-03-05 14:30", "y", "high", "x"),
            R("", "", "", "", ""),
            R("Check valve", "31/12/2024", "No", "", ""),
            R("", "tomorrow-ish", "maybe", "Medium", ""),
        }, Atts, En);

        Assert.Equal(3, plan.Rows.Count);
        Assert.Equal(new[] { 2, 4, 5 }, plan.Rows.Select(r => r.SheetRow));   // the blank row still counts

        var first = plan.Rows[0];
        Assert.True(first.IsReady);
        Assert.Equal("Check pump", first.Description);
        // The date keeps only its day, so 14:30 is dropped before the ticks are taken. "y" becomes
        // "1". "high" matches the list ignoring case and spaces, but the list entry is written
        // exactly as stored.
        Assert.Equal(new[]
        {
            (11, ScheduleDerivation.DateAttTicks(new DateTime(2024, 3, 5)).ToString(CultureInfo.InvariantCulture)),
            (12, "1"),
            (13, "  High "),     // the list value as stored
        }, first.DataChanges.Select(c => (c.Item1, c.Item2)));
        // "No" becomes "0". The empty Priority cell adds no change, so Done is the second entry
        // after Due Date.
        Assert.Equal((12, "0"), (plan.Rows[1].DataChanges[1].Item1, plan.Rows[1].DataChanges[1].Item2));

        var bad = plan.Rows[2];
        // The description problem comes first, then the column problems in sheet order, each
        // quoting the header as it was typed.
        Assert.Equal(new[]
        {
            "Description missing",
            "Column 'due date': 'tomorrow-ish' is not a date",
            "Column 'Done': 'maybe' is not yes or no",
            "Column 'Priority': 'Medium' is not one of the list values",
        }, bad.Problems);
        // Looked up by column 0, the description column.
        Assert.Equal("Description missing", bad.CellProblems[0]);

        Assert.Equal("3 rows, 2 ready, 1 with problems; columns matched: Activity, due date, Done, Priority; ignored: Extra",
            Summary(plan));
        Assert.Equal("3 rows from the clipboard: 2 ready, 1 with a problem", CountLine(plan, "the clipboard"));
        // Row 2 is unticked and row 5 has problems, so only row 4 is raised.
        Assert.Equal(new[] { 4 }, RowsToRaise(plan, new HashSet<int> { 2 }).Select(r => r.SheetRow));
    }

    [Fact]
    public void Each_target_is_taken_once()
    {
        // "Name" takes the Description first, so "Activity" is left over. " done " clashes with
        // Done once case and spaces are ignored, and the empty header matches nothing.
        var cols = MapColumns(new[] { "Name", "Activity", "Done", " done ", "" }, Atts);
        Assert.Equal(new[] { ColumnKind.Description, ColumnKind.Ignored, ColumnKind.Attribute, ColumnKind.Ignored, ColumnKind.Ignored },
            cols.Select(c => c.Kind));

        // Moving the Description to column 1 releases column 0; an attribute target with no
        // attribute is not imported.
        var moved = Remap(cols, 1, ColumnKind.Description, null);
        Assert.Equal(new[] { ColumnKind.Ignored, ColumnKind.Description }, moved.Take(2).Select(c => c.Kind));
        Assert.Equal(ColumnKind.Ignored, Remap(cols, 4, ColumnKind.Attribute, null)[4].Kind);
    }

    [Fact]
    public void Row_checks_and_edits()
    {
        var cols = MapColumns(new[] { "Description", "Hours" }, Atts);
        // These rows hold data only, because the columns are already mapped. The 51-character text
        // is over the 50 limit, and "NaN" is refused as a number.
        var plan = Build(cols, new[] { R(new string('x', 51), "NaN"), R("Short") }, En);
        Assert.Equal(new[] { "Description over 50 characters (51)", "Column 'Hours': 'NaN' is not a number" },
            plan.Rows[0].Problems);
        // A currency column takes a number, as its template says.
        Assert.False(TryConvert(FromTemplate(new[] { Att(17, "Cost", DataAtt.DataTypes.Currency) }).Single(), "n/a", En, out _, out _));

        // Editing a cell rechecks only its row and leaves the plan passed in as it was.
        var edited = WithCell(plan, 0, 1, " 1,234.5 ", En);
        // The padded, grouped text is stored as the plain invariant number.
        Assert.Equal("1234.5", edited.Rows[0].DataChanges.Single().Item2);
        Assert.Equal(2, plan.Rows[0].Problems.Count);
        // A row index outside the plan gives back the very same plan instance.
        Assert.Same(plan, WithCell(plan, 5, 0, "x", En));

        // Batches cuts the rows into groups of at most 50, so 120 rows give 50, 50 and 20.
        Assert.Equal(new[] { 50, 50, 20 }, Batches(Enumerable.Range(0, 120).ToList()).Select(b => b.Count));
        // The row numbers are sorted and de-duplicated, and consecutive ones are joined, so 3, 1,
        // 2, 7, 2 reads as "1-3, 7".
        Assert.Equal("Rows 1-3, 7 were not raised (unticked). Row 9 was not raised (it has a problem). Paste again to raise more.",
            LeftOutText(new[] { 3, 1, 2, 7, 2 }, new[] { 9 }));
    }
}
