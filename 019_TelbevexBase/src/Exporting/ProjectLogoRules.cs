using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Exporting;

/// <summary>One logo attachment row: which blob, what to call it, and where it sits in the list.</summary>
public sealed record ProjectLogo(int BlobFileId, string Name, int Seq);

/// <summary>
/// Picking the logo for an export, kept free of the database so it can be tested
/// on its own. The shape: the project's first logo is its default; an Activity
/// Type folder may pick one of the project's logos as its own; and when nothing is
/// picked — folder or project — the project default is used.
/// </summary>
/// <remarks>
/// Resolution runs innermost-out and stops at the first hit. A folder's pick only counts
/// if that logo is still attached to the project — the logo files are per-project, but
/// a pick could in principle point at one that has since been removed. The walk is capped
/// at <see cref="MaxWalkSteps"/> because the folder tree is arbitrarily deep; a parent
/// link that never resolves to the project just means "no project above".
/// </remarks>
public static class ProjectLogoRules
{
    /// <summary>Deeper than any real tree; exists only so a stale self-referencing link cannot spin.</summary>
    public const int MaxWalkSteps = 64;

    /// <summary>The project's default logo: the one listed first.</summary>
    public static ProjectLogo? Default(IEnumerable<ProjectLogo> logos) =>
        logos.OrderBy(l => l.Seq).ThenBy(l => l.BlobFileId).FirstOrDefault();

    /// <summary>
    /// The logo bytes an export should carry. <paramref name="parentOf"/> and
    /// <paramref name="folderPick"/> are keyed by Ruleset id — the Activity Type tier is a
    /// Ruleset row of type "AT" — and may contain ids that no longer exist; an unknown id
    /// simply ends the walk.
    /// </summary>
    public static int? ResolveBlobId(int rulesetId,
        int projectId,
        IReadOnlyDictionary<int, int> parentOf,
        IReadOnlyDictionary<int, int> folderPick,
        IReadOnlyList<ProjectLogo> logos)
    {
        // With no logos attached there is nothing to fall back to, so a folder pick cannot apply
        // either and the result is null.
        if (logos.Count == 0)
            return null;

        // Picks are checked against this set, so a folder pick naming a logo no longer attached is
        // skipped and the walk continues upward.
        var attached = logos.Select(l => l.BlobFileId).ToHashSet();

        var id = rulesetId;
        for (var step = 0; step < MaxWalkSteps; step++)
        {
            // The walk ends on an unknown id, on reaching the project, or on a self-link; the
            // rulesetId's own pick is never read, only those of its ancestors.
            if (!parentOf.TryGetValue(id, out var parent) || parent == projectId || parent == id)
                break;

            // The nearest ancestor with a valid pick wins, so an inner folder overrides any folder
            // above it.
            if (folderPick.TryGetValue(parent, out var picked) && attached.Contains(picked))
                return picked;

            id = parent;
        }

        // Reached when no ancestor has a valid pick or the step cap runs out; the lowest Seq, ties
        // broken by BlobFileId, is used.
        return Default(logos)?.BlobFileId;
    }

    /// <summary>Where a newly attached logo lands in the list: after the last one already there.</summary>
    public static int NextSeq(IEnumerable<ProjectLogo> logos)
    {
        // Null marks an empty list, so the first logo gets Seq 0 rather than 1.
        int? last = null;
        foreach (var logo in logos)
            last = last is null ? logo.Seq : Math.Max(last.Value, logo.Seq);
        // Seqs 0, 3 and 1 give 4; gaps are kept, not filled.
        return last is null ? 0 : last.Value + 1;
    }

    /// <summary>
    /// The Seq rewrites needed to make <paramref name="blobFileId"/> the first logo,
    /// keeping the rest in their current order and skipping rows already in the right
    /// place so nothing is written that hasn't changed.
    /// </summary>
    public static IReadOnlyList<(int BlobFileId, int Seq)> MakeDefault(
        IEnumerable<ProjectLogo> logos,
        int blobFileId)
    {
        // Same order as Default, so the rewrite matches what is shown as first.
        var ordered = logos.OrderBy(l => l.Seq).ThenBy(l => l.BlobFileId).ToList();
        var found = ordered.FirstOrDefault(l => l.BlobFileId == blobFileId);
        // A blob not attached yields no writes rather than an error.
        if (found is null)
            return [];

        var writes = new List<(int, int)>();
        if (found.Seq != 0)
            writes.Add((blobFileId, 0));

        // The rest are renumbered densely from 1 in their current order; with Seqs 0, 2 and 5 and
        // the Seq 5 logo made default, the writes are (that logo, 0), (first, 1) and (second, 2).
        var next = 1;
        foreach (var logo in ordered)
        {
            if (logo.BlobFileId == blobFileId)
                continue;
            // Only changed rows are written; a logo already at its new number is left alone.
            if (logo.Seq != next)
                writes.Add((logo.BlobFileId, next));
            next++;
        }

        return writes;
    }

    /// <summary>
    /// What it says to remove a logo, given the Activity Type folders that have picked it:
    /// how many folders, and what it means for them. Kept away from Excel so the wording is
    /// testable and can't drift from the action.
    /// </summary>
    public static string RemoveQuestion(string logoName, IReadOnlyList<string> folderNames)
    {
        // With no folder using the logo, the question carries no count or fallback note.
        if (folderNames.Count == 0)
            return "Remove logo " + logoName + "?";

        // The count and the pronoun in the fallback follow the folder count, so one folder reads
        // "uses it" and "it will go back".
        var uses = folderNames.Count == 1
            ? "1 Activity Type folder uses it"
            : $"{folderNames.Count} Activity Type folders use it";

        var fallback = folderNames.Count == 1
            ? "it will go back to the project default"
            : "they will go back to the project default";

        // Folder names are listed as given, separated by commas.
        return $"Remove logo {logoName}? {uses} ({string.Join(", ", folderNames)}); {fallback}.";
    }

    /// <summary>A folder's own cell reads its picked logo directly.</summary>
    public static string? FolderTooltip(string? pickedLogoName)
        => string.IsNullOrWhiteSpace(pickedLogoName) ? null : "PDF logo: " + pickedLogoName;

    /// <summary>
    /// What the folder's Logo cell reads when <em>no</em> logo is picked — which is the state a
    /// folder is in by default. It shows what export will actually use and where it came from:
    /// the logo and the folder whose pick it is (or "no logo" when the project has none to fall
    /// back to).
    /// </summary>
    public static string InheritedLine(string? inheritedLogoName, string? fromFolderName)
        => string.IsNullOrWhiteSpace(inheritedLogoName)
            ? "Inherited now: no logo"
            : string.IsNullOrWhiteSpace(fromFolderName)
                ? "Inherited now: project default (" + inheritedLogoName + ")"
                : $"Inherited now: {inheritedLogoName} (from folder {fromFolderName})";
}
