/*
 * Presents one change-log entry as a view model. It wraps a UserDrivenEvent and turns it into
 * text, icon and visibility values for a view, and it holds that entry's attachments and their
 * file commands. The event constructor builds the attachments through the factory and wires the
 * delete, open and rename commands. The single-attachment constructor leaves ude null, so most
 * event-based properties fall back to empty or default values, and it wires only the open command.
 * The caller then calls SetIcons and SetIsPresentation and sets the position flags. The delete and
 * rename handlers change local state only after the AeToolset call reports success.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Telbevex.UI.Core.ActivityDetails;

public class HistoryItemViewModel : BusyViewModelBase, IChangeLogEntry
{
   
    /// <summary>
    /// All six services are assigned only by the private constructor, which both public
    /// constructors chain to.
    /// </summary>
    readonly AeToolset _ae;
    readonly IFileCache _files;
    readonly ISessionContext _session;
    readonly IDialogService _dialogs;
    readonly INotificationService _notifications;
    readonly IActivityNavigator _navigator;
    /// <summary>
    /// Holds the result of Wording. It is null until the first read and is never recomputed, so
    /// later changes to ude or Attachments leave ActionText and DetailText as they were.
    /// </summary>
    ChangeLogWording? _wording;

    public UserDrivenEvent ude { get; set; }

    /// <summary>
    /// Joins the non-blank values of SystemHeader, Who, Date and Comment with ", ", in that order.
    /// </summary>
    public override string ToString()
    {
        if (ude == null) return "";
        var parts = new List<string>(4);
        if (!string.IsNullOrWhiteSpace(SystemHeader)) parts.Add(SystemHeader);
        if (!string.IsNullOrWhiteSpace(Who)) parts.Add(Who);
        if (!string.IsNullOrWhiteSpace(Date)) parts.Add(Date);
        if (!string.IsNullOrWhiteSpace(Comment)) parts.Add(Comment);
        return parts.Count > 0 ? string.Join(", ", parts) : base.ToString() ?? "";
    }

    public string ActivityCountComment => ude != null ? ude.ActivityCountComment : "";
   
    /// <summary>
    /// Shown only for bulk events that touch two or more activities.
    /// </summary>
    public bool IsActivityCountVisible => ude != null && ude.ActivityCount > 1;

    /// <summary>
    /// A key, not a brush.
    /// </summary>
    public string CommentBrushKey => ude != null && ude.UserComment != null && ude.UserComment.Length > 0 ? "Text" : "TextMuted";

 
    public HistoryIconSlot Icon1 { get; private set; }
    public HistoryIconSlot Icon2 { get; private set; }
    public HistoryIconSlot Icon3 { get; private set; }
    /// <summary>
    /// The arrow between the first two icons appears only when both slots are filled.
    /// </summary>
    public bool ShowIcon12Arrow => Icon1 != null && Icon2 != null;

    public bool ShowIcon1 => Icon1 != null;
   
    public bool ShowIcon2 => Icon2 != null;
   
    public bool ShowIcon3 => Icon3 != null;

    /// <summary>
    /// Whether the open button shows at all.
    /// </summary>
    public bool IsOpenVisible { get; set; }

    public bool IsPresentation { get; private set; }

    public string OpenInSpreadsheetCaption { get; private set; }

  
    public bool IsOpenInSpreadsheetVisible { get; private set; }

    public bool ShowAttachmentsOnly { get; set; }

    /// <summary>
    /// Falls back to "No comment." for a null or empty comment. Unlike UserComment, this value is
    /// not trimmed.
    /// </summary>
    public string Comment => ude == null || ude.UserComment == null || ude.UserComment.Length == 0 ? "No comment." : ude.UserComment;
    
    /// <summary>
    /// With no event, 0 is passed as the event code.
    /// </summary>
    public string SystemHeader => UserDrivenEvent.GetSystemHeader(ude?.E ?? 0);
   
    /// <summary>
    /// Three cases. With no system comment, the activity-count comment is shown alone. With both
    /// comments, they are joined by a newline, e.g. "Moved" and "3 activities" give "Moved",
    /// newline, "3 activities". With only a system comment, it is shown as is.
    /// </summary>
    public string SystemComment => ude == null ? "" :
                                    ude.SystemComment == null || ude.SystemComment.Length == 0 ? ude.ActivityCountComment :
                                    ude.ActivityCountComment != null && ude.ActivityCountComment.Length > 0 ? ude.SystemComment + Environment.NewLine + ude.ActivityCountComment :
                                    ude.SystemComment;

  
    public string id => ude != null ? ude.id.ToString() : "";
   
    public DateTime DateLastModified => ude != null ? ude.DateLastModified : default;
   
    /// <summary>
    /// A receipt id of 0 counts as none and gives "".
    /// </summary>
    public string Receipt_id => ude != null && ude.Receipt_id != 0 ? $"Transaction id: {ude.Receipt_id}" : "";
    
    public int UserTelbevex_id => ude != null ? ude.UserTelbevex_id : 0;
   
    public string Date => ude != null ? ude.Date : "";
  
    public string ShortDate => ude != null ? DateLastModified.ToLocalTime().ToString("d MMM yyyy") : "";
  
    public string UserComment => (ude?.UserComment ?? "").Trim();
  
    public bool HasUserComment => UserComment.Length > 0;
  
    /// <summary>
    /// Needs a positive id and a looked-up name that is neither empty nor the literal "No user
    /// found".
    /// </summary>
    public bool HasKnownUser => UserTelbevex_id > 0 && !string.IsNullOrEmpty(User) && User != "No user found";

    public string Time => ude != null ? ude.Time : "";
  
    public string Team => ude != null ? ude.Team : "";

    /// <summary>
    /// The whole lookup is the abstraction's `UsernameForId` (see ISessionContext).
    /// </summary>
    public string User => _session.UsernameForId(UserTelbevex_id);

    public DateTime LocalWhen => ude != null ? ude.DateLastModified.ToLocalTime() : default;
   
    public string ShortTime => ude != null ? ChangeLogTimeline.ShortTime(LocalWhen) : "";
    
    public string DayText => ude != null ? ChangeLogTimeline.DayText(LocalWhen) : "";

    public bool ShowDayHeader { get; set; }

    /// <summary>
    /// These two are per-position state: where this is the first card in the log there is no
    /// line drawn above it, and where it is the last there is none drawn below.
    /// </summary>
    public bool IsFirstInLog { get; set; }
   
    public bool IsLastInLog { get; set; }
   
    public bool ShowLineAbove => !IsFirstInLog;
   
    public bool ShowLineBelow => !IsLastInLog;
   
    /// <summary>
    /// A day header gets a line through it only when a card sits above it.
    /// </summary>
    public bool ShowLineThroughDayHeader => ShowDayHeader && !IsFirstInLog;
   
    /// <summary>
    /// A system author name from HistoryIcons takes precedence. The session lookup in User is used
    /// only when that returns null.
    /// </summary>
    public string Who => HistoryIcons.SystemAuthorName(UserTelbevex_id) ?? User;
   
    public bool HasTeam => !string.IsNullOrWhiteSpace(Team);
   
    /// <summary>
    /// Maps a raw state number to an app-scope state through ChangeLogTimeline, using the session's
    /// lookup.
    /// </summary>
    ActivityStateForAppScope BucketFor(int state)
    {
        return ChangeLogTimeline.Bucket(state, _session.GetActivityStateForAppScope);
    }

    public bool IsStateChange => ude != null && ChangeLogTimeline.IsStateChange(UserTelbevex_id, ude.E, ude.StateBefore, ude.StateAfter, _session.GetActivityStateForAppScope);

 
    /// <summary>
    /// AfterSlot and BeforeSlot are rebuilt on every read. BeforeSlot is null when the before state
    /// has no bucket, and that hides the before part through ShowBefore.
    /// </summary>
    public HistoryIconSlot AfterSlot => !IsStateChange ? null : new HistoryIconSlot(BucketFor(ude.StateAfter), null, null);

   
    public HistoryIconSlot BeforeSlot => IsStateChange && BucketFor(ude.StateBefore) is ActivityStateForAppScope s ? new HistoryIconSlot(s, null, null) : null;

 
    public string AfterName => AfterSlot?.State?.short_name ?? "";

 
    public string BeforeName => BeforeSlot?.State?.short_name ?? "";

 
    public bool ShowBefore => BeforeSlot != null;
    
    /// <summary>
    /// Composed once from the system comment, event code, whether a user comment exists, the
    /// attachment count and whether this is a state change. With no event, both parts are empty.
    /// </summary>
    ChangeLogWording Wording => _wording ?? (_wording = ude == null ? new ChangeLogWording("", "") :
        ChangeLogSentence.Compose(ude.SystemComment, ude.E, HasUserComment, Attachments.Count, IsStateChange));

    public string ActionText => Wording.Action;
    
    public string DetailText => Wording.Detail;
   
    public string BulkText => ude != null ? ChangeLogTimeline.BulkText(ude.ActivityCount) : "";
  
    public string BulkLinkText => ude != null ? ChangeLogTimeline.BulkLinkText(ude.ActivityCount) : "";
  
    public string RefText => ude != null ? ChangeLogTimeline.RefText(ude.Receipt_id) : "";
  
    public string NotifiedText => ude != null ? ChangeLogTimeline.NotifiedText(ude.NotifiedEmails) : "";
   
    public bool HasNotified => NotifiedText.Length > 0;
   
    public ICommand FileDeleteClickedCommand { get; set; }
  
    public ICommand FileOpenClickedCommand { get; set; }
  
    public ICommand FileRenameClickedCommand { get; set; }
    
    public ICommand SpreadsheetClickedCommand { get; set; }

    #region Constructors

    #region UserDrivenEvent constructor

    /// <summary>
    /// ude must not be null here, because its ActivityCount and Files are read directly.
    /// showOpenButton sets IsOpenVisible, and showImagePreview starts thumbnail loads for image
    /// attachments.
    /// </summary>
    public HistoryItemViewModel(UserDrivenEvent ude, bool showOpenButton, bool showImagePreview, AeToolset ae, IFileCache files, ISessionContext session, IDialogService dialogs, INotificationService notifications, IActivityNavigator navigator, IAttachmentFactory attachments)
        : this(ae, files, session, dialogs, notifications, navigator)
    {
        this.ude = ude;

        IsOpenVisible = showOpenButton;

        // Bulk events get a spreadsheet button captioned with the count, e.g. ActivityCount 5
        // gives caption "5".
        if (ude.ActivityCount > 1)
        {
            OpenInSpreadsheetCaption        = ude.ActivityCount.ToString();
            IsOpenInSpreadsheetVisible      = true;
            SpreadsheetClickedCommand       = new RelayCommand<object>(SpreadsheetClicked);
        }
        else
        {
            IsOpenInSpreadsheetVisible      = false;
            
        }

        if (ude.Files != null)
        {
            foreach (BlobFile bf in ude.Files)
            {
                var afo = attachments.FromBlobFile(bf);
                afo.DisplayName = DisplayNameFor(bf);
                // Delete is shown when the current role is PV or the current user wrote this
                // event. With no current user, the id comparison is false.
                afo         .FileDeleteVisible =  _session.CurrentRole == TelbevexConstants.TelbevexRoles.PV || ude.UserTelbevex_id == _session.UserTelbevex?.id ? true : false;
                afo         .IsImage        = bf.IsImage();
                afo         .source_ude     = this;

                // The load task is not awaited, so the constructor returns before thumbnails
                // arrive. Each load sets ImageSource on its attachment when it finishes.
                if (afo.IsImage & showImagePreview)
                    LoadImageInBackground(afo);
                
                Attachments.Add(afo);
            }

            // These commands are created only when Files is non-null; otherwise they stay null.
            FileDeleteClickedCommand = new RelayCommand<object>(FileDeleteClicked);
            FileOpenClickedCommand   = new RelayCommand<object>(FileOpenClicked);
            FileRenameClickedCommand = new RelayCommand<object>(FileRenameClicked);
        }

    }

    #endregion

    #region DadObjectWrapper and AttachmentFileObject constructor

    /// <summary>
    /// ude stays null here, so the event-based text falls back to defaults and the spreadsheet
    /// button stays hidden.
    /// </summary>
    public HistoryItemViewModel(DadObjectWrapper sow, AttachmentFileObject afo, AeToolset ae, IFileCache files, ISessionContext session, IDialogService dialogs, INotificationService notifications, IActivityNavigator navigator) : this(ae, files, session, dialogs, notifications, navigator)
    {
        Attachments.Add(afo);

        IsOpenVisible                   = true;
        IsOpenInSpreadsheetVisible      = false;
        FileOpenClickedCommand          = new RelayCommand<object>(FileOpenClicked);

    }

    #endregion
   
    /// <summary>
    /// The initializer runs before either constructor body, so both constructors can add to the
    /// collection.
    /// </summary>
    public ObservableCollection<AttachmentFileObject> Attachments { get; set; } = new ObservableCollection<AttachmentFileObject>();

    private HistoryItemViewModel(AeToolset ae, IFileCache files, ISessionContext session, IDialogService dialogs, INotificationService notifications, IActivityNavigator navigator)
    { 
        _ae      = ae;
        _files   = files;
        _session = session;
        _dialogs = dialogs;
        _notifications     = notifications;
        _navigator       = navigator;
    }

    #endregion

    #region Attachments

    #region Display names

    /// <summary>
    /// Index of the original-filename system att.
    /// </summary>
    const int ORIGINAL_FILENAME_ATT = 2;

    /// <summary>
    /// Prefers the string in the original-filename att when SystemAtts has more than two entries
    /// and that att yields a value. Otherwise it uses D. For example, with only two system atts, D
    /// is used.
    /// </summary>
    static string DisplayNameFor(BlobFile bf)
    {
        return bf.SystemAtts != null && bf.SystemAtts.Count > ORIGINAL_FILENAME_ATT ? bf.SystemAtts[ORIGINAL_FILENAME_ATT].DataRec?.vString() ?? bf.D : bf.D;
    }

    #endregion

    /// <summary>
    /// An attachment without a blob gets no thumbnail. Otherwise the result of the cache load
    /// becomes ImageSource, and a change notification tells the view to refresh.
    /// </summary>
    public async Task LoadImageInBackground(AttachmentFileObject afo)
    {
        if (afo.Blob == null)
            return;

 
        string sThumbma = await _files.LoadAEBlobAsync(afo.Blob, false);
    
        afo.ImageSource = sThumbma;
        afo.RaisePropertyChanged("ImageSource");
    }
    #endregion

    /// <summary>
    /// The constructors do not fill the icons, so this must be called afterwards. With no event,
    /// all three slots stay null and the icons stay hidden.
    /// </summary>
    public void SetIcons()
    {
        if (ude == null)
            return;

        HistoryIconSlots slots = HistoryIcons.Resolve(UserTelbevex_id, ude.E, ude.StateBefore, ude.StateAfter, _session.GetActivityStateForAppScope);
        Icon1   = slots.Icon1;
        Icon2   = slots.Icon2;
        Icon3   = slots.Icon3;
    }

    /// <summary>
    /// Presentation mode hides the spreadsheet button even for bulk events, and the flag is copied
    /// to each attachment.
    /// </summary>
    public void SetIsPresentation(bool b)
    {
        IsPresentation = b;

        if (ude != null && ude.ActivityCount > 1 && !b)
            IsOpenInSpreadsheetVisible  = true;
        else
            IsOpenInSpreadsheetVisible  = false;

       
        foreach (AttachmentFileObject childAfo in Attachments)
            childAfo.IsPresentation = b;
    }

    #region Command handling

    /// <summary>
    /// This async void command handler reports errors through notifications instead of throwing to
    /// its caller.
    /// </summary>
    private async void FileDeleteClicked(object param)
    {
        AttachmentFileObject afo = param as AttachmentFileObject;

        if (afo == null)
            return;

        if (afo.Blob == null)
            return;

        string message = "Are you sure you wish to delete this attachment?";

        // The warning counts the other affected activities, e.g. ActivityCount 4 gives "3 other
        // activities".
        if (ude.ActivityCount > 1)
            message += $"{Environment.NewLine}Note: this will also affect {ude.ActivityCount - 1} other activities.";

        if (await _dialogs.ConfirmAsync("Delete?", message))
        {
            try
            {
                Update_Busy_Status(true, "Deleting file...");
                // Removed locally only after the server delete succeeds, so a failure (the
                // dispatcher has shown its error) keeps the attachment in the list.
                if (!await _ae.DeleteBlobFromUdeAsync(_session.TeamAEId, (ude.id), (afo.Blob.id)))
                    return;
                Attachments.Remove(afo);
            
            }
            catch (Exception ex)
            {
                _notifications.Notify("Error", $"Error deleting file '{afo.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", NotificationCategory.Error);
            }
            finally
            {
                // This also runs on the early return after a refused server delete, so the busy
                // state is cleared in every case.
                Update_Busy_Status(false, "Deleting file complete");
            }
        }
    }


    private async void FileOpenClicked(object param)
    {
        AttachmentFileObject afo = param as AttachmentFileObject;

        if (afo == null)
            return;

        try
        {
            // Clears the progress header before the busy message is shown.
            ProgressHeader = "";
            Update_Busy_Status(true, "Opening file...");
             await afo.Open();
        }
        catch (Exception ex)
        {
            _notifications.Notify("Error", $"Error opening file '{afo.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", NotificationCategory.Error);
        }
        finally
        {
            Update_Busy_Status(false, "Opening file complete");
        }

    }

    private async void FileRenameClicked(object param)
    {
        AttachmentFileObject afo = param as AttachmentFileObject;

        if (afo == null || afo.Blob == null)
            return;

        BlobFile bf = afo.Blob;
        string currentName = DisplayNameFor(bf);

        string entered = await _dialogs.PromptTextAsync("Rename", currentName);

        // A null reply means the dialog was cancelled.
        if (entered == null)
            return;

        string newName = entered?.Trim();
        if (string.IsNullOrEmpty(newName) || newName == currentName)
            return;

        // The new name is sent and stored in D only after the empty or unchanged check above. A
        // refused write (the dispatcher has shown its error) changes and announces nothing.
        if (!await _ae.UpdateObjDAsync(bf.id, "", entered))
            return;
        // D is changed locally only after the server accepts the write.
        bf.D = entered;
        _notifications.Notify("Renamed", bf.D + " renamed successfully.", NotificationCategory.Success);

        // Second step: rename the original-filename att. DisplayNameFor prefers that att, so
        // without this step the old name would still be shown.
        try
        {
            Update_Busy_Status(true, "Renaming file...");

            // The display name is read from the original-filename system att
            // (ORIGINAL_FILENAME_ATT), so that is the thing that gets renamed.
            int nameAtt = ORIGINAL_FILENAME_ATT;
            DataRec nameRec = bf.SystemAtts != null && bf.SystemAtts.Count > nameAtt ? bf.SystemAtts[nameAtt].DataRec : null;

            // The throw is caught below and becomes an error notification. By this point D has
            // already been renamed on the server and locally.
            if (nameRec == null)
                throw new InvalidOperationException("This attachment's original-name attribute has not been loaded, so it cannot be renamed.");

            if (!await _ae.UpdateStringByRowIdAsync(nameRec.idD, newName))
                return;
            // The cached att value is updated only after the server write succeeds, and then the
            // displayed name is refreshed.
            nameRec.v = newName;

            afo.DisplayName = newName;
            afo.RaisePropertyChanged("DisplayName");
        }
        catch (Exception ex)
        {
            _notifications.Notify("Error", "Error renaming file." + Environment.NewLine + Environment.NewLine + ex.Message, NotificationCategory.Error);
        }
        finally
        {
            Update_Busy_Status(false, "Renaming file complete");
        }
    }

    /// <summary>
    /// Opens the spreadsheet for this event's id. The first constructor wires this command only for
    /// bulk events.
    /// </summary>
    private void SpreadsheetClicked(object param)
    {
        _navigator.OpenSpreadsheetFromUserDrivenEvent(ude.id);
    }

    #endregion
}
