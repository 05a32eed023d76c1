namespace Telbevex.Base.Business;

/// <summary>
/// Why one configuration item is alerted: a flag set, shown in red, orange, yellow or grey.
/// <c>None</c> means no alert.
/// </summary>
/// <remarks>
/// <see cref="Flag.ScopeFolderMissing"/> and <see cref="Flag.PickedFoldersMatchNothing"/> are the two visibility alerts:
/// a levels or folder scope whose every folder has vanished, and a picked scope none of whose
/// folders matches any of its workers today. Neither is in <see cref="ComputedMask"/>.
/// </remarks>
public class ConfigAlert
{
    /// <summary>
    /// Bits combine: one item can carry several reasons at once, stored as an int mask.
    /// </summary>
    [Flags]
    public enum Flag
    {
        None = 0,
        MissingReference = 1,   // a reference is gone
        NoIndexSlot = 1 << 1,   // a level holds no column in the activity index, loading is slower
        IndexNotReady = 1 << 2, // the index is unbuilt, unfinished or owed a refresh
        MissingTree = 1 << 3,   // a saved scope reports its pivot tree gone
        LevelNotOnAnyTree = 1 << 4, // a saved scope holds a level no tree carries
        NotInTypesTree = 1 << 5,    // an Activity Type no folder holds
        Stale = 1 << 6,             // nobody has used or changed it for more than 3 months
        ScopeFolderMissing = 1 << 7,        // a levels or folder scope with no folder left
        PickedFoldersMatchNothing = 1 << 8, // a picked scope whose every folder matches no worker today
    }

    /// <summary>Every bit that counts as a problem: all but the two visibility alerts.</summary>
    public const Flag ComputedMask = Flag.MissingReference | Flag.NoIndexSlot | Flag.IndexNotReady
        | Flag.MissingTree | Flag.LevelNotOnAnyTree | Flag.NotInTypesTree | Flag.Stale;

    /// <summary>Which level carries the findings text for a kind; 0 for a kind without one (<see cref="IsCheckedKind"/>, <see cref="ConfigProblemList.Build"/>).</summary>
    public static int FindingsAttId(int objType) => objType switch
    {
        (int)Objects.ObjTypes.ActivityRuleset => 1054,
        (int)Objects.ObjTypes.PivotTree => 1425,
        (int)Objects.ObjTypes.PivotTreeSavedScope => 1476,
        _ => 0,
    };

    /// <summary>Whether this app has a reading for these items: the three kinds FindingsAttId names.</summary>
    public static bool IsCheckedKind(int objType) => FindingsAttId(objType) != 0;

    /// <summary>The kind's name for the headline and its tooltip.</summary>
    public static string KindName(int objType) => objType switch
    {
        (int)Objects.ObjTypes.ActivityRuleset => "Activity Type",
        (int)Objects.ObjTypes.PivotTree => "Pivot tree",
        (int)Objects.ObjTypes.PivotTreeSavedScope => "Saved scope",
        _ => "Item",
    };

    /// <summary>Whether a mask carries any bit of <see cref="ComputedMask"/>.</summary>
    public static bool HasProblem(int e) => (e & (int)ComputedMask) != 0;

    /// <summary>The headline above a findings list, one per kind.</summary>
    public static string Heading(int objType) => objType switch
    {
        (int)Objects.ObjTypes.ActivityRuleset => "This Activity Type has a problem",
        (int)Objects.ObjTypes.PivotTree => "This pivot tree has a problem",
        (int)Objects.ObjTypes.PivotTreeSavedScope => "This saved scope has a problem",
        _ => "This item has a problem",
    };

    /// <summary>The headline and its subline for one bit.</summary>
    public static (string Header, string SubHeader) Describe(Flag bit) => bit switch
    {
        Flag.MissingReference => ("Missing reference", "It points at something that no longer exists."),
        Flag.MissingTree => ("Pivot tree missing", "The pivot tree this saved scope was made from no longer exists."),
        Flag.LevelNotOnAnyTree => ("Level not on any tree", "This saved scope uses a level that no pivot tree has any more."),
        Flag.NotInTypesTree => ("Not in the Activity Types tree", "Nobody can see this Activity Type, because no folder holds it."),
        Flag.Stale => ("Consider deleting", "Nobody has used or changed this for more than 3 months."),
        Flag.NoIndexSlot => ("Loads slowly", "A level has no slot in the activity index, so it loads slowly."),
        Flag.IndexNotReady => ("Index not ready", "The activity index is unbuilt, unfinished or owed a refresh."),
        _ => ("", ""),
    };

    /// <summary>Red, then orange, yellow, grey.</summary>
    private static (int R, int G, int B) ColourOf(Flag bit) => bit switch
    {
        Flag.MissingReference or Flag.MissingTree => (255, 0, 0),
        Flag.LevelNotOnAnyTree or Flag.NotInTypesTree => (255, 110, 0),
        Flag.NoIndexSlot or Flag.IndexNotReady => (255, 215, 0),
        Flag.Stale => (128, 128, 128),
        _ => (0, 0, 0)
    };

    /// <summary>The worst bit first: which headline and colour an item holding several takes.</summary>
    private static readonly Flag[] WorstFirst =
    {
        Flag.MissingReference, Flag.MissingTree, Flag.LevelNotOnAnyTree, Flag.NotInTypesTree, Flag.Stale, Flag.NoIndexSlot, Flag.IndexNotReady,
    };

    /// <summary>The findings text's lines if it has any, else the descriptions of the bits its mask carries, each line trimmed and empty ones dropped.</summary>
    public static IReadOnlyList<string> ReasonLines(int e, string? findings)
    {
        // Findings text, when present, replaces the bit descriptions entirely, whatever the mask
        // says.
        var lines = (findings ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        if (lines.Count > 0) return lines;
        // Fallback lines follow WorstFirst, so the worst reason comes first whatever the bit
        // order.
        foreach (var bit in WorstFirst)
        {
            if ((e & (int)bit) == 0) continue;
            var (header, sub) = Describe(bit);
            lines.Add($"{header}: {sub}");
        }
        return lines;
    }

    /// <summary>The headline, then the reasons under it.</summary>
    public static string ToolTip(int objType, int e, string? findings) =>
        Heading(objType) + "\n" + string.Join("\n", ReasonLines(e, findings));

    /// <summary>The pill's colour, the worst reason's; black when no bit is known.</summary>
    public byte colorR { get; private set; }

    /// <see cref="colorR"/>
    public byte colorG { get; private set; }

    /// <see cref="colorR"/>
    public byte colorB { get; private set; }

    /// <summary>The headline above the findings, the worst reason's; "Unknown" when no bit is known.</summary>
    public string Header { get; private set; }

    /// <summary>The headline's subline, the worst reason's; "Unknown alerts" when no bit is known.</summary>
    public string SubHeader { get; private set; }

    /// <summary>The flags this alert was made from.</summary>
    public Flag Flags { get; private set; }

    public ConfigAlert(Flag flags)
    {
        Flags = flags;
        // Flags.None is the default of the array's element type, so no matching bit yields None;
        // the visibility bits are not in WorstFirst and alone count as unknown.
        var worst = WorstFirst.FirstOrDefault(b => (flags & b) != 0);
        if (worst == Flag.None)
        {
            Header = "Unknown";
            SubHeader = "Unknown alerts";
            colorB = colorG = colorR = 0;
            return;
        }
        (Header, SubHeader) = Describe(worst);
        var (r, g, b) = ColourOf(worst);
        colorR = (byte)r;
        colorG = (byte)g;
        colorB = (byte)b;
    }

    /// <summary>A mask as flags, number for number.</summary>
    public static Flag FromE(int e) => (Flag)e;
}
