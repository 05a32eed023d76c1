/*
 * Drives the .xer code end to end on files written into a temporary folder for each test.
 * XerReader turns the tab-separated %T/%F/%R lines into tables plus findings. XerSchedule.From
 * builds the project, WBS tree, activities and links from those tables, and XerWbsImportPlan.From
 * decides which of them can be imported. XerProgressExport.Apply patches the rows, and XerWriter
 * writes them out again. Each stage takes the previous stage's output, so the shared Sample text
 * feeds the whole chain.
 */
using System.Text;
using Telbevex.Base.Business.Xer;
using Xunit;

namespace Telbevex.Tests.Base;

/// <summary>Reading a P6 .xer file written by the test, through XerReader, XerSchedule, the import plan and the progress write-back.</summary>
public class XerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder, which Dispose
    /// removes together with its files.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("xer").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    static string Lines(params string[] lines) => string.Join("\r\n", lines) + "\r\n";

    // Two-level WBS under the project node, two tasks with an FS link lagged 16 h, a 10 h calendar.
    static readonly string Sample = Lines(
        "ERMHDR\t19.12\t2024-03-05\tProject\tadmin",
        "%T\tPROJECT",
        "%F\tproj_id\tproj_short_name\tplan_start_date\tplan_end_date\tlast_recalc_date\texport_flag\tcomplete_pct_type",
        "%R\t7\tPLANT-A\t2024-01-01 08:00\t2024-06-30 17:00\t2024-03-01 00:00\tY\tCP_Phys",
        "%T\tCALENDAR",
        "%F\tclndr_id\tday_hr_cnt",
        "%R\t1\t10",
        "%T\tPROJWBS",
        "%F\twbs_id\tparent_wbs_id\tproj_id\twbs_name\twbs_short_name\tproj_node_flag",
        "%R\t100\t\t7\tPlant A\tPA\tY",
        "%R\t101\t100\t7\tCivil\tCIV\tN",
        "%R\t102\t101\t7\tFoundations\tFND\tN",
        "%T\tTASK",
        "%F\ttask_id\twbs_id\tproj_id\ttask_code\ttask_name\ttask_type\tstatus_code\ttarget_start_date\ttarget_end_date\tact_start_date\tact_end_date\ttarget_drtn_hr_cnt\tremain_drtn_hr_cnt\tphys_complete_pct\tclndr_id",
        "%R\t1\t102\t7\tA100\tPour\tTT_Task\tTK_Active\t2024-02-01 08:00\t2024-02-05 17:00\t2024-02-01 08:00\t\t45\t20\t50\t1",
        "%R\t2\t101\t7\tA200\tCure\tTT_Task\tTK_NotStart\t2024-02-06 08:00\t2024-02-09 17:00\t\t\t40\t40\t0\t1",
        "%R\t3\t101\t7\t\tNo code\tTT_Task\tTK_NotStart\t2024-02-06 08:00\t2024-02-09 17:00\t\t\t8\t8\t0\t1",
        "%R\t4\t100\t7\tA300\tNo dates\tTT_Task\tTK_NotStart\t\t\t\t\t8\t8\t0\t1",
        "%R\t5\t102\t7\tA100\tRepeat\tTT_Task\tTK_NotStart\t2024-02-06 08:00\t2024-02-09 17:00\t\t\t8\t8\t0\t1",
        "%T\tTASKPRED",
        "%F\ttask_id\tpred_task_id\tpred_type\tlag_hr_cnt",
        "%R\t2\t1\tPR_FS\t16",
        "%E");

    /// <summary>
    /// Each file gets a unique name in the folder. Without an encoding, the text is written as
    /// UTF-8 with no byte order mark.
    /// </summary>
    string Write(string text, Encoding? encoding = null)
    {
        string path = Path.Combine(_dir, Guid.NewGuid() + ".xer");
        File.WriteAllBytes(path, (encoding ?? new UTF8Encoding(false)).GetBytes(text));
        return path;
    }

    [Fact]
    public void Read_builds_the_schedule()
    {
        XerDocument doc = XerReader.Read(Write(Sample));
        Assert.Equal("19.12", doc.Header.Version);
        Assert.Equal(new DateTime(2024, 3, 5), doc.Header.ExportDate);
        Assert.Empty(doc.Findings);

        XerSchedule s = XerSchedule.From(doc);
        Assert.Equal(7, s.Project.ProjId);
        Assert.Equal("PLANT-A", s.Project.ShortName);
        Assert.Equal(new DateTime(2024, 3, 1), s.Project.DataDate);

        XerWbsNode root = Assert.Single(s.WbsRoots);
        Assert.True(root.IsProjectNode);
        // The project node is the only root. Civil is its only child, and Foundations is the only
        // grandchild.
        Assert.Equal("Foundations", Assert.Single(Assert.Single(root.Children).Children).Name);

        XerActivity pour = s.Activities[0];
        Assert.Equal(XerActivityStatus.InProgress, pour.Status);
        Assert.Equal(4.5, pour.PlannedDurationDays);          // 45 h on a 10 h calendar
        Assert.Equal(new DateTime(2024, 2, 1, 8, 0, 0), pour.ActualStart);
        Assert.Null(pour.ActualFinish);

        XerRelationship rel = Assert.Single(s.Relationships);
        // The 16 h lag is divided by the calendar's 10 h day, which gives 1.6 days. Tasks 1 and 5
        // both use A100, which is reported as a finding with the code as its context.
        Assert.Equal(("A100", "A200", 1.6), (rel.PredecessorCode, rel.SuccessorCode, rel.LagDays));
        Assert.Contains(s.Findings, f => f.Code == XerFindingCodes.DuplicateTaskCode && f.Context == "A100");
    }

    [Fact]
    public void Import_plan_puts_project_children_at_the_root_and_counts_skipped_tasks()
    {
        XerWbsImportPlan plan = XerWbsImportPlan.From(XerSchedule.From(XerReader.Read(Write(Sample))));

        // The project node 100 is not imported. Its child Civil becomes a root with parent key 0,
        // and Foundations keeps Civil's id, 101, as its parent.
        Assert.Equal([new XerImportNode(101, 0, "Civil"), new XerImportNode(102, 101, "Foundations")], plan.Nodes);
        Assert.Equal(["A100", "A200"], plan.Tasks.Select(t => t.TaskCode));
        Assert.Equal(102, plan.Tasks[0].NodeKey);
        Assert.Equal(new DateTime(2024, 2, 5, 17, 0, 0), plan.Tasks[0].Finish);
        // Task 3 has no code, task 4 has no planned dates, and task 5 repeats A100. That skips one
        // task for each reason, and the first A100 is kept.
        Assert.Equal((1, 1, 1), (plan.SkippedNoCode, plan.SkippedNoDates, plan.SkippedDuplicateCode));
    }

    [Fact]
    public void Progress_written_back_reads_again_with_the_patched_task()
    {
        XerDocument doc = XerReader.Read(Write(Sample));
        var progress = new[] { new WorkPackageProgress("A200", 4, 4, 4, new DateTime(2024, 2, 6), new DateTime(2024, 2, 9)) };
        // Only A200 gets progress. The timestamp passed here turns up later as the header's export
        // date and as the PROJECT row's recalc date.
        XerProgressExportResult result = XerProgressExport.Apply(doc, progress, new DateTime(2024, 4, 2, 9, 30, 0));

        XerDocument again = XerReader.Read(Write(XerWriter.Write(result.Document)));
        Assert.Empty(again.Findings);
        XerTable task = again.FindTable("task")!;
        // Row 1 is A200. It is written back as complete, at 100 percent, with no remaining hours.
        // Its actual finish carries 17:00 even though the progress finish had no time of day.
        Assert.Equal(["TK_Complete", "100", "2024-02-09 17:00", "0.0"],
            new[] { "status_code", "phys_complete_pct", "act_end_date", "remain_drtn_hr_cnt" }.Select(f => task.GetString(1, f)));
        // Row 0 is A100, which had no progress entry, so it keeps its status.
        Assert.Equal("TK_Active", task.GetString(0, "status_code"));
        Assert.Equal(new DateTime(2024, 4, 2), again.Header.ExportDate);
        Assert.Equal("2024-04-02 09:30", again.FindTable("PROJECT")!.GetString(0, "last_recalc_date"));
    }

    [Fact]
    public void Irregular_files_are_read_and_reported()
    {
        string text = Lines(
            "%R\tstray",
            "%T\tTASK",
            "%F\ttask_id\ttask_code",
            "%R\t1\tA1\textra",
            "%F\ttask_code\ttask_id",
            "%R\t2",
            "junk line",
            "%T\tTASK",
            "%F\ttask_code\ttask_id",
            "%R\tB3\t3");
        XerDocument doc = XerReader.Read(Write(text));

        // The assertion fixes the exact order of the findings, which is not the order of the
        // lines. The stray first row is reported fifth, and the missing end marker and missing
        // header come last.
        Assert.Equal(
            [XerFindingCodes.DuplicateFieldList, XerFindingCodes.UnknownDirective, XerFindingCodes.RaggedRows,
             XerFindingCodes.DuplicateTable, XerFindingCodes.RowOutsideTable, XerFindingCodes.MissingEndMarker, XerFindingCodes.MissingHeader],
            doc.Findings.Select(f => f.Code));
        XerTable task = Assert.Single(doc.Tables);
        // Both TASK blocks merge into one table of three rows.
        Assert.Equal(3, task.Rows.Count);
        // Row 1 is the line with only 2, read through the first field list (task_id, then
        // task_code). Under the second %F of the same block, 2 would have been the code, so that
        // field list did not replace the first.
        Assert.Null(task.GetString(1, "task_code"));           // short row padded
        Assert.Equal(("B3", 3), (task.GetString(2, "task_code"), task.GetInt(2, "task_id"))); // repeated table mapped by name
        // A slash-separated date is not read.
        Assert.Null(XerReader.ParseDate("05/03/2024"));
    }

    [Fact]
    public void Non_utf8_file_falls_back_to_windows_1252()
    {
        // Code page 1252 is not built into .NET Core, so the provider must be registered before
        // GetEncoding is called.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string text = Lines("ERMHDR\t19.12\t2024-03-05", "%T\tTASK", "%F\ttask_id\ttask_name", "%R\t1\tBéton", "%E");
        XerDocument doc = XerReader.Read(Write(text, Encoding.GetEncoding(1252)));

        // Written in code page 1252, é is a single byte that is not valid UTF-8. The reader
        // reports one fallback finding and still decodes the text correctly.
        Assert.Equal(XerFindingCodes.EncodingFallback, Assert.Single(doc.Findings).Code);
        Assert.Equal("Béton", doc.FindTable("TASK")!.GetString(0, "task_name"));
    }
}
