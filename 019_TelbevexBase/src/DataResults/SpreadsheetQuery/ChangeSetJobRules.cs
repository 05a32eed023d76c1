/*
 * Turns a background save job's status and counters into the text, numbers and row ids a
 * spreadsheet shows, and builds the support report and mail link for it. Every member is a pure
 * function of its arguments and the constants; no state is kept between calls. The job's status
 * picks the wording. Failed jobs go through BandText, FailureText and FailureDetail. Saved and
 * not-saved rows come from the ids the server recorded when it recorded any, otherwise from an
 * estimate built from the batches done. SupportReport builds the report text, and SupportMailto
 * shortens and escapes it into a link.
 */
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// The rules for a background spreadsheet save: how to word one, how far along it is, which
/// rows it saved or did not, when to keep polling, and the support report and mail for it.
/// Kept with no UI and no client in it, so every sheet answers the same questions the same way.
/// </summary>
public static class ChangeSetJobRules
{
    // How long a finished job stays in the server's list, in seconds.
    public const int LingerSeconds = 5;

    /// <summary>
    /// How often a sheet asks for its own jobs, in seconds.
    /// </summary>
    public const int PollSeconds = 3;

    /// <summary>
    /// Where a support report about a job is mailed.
    /// </summary>
    public const string SupportEmail = "administrator@support.example";

    /// <summary>
    /// Used by FailureDetail when a job that was not abandoned gave no message of its own.
    /// </summary>
    public const string RejectedDetail = "The server rejected the change.";
    public const string AbandonedDetail = "The server restarted before this save finished.";

    /// <summary>The longest a mail body is handed to the mail app, in characters.</summary>
    public const int MaxMailBodyChars = 1800;

    // A count written with group separators, shared by every sentence below.
    static string N(int n) => n.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Singular only for exactly one, so zero reads "0 activities".
    /// </summary>
    static string Activities(int total) => total == 1 ? "activity" : "activities";

    /// <summary>
    /// True when a job ended without saving everything: finished with failures, failed, or
    /// abandoned when the server restarted.
    /// </summary>
    public static bool IsFailure(ChangeSetJobInfo info) =>
        info != null &&
        (info.Status == ChangeSetJobStatus.DoneWithFailures ||
         info.Status == ChangeSetJobStatus.Failed ||
         info.Status == ChangeSetJobStatus.Abandoned);

    /// <summary>
    /// The full sentence for one job: what it did, and which activities it did not save by name.
    /// When <paramref name="notSavedNames"/> is left out, each id is written out as its number.
    /// </summary>
    public static string BandText(ChangeSetJobInfo info, IReadOnlyList<string> notSavedNames = null)
    {
        // A missing job gives an empty string rather than throwing, so a sheet can bind it before
        // any job exists.
        if (info == null) return "";

        var total = info.ActivitiesTotal;

        switch (info.Status)
        {
            case ChangeSetJobStatus.Done:
                return $"Saved {N(total)} {Activities(total)}.";

            case ChangeSetJobStatus.DoneWithFailures:
            case ChangeSetJobStatus.Failed:
            case ChangeSetJobStatus.Abandoned:
                // Names from the caller win even when the list is empty, which leaves the list out
                // entirely; only a null falls back to the job's ids, written as "Activity 12" and
                // so on.
                var names = notSavedNames
                         ?? (info.NotSavedActivityIds ?? new List<int>()).Select(id => $"Activity {id}").ToList();
                return FailureText(info.ActivitiesSaved, total, names, FailureDetail(info));

            // Queued, Running and any other status land here; 3 saved of 10 reads "Saving 3 of 10
            // activities…".
            default:
                return $"Saving {N(info.ActivitiesSaved)} of {N(total)} {Activities(total)}…";
        }
    }

    /// <summary>The reason a job gave, or a standard sentence when it gave none.</summary>
    public static string FailureDetail(ChangeSetJobInfo info)
    {
        // The server's own reason wins whenever it is not blank, trimmed of surrounding space.
        if (!string.IsNullOrWhiteSpace(info.Message)) return info.Message.Trim();
        // Any status other than Abandoned falls back to the rejection sentence, not only Failed.
        return info.Status == ChangeSetJobStatus.Abandoned ? AbandonedDetail : RejectedDetail;
    }

    static string FailureText(int saved, int total, IReadOnlyList<string> names, string detail)
    {
        var text = $"Saved {N(saved)} of {N(total)} {Activities(total)}.";

        // A job with no names still reports its saved count, and no "not saved" clause follows.
        if (names.Count > 0)
        {
            // At most 20 names are listed; with 25 names the first 20 are joined and " ... and 5
            // more" is added.
            var shown = string.Join(", ", names.Take(20));
            if (names.Count > 20) shown += " ... and " + N(names.Count - 20) + " more";
            text += " These were not saved: " + shown;
        }

        // Under it, not inside it, so the sentence above reads the same whatever the server said.
        if (!string.IsNullOrWhiteSpace(detail))
            text += System.Environment.NewLine + detail.Trim();

        return text;
    }

    /// <summary>
    /// One line for a job in the list: how many are saved of the total, and when it started.
    /// </summary>
    public static string ProgressLine(ChangeSetJobInfo info, System.DateTime? startedLocal)
    {
        if (info == null) return "";

        // Counts activities rather than batches, so this line can differ from the bar filled by
        // ProgressFraction.
        var head = N(info.ActivitiesSaved) + " of " + N(info.ActivitiesTotal) + " saved";
        var tail = StartedText(startedLocal);
        // The separator appears only when a start time was given, so a missing time leaves no
        // trailing dot.
        return tail.Length > 0 ? head + " · " + tail : head;
    }

    /// <summary>
    /// When a job started, as a clock time, or empty when there is no start time.
    /// </summary>
    public static string StartedText(System.DateTime? startedLocal) =>
        startedLocal is System.DateTime at
            ? "started " + at.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture)
            : "";

    /// <summary>
    /// How done a job is, between 0 and 1, for filling a bar. Batches first, then activities,
    /// and 0 when neither total is known.
    /// </summary>
    public static double ProgressFraction(ChangeSetJobInfo info)
    {
        if (info == null) return 0;
        // Done fills the bar even if the counters have not yet caught up with it.
        if (info.Status == ChangeSetJobStatus.Done) return 1;

        // Batches are preferred whenever their total is known; 3 of 8 batches gives 0.375 whatever
        // the activity counts say.
        var batches = info.BatchesTotal > 0 ? (double)info.BatchesDone / info.BatchesTotal
                    : info.ActivitiesTotal > 0 ? (double)info.ActivitiesSaved / info.ActivitiesTotal
                    : 0;

        // Clamping keeps the bar in range if a counter runs past its total or is negative.
        return System.Math.Clamp(batches, 0, 1);
    }

    /// <summary>What the pill shows while <paramref name="count"/> of this sheet's saves are running.</summary>
    public static string PillText(int count) => "Working: " + N(count) + " " + (count == 1 ? "job" : "jobs");

    /// <summary>
    /// What the pill shows: how many saves are working, or, when none are, how many came back
    /// short. "Saved" when there are neither.
    /// </summary>
    public static string PillText(int running, int failed)
    {
        // Running jobs hide failures, so 1 running and 4 failed reads "Working: 1 job".
        if (running > 0) return PillText(running);
        if (failed > 0) return "Not saved: " + N(failed) + " " + (failed == 1 ? "job" : "jobs");
        return "Saved";
    }

    /// <summary>
    /// The name of a save job: the count of activities, and the scope when there is one.
    /// </summary>
    public static string JobName(int count, string scopeName)
    {
        // For example, 1200 and " Site A " give "Save 1,200 activities in Site A"; a blank scope
        // leaves off the " in" part.
        var name = "Save " + N(count) + " " + Activities(count);
        return string.IsNullOrWhiteSpace(scopeName) ? name : name + " in " + scopeName.Trim();
    }

    /// <summary>
    /// The sentence shown once a save has been handed over to run in the background.
    /// </summary>
    public static string SubmittedText(int count) =>
        $"Saving {N(count)} {Activities(count)} in the background. The sheet unlocks when it finishes.";

    /// <summary>
    /// The activities a save wrote, estimated from the whole batches it reports done. The list
    /// is ordered, so taking the front of it is taking the rows the save covered.
    /// </summary>
    public static List<int> SavedActivityIds(IReadOnlyList<int> orderedIds, int batchesDone, int batchSize = 50)
    {
        // A null or empty list, or no whole batch done, yields an empty list, so callers never see
        // null.
        if (orderedIds == null || orderedIds.Count == 0 || batchesDone <= 0) return new List<int>();
        // A size below 1 is raised to 1, so each batch done counts at least one row.
        if (batchSize < 1) batchSize = 1;

        // Multiplying in long keeps a large batch count from overflowing before the cap; with 120
        // ids and batches of 50, 2 batches give 100 and 3 give all 120.
        var count = System.Math.Min((long)batchesDone * batchSize, orderedIds.Count);
        return orderedIds.Take((int)count).ToList();
    }

    /// <summary>
    /// Which rows a job saved: the ids the server recorded when there are any, otherwise the
    /// estimate from the batches it reports. An empty list rather than null.
    /// </summary>
    public static List<int> SavedActivityIds(IReadOnlyList<int> orderedIds, ChangeSetJobInfo info, int batchSize = 50)
    {
        // A missing job yields an empty list, in keeping with the other id helpers.
        if (info == null) return new List<int>();

        // An empty recorded list counts the same as none, so the estimate from batches is used
        // instead.
        var recorded = info.SavedActivityIds;
        return recorded != null && recorded.Count > 0
            ? new List<int>(info.SavedActivityIds)
            : SavedActivityIds(orderedIds, info.BatchesDone, batchSize);
    }

    /// <summary>
    /// Which rows a failed job did not save, for marking them on the sheet. The ids the server
    /// recorded when it can name them, otherwise every activity it did not get as far as. An
    /// empty list when nothing failed or nothing is known.
    /// </summary>
    public static List<int> NotSavedActivityIds(IReadOnlyList<int> orderedIds, ChangeSetJobInfo info)
    {
        if (info == null) return new List<int>();

        // Recorded ids are returned as a new list whatever the status, so the caller may change it
        // freely.
        var recorded = info.NotSavedActivityIds;
        if (recorded != null && recorded.Count > 0)
            return new List<int>(info.NotSavedActivityIds);

        // A job that did not fail, including one still running, reports nothing unsaved unless the
        // server named ids.
        if (!IsFailure(info) || orderedIds == null) return new List<int>();

        // The complement of the saved set, in the sheet's order; with 120 ids and 2 batches of 50
        // done, the last 20 ids are returned.
        var saved = new HashSet<int>(SavedActivityIds(orderedIds, info));
        return orderedIds.Where(id => !saved.Contains(id)).ToList();
    }

    /// <summary>True when at least one of these jobs has not finished.</summary>
    public static bool ShouldPoll(IEnumerable<ChangeSetJobInfo> infos) =>
        infos != null && infos.Any(i => i != null && !i.IsFinished);

    /// <summary>
    /// The status in words, for the support report and mail subject.
    /// </summary>
    public static string StatusWords(ChangeSetJobStatus status) => status switch
    {
        ChangeSetJobStatus.Queued            => "waiting to start",
        ChangeSetJobStatus.Running           => "saving",
        ChangeSetJobStatus.Done              => "saved",
        ChangeSetJobStatus.DoneWithFailures  => "finished, some not saved",
        ChangeSetJobStatus.Failed            => "failed",
        ChangeSetJobStatus.Abandoned         => "stopped when the server restarted",
        _                                    => "not a background save",
    };

    /// <summary>The subject of the support mail, so the job id is the first thing support sees.</summary>
    public static string SupportMailSubject(ChangeSetJobInfo info) =>
        info == null ? "Background save" : $"Background save #{info.JobId} {StatusWords(info.Status)}";

    /// <summary>
    /// The file name for the support report, named for the job.
    /// </summary>
    public static string SupportReportFileName(int jobId) => $"support-report-job-{jobId}.txt";

    /// <summary>
    /// The date-time as UTC, with the zone printed. A time with no kind is taken as UTC;
    /// an absent one reads "not known".
    /// </summary>
    static string Utc(System.DateTime? t)
    {
        // A missing time prints "not known" instead of a default date.
        if (t is not System.DateTime value) return "not known";
        // A time with no kind is relabelled as UTC without shifting it, a local time is converted,
        // and a UTC time stays as it is.
        var asUtc = System.DateTime.SpecifyKind(value, value.Kind == System.DateTimeKind.Unspecified ? System.DateTimeKind.Utc : value.Kind).ToUniversalTime();
        return asUtc.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " UTC";
    }

    /// <summary>Something that may be missing, for a line that should say so rather than show an empty.</summary>
    static string OrNone(string s) => string.IsNullOrWhiteSpace(s) ? "not known" : s.Trim();

    /// <summary>
    /// The plain text report for support: the job's own numbers, what it says went wrong, and
    /// the reader's name, organisation, project and team, the desktop version and the server.
    /// </summary>
    public static string SupportReport(
        ChangeSetJobInfo info,
        string userName,
        string orgName,
        string projectName,
        string teamName,
        string desktopVersion,
        string apiEnvironment,
        System.DateTime nowUtc)
    {
        // A missing job is replaced by a default one, so the report still lists every line with
        // zero or empty values.
        info ??= new ChangeSetJobInfo();
        // Only server-recorded ids are listed here, not the estimate that NotSavedActivityIds can
        // make.
        var ids = info.NotSavedActivityIds ?? new List<int>();
        var b = new System.Text.StringBuilder();

        b.AppendLine("ActivityExchange: background save report");
        b.AppendLine();
        b.AppendLine($"Job: #{info.JobId}");
        b.AppendLine($"Name: {OrNone(info.Name)}");
        // Both the enum's number and its name are printed, so the status can be read even if the
        // wording changes.
        b.AppendLine($"Status: {StatusWords(info.Status)} ({(int)info.Status} {info.Status})");
        b.AppendLine($"Activities saved: {N(info.ActivitiesSaved)} of {N(info.ActivitiesTotal)}");
        b.AppendLine($"Batches done: {N(info.BatchesDone)} of {N(info.BatchesTotal)}");
        b.AppendLine($"Activities not saved: {N(ids.Count)}");
        if (ids.Count > 0) b.AppendLine($"Not saved ids: {string.Join(", ", ids)}");
        // A failed job always gets a reason through FailureDetail's fallback; any other job prints
        // "not known" when it has no message.
        b.AppendLine($"Message: {(IsFailure(info) ? FailureDetail(info) : OrNone(info.Message))}");
        b.AppendLine($"Started: {Utc(info.StartedUtc)}");
        b.AppendLine($"Finished: {Utc(info.FinishedUtc)}");
        b.AppendLine();
        b.AppendLine($"User: {OrNone(userName)}");
        b.AppendLine($"Organisation: {OrNone(orgName)}");
        b.AppendLine($"Project: {OrNone(projectName)}");
        b.AppendLine($"Team: {OrNone(teamName)}");
        b.AppendLine();
        b.AppendLine($"Desktop: {OrNone(desktopVersion)}");
        b.AppendLine($"Server: {OrNone(apiEnvironment)}");
        // The report time goes through the same conversion, so a time passed with no kind is
        // printed as UTC.
        b.AppendLine($"Reported: {Utc(nowUtc)}");

        return b.ToString();
    }

    /// <summary>
    /// The mailto link with the support address, subject and report filled in. A body longer
    /// than <paramref name="maxBodyChars"/> is cut short, and then says where the full report is.
    /// </summary>
    public static string SupportMailto(string subject, string body, string reportFilePath, int maxBodyChars = MaxMailBodyChars)
    {
        // A null body is treated as empty, so the length check and escaping below never see null.
        body ??= "";
        if (body.Length > maxBodyChars)
        {
            // The cut counts raw characters before escaping, so the link itself can be much
            // longer, and the added notes go past the limit.
            body = body[..maxBodyChars] + System.Environment.NewLine + "... (cut short)";
            if (!string.IsNullOrWhiteSpace(reportFilePath))
                body += System.Environment.NewLine + "The full report is in " + reportFilePath + ". Please attach it.";
        }

        // Subject and body are both percent-escaped, so spaces, ampersands and line breaks cannot
        // end the query early; a null subject becomes empty.
        return $"mailto:{SupportEmail}?subject={System.Uri.EscapeDataString(subject ?? "")}&body={System.Uri.EscapeDataString(body)}";
    }
}
