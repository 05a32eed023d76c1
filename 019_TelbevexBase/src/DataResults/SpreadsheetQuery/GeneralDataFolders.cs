using Telbevex.Base.DataResults;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>One of the folders above the general-data attributes: a caption and the attributes it
/// holds.</summary>
/// <param name="Key">The folder's stable key.</param>
/// <param name="Name">The caption shown above the tick-boxes.</param>
/// <param name="Columns">The attributes the folder holds, in order.</param>
public sealed record SpreadsheetGeneralFolder(
    string Key, string Name, IReadOnlyList<QueryColumn.GeneralDataAttributes> Columns);

/// <summary>The general-data folders and how their open state is shown and kept.</summary>
public static class SpreadsheetGeneralFolders
{
    /// <summary>The folders, in the order they appear — Activity, Status and history, Dates,
    /// Teams and people and Comments and files — each holding its attributes in order.</summary>
    public static IReadOnlyList<SpreadsheetGeneralFolder> All { get; } = new List<SpreadsheetGeneralFolder>
    {
        new("activity", "Activity", new[]
        {
            QueryColumn.GeneralDataAttributes.ActivityId,
            QueryColumn.GeneralDataAttributes.ActivityType,
            QueryColumn.GeneralDataAttributes.AdhocCustomDescription,
            QueryColumn.GeneralDataAttributes.ActivityLink,
            QueryColumn.GeneralDataAttributes.PivotTag1,
            QueryColumn.GeneralDataAttributes.ActivityRecurringFrequency
        }),
        new("status", "Status and history", new[]
        {
            QueryColumn.GeneralDataAttributes.ActivityStatus,
            QueryColumn.GeneralDataAttributes.ExecutionTeamStatus,
            QueryColumn.GeneralDataAttributes.StatusDate,
            QueryColumn.GeneralDataAttributes.CurrentlySittingWith,
            QueryColumn.GeneralDataAttributes.LatestMilestone,
            QueryColumn.GeneralDataAttributes.Milestones,
            QueryColumn.GeneralDataAttributes.ChangeLog
        }),
        new("dates", "Dates", new[]
        {
            QueryColumn.GeneralDataAttributes.DateDue,
            QueryColumn.GeneralDataAttributes.DaysUntilDue,
            QueryColumn.GeneralDataAttributes.DaysOverdue,
            QueryColumn.GeneralDataAttributes.DateCreated,
            QueryColumn.GeneralDataAttributes.DateModified,
            QueryColumn.GeneralDataAttributes.DateLastActivityPDFUploaded
        }),
        new("teams", "Teams and people", new[]
        {
            QueryColumn.GeneralDataAttributes.ExecutionTeam,
            QueryColumn.GeneralDataAttributes.SignoffTeams,
            QueryColumn.GeneralDataAttributes.AssignedTeamMembers
        }),
        new("comments", "Comments and files", new[]
        {
            QueryColumn.GeneralDataAttributes.Comments,
            QueryColumn.GeneralDataAttributes.Attachments
        })
    };

    /// <summary>The attributes of a folder that may be offered: the execution team's status is left out
    /// unless it may be offered.</summary>
    /// <param name="folder">The folder.</param>
    /// <param name="offersExecutionTeamStatus">True when the execution team's status may be
    /// offered.</param>
    public static IEnumerable<QueryColumn.GeneralDataAttributes> ColumnsShown(
        SpreadsheetGeneralFolder folder, bool offersExecutionTeamStatus)
        => folder.Columns.Where(gd => offersExecutionTeamStatus || gd !=
            QueryColumn.GeneralDataAttributes.ExecutionTeamStatus);

    /// <summary>The badge a folder's header carries when it is not open: how many attributes it holds, or
    /// how many of them are ticked once any is.</summary>
    /// <param name="isOpen">True when the folder is already open.</param>
    /// <param name="columns">The attributes the folder holds.</param>
    /// <param name="ticked">How many of them are ticked.</param>
    public static string Badge(bool isOpen, int columns, int ticked) =>
        isOpen ? "" : ticked > 0 ? $"{ticked} ticked" : columns.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>True when a folder starts open: when something in it is already ticked, or when the user
    /// last left it open.</summary>
    /// <param name="anyTicked">True when any of the folder's attributes is ticked.</param>
    /// <param name="leftOpen">True when the user last left the folder open.</param>
    public static bool StartsOpen(bool anyTicked, bool leftOpen) => anyTicked || leftOpen;

    /// <summary>Reads back the stored list of the folders left open, keeping only the keys that name a
    /// folder.</summary>
    /// <param name="saved">The stored list: the folder keys ','-joined.</param>
    public static HashSet<string> ParseOpen(string saved)
    {
        // Ordinal matching means stored keys must match folder keys exactly, including case.
        var known = new HashSet<string>(All.Select(f => f.Key), StringComparer.Ordinal);
        // Blank entries, stray spaces and keys naming no folder are dropped, so an old or
        // hand-edited list can never open a folder that does not exist. A null list yields no open
        // folders.
        return new HashSet<string>((saved ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(known.Contains), StringComparer.Ordinal);
    }

    /// <summary>The stored form of the folders left open, in page order.</summary>
    /// <param name="openKeys">The keys of the folders left open.</param>
    public static string SerialiseOpen(IEnumerable<string> openKeys)
    {
        var open = new HashSet<string>(openKeys, StringComparer.Ordinal);
        // Output follows the order of All, not the order given, and each key appears once; unknown
        // keys are dropped. For example, {"dates","activity"} is stored as "activity,dates".
        return string.Join(",", All.Where(f => open.Contains(f.Key)).Select(f => f.Key));
    }
}
