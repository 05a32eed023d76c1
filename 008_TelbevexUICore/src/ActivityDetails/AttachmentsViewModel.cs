/*
 * Loads the attachments from an activity's user-driven events, fetching those events if the
 * activity lacks them, and orders them by sequence numbers read from saved activity-to-blob
 * relations. LoadAsync remembers the activity and fills UdeItems and OrderedAttachments.
 * SaveSequenceAsync uses that remembered activity to write one relation per attachment, so it
 * returns false until LoadAsync has run.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails;

/// <summary>
/// Loads and orders the attachments of an activity's user-driven events and
/// saves the chosen attachment sequence.
/// </summary>
public class AttachmentsViewModel
{
    private readonly AeToolset              _ae;
    private readonly IFileCache             _files;
    private readonly ISessionContext        _session;
    private readonly IDialogService         _dialogs;
    private readonly INotificationService   _notifications;
    private readonly IActivityNavigator     _navigator;
    private readonly IAttachmentFactory     _attachments;
    /// <summary>
    /// Set by LoadAsync and read by SaveSequenceAsync as the parent id of the relations it writes.
    /// </summary>
    private ActivityInstance? _ai;

    public AttachmentsViewModel(
        AeToolset              ae,
        IFileCache             files,
        ISessionContext        session,
        IDialogService         dialogs,
        INotificationService   notifications,
        IActivityNavigator     navigator,
        IAttachmentFactory     attachments)
    {
        _ae            = ae;
        _files         = files;
        _session       = session;
        _dialogs       = dialogs;
        _notifications = notifications;
        _navigator     = navigator;
        _attachments   = attachments;
    }

    public List<HistoryItemViewModel> UdeItems { get; } = new();
    public List<AttachmentFileObject> OrderedAttachments { get; } = new();
    public bool HasAttachments => OrderedAttachments.Count > 0;

    public async Task LoadAsync(ActivityInstance ai)
    {
        _ai = ai;
        UdeItems.Clear();
        OrderedAttachments.Clear();

        if (ai.UserDrivenEvents == null)
        {
            // If fetching the events fails, the load stops without any message and leaves both
            // lists empty.
            try { ai.UserDrivenEvents = await _ae.GetUserEventsForActivityAsync(ai.id, _session.TeamAEId, true); }
            catch (Exception) { return; }
        }

        // Pull any saved seq-ordering relations (parent=aiId, child=blobId → Seq).
        // Falls back to natural order when no rels exist yet.
        var seqRels = await _ae.GetRelChildMatchesAsync((int)RelTypes.ActivityInstance_BlobFile, new List<int> { ai.id });
        // Maps blob id to saved Seq. A blob id repeated among the relations would make
        // ToDictionary throw.
        var savedSeqs = new Dictionary<int, int>();
        if (seqRels != null && seqRels.Count > 0)
            savedSeqs = seqRels.ToDictionary(r => r.idC, r => r.Seq);

        var allFiles = new List<AttachmentFileObject>();
        foreach (var ude in ai.UserDrivenEvents)
        {
            // Events without files add no history item, so UdeItems holds only events that carry
            // attachments.
            if (ude.Files == null || ude.Files.Count == 0) continue;
            var item = new HistoryItemViewModel(ude, false, true, _ae, _files, _session, _dialogs, _notifications, _navigator, _attachments);
            UdeItems.Add(item);
            foreach (var f in item.Attachments)
            {
                if (f.Blob == null) continue;
                // A saved Seq overwrites the blob's own AttachmentSequence, and blobs without a
                // relation keep theirs.
                if (savedSeqs.TryGetValue(f.Blob.id, out var seq)) f.Blob.AttachmentSequence = seq;
                allFiles.Add(f);
            }
        }

        // Sequence 0 counts as unset and sorts last. OrderBy is stable, so ties keep event and
        // file order. For example, sequences 2, 0, 1 give the file with 1, then 2, then 0.
        OrderedAttachments.AddRange(allFiles.OrderBy(f => f.Blob!.AttachmentSequence == 0 ? int.MaxValue : f.Blob.AttachmentSequence));
    }

    public async Task<bool> SaveSequenceAsync(IReadOnlyList<(AttachmentFileObject File, int Seq)> ordered)
    {
        if (_ai == null) return false;
        try
        {
            // Relations are written one at a time. If one write throws, those already written stay
            // and the rest are skipped.
            foreach (var (att, seq) in ordered)
                await _ae.CreateOrUpdateRelAsync(_ai.id, att.Blob!.id, 80, 0, 0, seq);
            _notifications.Notify("Saved", "Attachment sequence saved.", NotificationCategory.Success);
            return true;
        }
        catch (Exception ex)
        {
            _notifications.Notify("Error", ex.Message, NotificationCategory.Error);
            return false;
        }
    }
}
