using System;
using System.IO;
using System.Threading.Tasks;

using Telbevex.Base.ViewModels.ActivityDetails.Drafts;

namespace Telbevex.UI.Core.ActivityDetails.Drafts;

/// <summary>
///     A draft per file, under one root: the whole store for the desktop client, and a test's
///     temp folder for the rest.
/// </summary>
/// <remarks>
///     Pure <c>System.IO</c>; no UI reference, so it runs on every platform that runs this
///     assembly.
/// </remarks>
public sealed class JsonFileActivityDraftStore : IActivityDraftStore
{
    private readonly string _root;

    /// <summary>
    /// Only blank or whitespace roots are refused; the folder itself is created lazily on the first
    /// save.
    /// </summary>
    public JsonFileActivityDraftStore(string root)
    {
        if (string.IsNullOrWhiteSpace(root)) throw new ArgumentException("A root folder is needed.", nameof(root));
        _root = root;
    }

    /// <summary>Where the desktop client keeps its drafts.</summary>
    /// <remarks>
    ///     Not the HTTP cache: that one is disposable, and a draft is the user's unsaved work.
    ///     <c>LocalApplicationData</c> rather than roaming, because a draft of half-entered field
    ///     data has no business being synchronised to every machine the profile reaches.
    /// </remarks>
    public static string DesktopRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ActivityExchange", "Drafts");

    public string Root => _root;

    /// <summary>
    /// One folder per user, then per project, with one file per activity: for user 7, project 12
    /// and activity 345 this gives root/7/12/345.json.
    /// </summary>
    public string PathFor(ActivityDraftKey key)
        => Path.Combine(_root, key.UserTelbevexId.ToString(), key.ProjectId.ToString(), key.ActivityId + ".json");

    public async System.Threading.Tasks.Task<ActivityDraft?> LoadAsync(
        ActivityDraftKey key,
        System.Threading.CancellationToken ct = default)
    {
        // An invalid key has no file of its own, so it reads as no draft rather than throwing.
        if (!key.IsValid) return null;

        var path = PathFor(key);
        if (!File.Exists(path)) return null;

        string json;
        try
        {
            json = await File.ReadAllTextAsync(path, ct);
        }
        catch (IOException)
        {
            // Being written right now by another instance of this app. The next load finds it.
            return null;
        }

        var draft = ActivityDraftJson.TryDeserialize(json);
        // The key check catches a file that parses but was copied or moved under another
        // activity's name.
        if (draft == null || draft.Key != key)
        {
            // Unreadable, or not what it claims to be. It can never be worth showing, and leaving
            // it makes every later open look for it again - so it goes.
            TryDelete(path);
            return null;
        }

        return draft;
    }

    public async System.Threading.Tasks.Task SaveAsync(
        ActivityDraft draft,
        System.Threading.CancellationToken ct = default)
    {
        if (!draft.Key.IsValid)
        {
            throw new ArgumentException($"A draft needs a user, project and activity ({draft.Key}).", nameof(draft));
        }

        var path = PathFor(draft.Key);
        // Builds the user and project folders on the first save for that pair.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        // A sibling that no open ever reads, because the name is what an open looks up - and it
        // sits next to its target, so the rename is the same volume and therefore atomic. The
        // rename keeps a reader from ever seeing half a file.
        var tempPath = path + ".tmp";
        // Cancellation during this write can leave a .tmp behind; DeleteExpiredAsync sweeps it
        // once it is old enough.
        await File.WriteAllTextAsync(tempPath, ActivityDraftJson.Serialize(draft), ct);
        File.Move(tempPath, path, overwrite: true);
    }

    /// <summary>
    /// Synchronous under a Task signature; a failed delete is swallowed by TryDelete.
    /// </summary>
    public Task DeleteAsync(ActivityDraftKey key, System.Threading.CancellationToken ct = default)
    {
        if (key.IsValid) TryDelete(PathFor(key));
        return Task.CompletedTask;
    }

    public async System.Threading.Tasks.Task<int> DeleteExpiredAsync(
        DateTime nowUtc,
        System.Threading.CancellationToken ct = default)
    {
        // No root means nothing was ever saved, so there is nothing to expire.
        if (!Directory.Exists(_root)) return 0;

        var deleted = 0;
        foreach (var path in Directory.EnumerateFiles(_root, "*.json", SearchOption.AllDirectories))
        {
            // Checked once per file, so a cancelled sweep stops between files and never in the
            // middle of a delete.
            ct.ThrowIfCancellationRequested();

            ActivityDraft? draft;
            try
            {
                draft = ActivityDraftJson.TryDeserialize(await File.ReadAllTextAsync(path, ct));
            }
            catch (IOException)
            {
                // A file that is locked right now is left for the next sweep.
                continue;
            }

            // An unreadable draft has no SavedAtUtc to judge by - its age is the file's.
            var expired = draft != null
                ? ActivityDraftRules.IsExpired(draft, nowUtc)
                : nowUtc - File.GetLastWriteTimeUtc(path) >= ActivityDraftRules.KeepFor;

            // Only .json deletions are counted; removed .tmp leftovers are not.
            if (expired && TryDelete(path)) deleted++;
        }

        // A .tmp this old is left over from a write that never finished.
        foreach (var path in Directory.EnumerateFiles(_root, "*.json.tmp", SearchOption.AllDirectories))
        {
            // Uses the same retention period as drafts, so a write still in progress is never
            // swept.
            if (nowUtc - File.GetLastWriteTimeUtc(path) >= ActivityDraftRules.KeepFor) TryDelete(path);
        }

        return deleted;
    }

    /// <summary>
    /// Returns false for a file that is already gone or cannot be deleted, and never throws for
    /// those cases.
    /// </summary>
    private static bool TryDelete(string path)
    {
        try
        {
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
