/*
 * Presents one entry of an activity's event history: it wraps a UserDrivenEvent and derives
 * captions, colours and visibilities from it, falling back to empty values when the event is null.
 * The first constructor turns the event's stored files into attachment items, can start image
 * previews, and wires delete, open and rename commands that call the server before updating the
 * local list. A second constructor wraps a single newly uploaded file in the same type, with only
 * the open command, so the attachments control handles both cases alike. After construction,
 * SetIcons picks category or before/after state icons, and SetIsPresentation adjusts the
 * spreadsheet button and the attachments' presentation flag.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.TrafficRouter.DesktopAE;
using System.Windows.Input;
using win = System.Windows;
using Newtonsoft.Json;
using Telbevex.Desktop.GeneralControls.Attachments;
using AttachmentFileObject_FromBlobTable = Telbevex.Desktop.GeneralControls.Attachments.AttachmentFileObject_FromBlobTable;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.ViewModels;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory
{
    /// <summary>
    /// View model for one history row and its attachment list.
    /// </summary>
    public class UserDrivenEventHistoryListItem_VM : Base_VM
    {
        /// <summary>
        /// Null when built by the upload constructor, which is why the getters below check it
        /// before reading.
        /// </summary>
        public UserDrivenEvent ude { get; set; }

        #region 02 BINDINGS -----------------------------------------------------------------------
        // binding ---------------------------------------
        public string ActivityCountComment
        { get { if(this.ude == null)
                    return "";
                return this.ude.ActivityCountComment;
            } }
        
        // binding ---------------------------------------
        public Visibility ActivityCountVisibility
        {
            get
            {
                if (this.ude == null)
                    return Visibility.Hidden;
                // Hidden for an activity count of 0 or 1, so the count only shows when the event
                // spans at least two activities.
                if (this.ude.ActivityCount <= 1)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        // binding ---------------------------------------
        public SolidColorBrush ForegroundBrush
            {
                get
                {
                    if(this.ude == null)
                        return Brushes.DarkGray;

                    // Greys the text when there is no user comment, which matches the "No
                    // comment." fallback in Comment.
                    if (this.ude.UserComment == null ||
                        this.ude.UserComment.Length == 0)
                        return Brushes.DarkGray;

                    return Brushes.Black;
                }
            }

        // binding ---------------------------------------
        public Visibility Icon12ArrowVisibility
        {
            get
            {
                // The arrow appears only when both the before and after state icons are set, which
                // SetIcons does for a real state change.
                if (Icon1 == null || Icon2 == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        // binding ---------------------------------------
        public ImageSource Icon1 { get; set; }
        // binding ---------------------------------------
        public Visibility Icon1Visibility
        {
            get
            {
                // Each icon's visibility follows whether SetIcons assigned that icon; Hidden keeps
                // its layout space reserved.
                if (Icon1 == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        // binding ---------------------------------------
        public ImageSource Icon2 { get; set; }
        // binding ---------------------------------------
        public Visibility Icon2Visibility
        {
            get
            {
                if (Icon2 == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        // binding ---------------------------------------
        public ImageSource Icon3 { get; set; }
        // binding ---------------------------------------
        public Visibility Icon3Visibility
        {
            get
            {
                if (Icon3 == null)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        // binding ---------------------------------------
        public Visibility OpenVisibility { get; set; }
        // binding ---------------------------------------
        public bool IsPresentation { get; private set; }
        // binding ---------------------------------------
        public string OpenInSpreadsheetCaption { get; private set; }
        // binding ---------------------------------------
        public Visibility OpenInSpreadsheetVisibility { get; private set; }

        public bool ShowAttachmentsOnly { get; set; }
        #endregion BINDINGS

        #region 05 PROPERTIES ---------------------------------------------------------------------
        public string Comment
        {
            get
            {
                if (this.ude == null ||
                    this.ude.UserComment == null ||
                    this.ude.UserComment .Length == 0)
                    return "No comment.";
                return this.ude.UserComment;
            }
        }

        /// <summary>
        /// Gives a fixed header for the listed team and pivot-tree categories; every other category
        /// returns an empty string.
        /// </summary>
        public string SystemHeader
        {
            get
            {
                if (this.ude == null)
                    return "";
                switch (this.ude.E)
                {
                    case UserDrivenEvent.Category.ExecutionTeamAssigned:
                        return "Execution Team Assigned";
                    case UserDrivenEvent.Category.ExecutionTeamRemoved:
                        return "Execution Team Removed";
                    case UserDrivenEvent.Category.AssignedTeamMembersModified:
                        return "Assigned Team Members Modified";
                    case UserDrivenEvent.Category.ActivityTypeTeamsChangedAndSync:
                        return "Activity Type - Sign Off Teams Changed & Sync";
                    case UserDrivenEvent.Category.CreatePivotTree:
                        return "Pivot Tree Created";
                    case UserDrivenEvent.Category.DeletePivotTree:
                        return "Pivot Tree Deleted";
                    case UserDrivenEvent.Category.EditPivotTree:
                        return "Pivot Tree Edited";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Joins the two comments on separate lines when both exist, for example "Moved" and "3
        /// activities" become "Moved", a new line, then "3 activities"; with no system comment, the
        /// count comment is returned as is, which may be null.
        /// </summary>
        public string SystemComment
        {
            get
            {
                if (this.ude == null)
                    return "";
                if (this.ude.SystemComment == null ||
                    this.ude.SystemComment.Length == 0)
                    return this.ude.ActivityCountComment;
                if (this.ude.ActivityCountComment != null &&
                    this.ude.ActivityCountComment.Length > 0)
                    return this.ude.SystemComment + Environment.NewLine + this.ude.ActivityCountComment;
                return this.ude.SystemComment;
            }
        }


        public string id
        {
            get
            {
                if (this.ude == null)
                    return "";
                return this.ude.id.ToString();
            }
        }

        public DateTime DateLastModified
        {
            get
            {
                // A null event yields the default DateTime value rather than throwing.
                if (this.ude == null)
                    return new DateTime();
                return this.ude.DateLastModified;
            }
        }

        public string Receipt_id
        {
            get
            {
                // A receipt id of 0 counts as none; for example, 42 is shown as "Transaction id:
                // 42".
                if (this.ude == null ||
                    this.ude.Receipt_id == 0)
                    return "";
                return "Transaction id: " + this.ude.Receipt_id;
            }
        }

        public int User_id
        {
            get
            {
                if (this.ude == null)
                    return 0;
                return this.ude.User_id;
            }
        }

        public string Date
        {
            get
            {
                if (this.ude == null)
                    return @"";
                return this.ude.Date;
            }
        }

        public string Time
        {
            get
            {
                if (this.ude == null)
                    return @"";
                return this.ude.Time;
            }
        }

        public string Team
        {
            get
            {
                if (this.ude == null)
                    return @"";
                return this.ude.Team;
            }
        }


        public string User
        {
            // Looks up the name for User_id, which is 0 when there is no event.
            get { return App.CurrentScopeContainer.UsernameForId(this.User_id); }
        }

        public ObservableCollection<AttachmentFileObject> Attachments { get; set; } = new ObservableCollection<AttachmentFileObject>();


        #endregion PROPERTIES

        #region 07 EVENTWIRING --------------------------------------------------------------------
        /// <summary>
        /// Delete, open and rename are created only when the event has a file list;
        /// SpreadsheetClickedCommand only when the event spans more than one activity; otherwise
        /// they stay null.
        /// </summary>
        public ICommand FileDeleteClickedCommand { get; set; }
        public ICommand FileOpenClickedCommand { get; set; }
        public ICommand FileRenameClickedCommand { get; set; }
        public ICommand SpreadsheetClickedCommand { get; set; }
        #endregion EVENTWIRING

        #region 09 CONSTRUCTORS -------------------------------------------------------------------
        // CONSTRUCTORS  ............................................................................
        // Constructor for ude.------------------------
        public UserDrivenEventHistoryListItem_VM(UserDrivenEvent ude, bool showOpenButton, bool showImagePreview)
        {
            this.ude = ude;

            if (showOpenButton)
            {
                this.OpenVisibility = Visibility.Visible;
            }
            else
            {
                this.OpenVisibility = Visibility.Hidden;
            }

            // The caption is the activity count itself, for example "3" for an event touching
            // three activities.
            if (ude.ActivityCount > 1)
            {
                this.OpenInSpreadsheetCaption = ude.ActivityCount.ToString();
                this.OpenInSpreadsheetVisibility = Visibility.Visible;
                this.SpreadsheetClickedCommand = new RelayCommand<object>(this.SpreadsheetClicked);
            }
            else
            {
                this.OpenInSpreadsheetVisibility = Visibility.Hidden;
            }

            if (ude.Files != null)
            {
                foreach (BlobFile bf  in ude.Files)
                {
                    var afo = new AttachmentFileObject_FromBlobTable(bf);
                    // Uses the name stored in system attribute 2 if present, else the blob's D;
                    // FileRenameClicked reads the old name the same way.
                    afo.DisplayName = bf.SystemAtts[2].DataRec?.vString() ?? bf.D;
                    // Only an execution team leader or the user who created the event sees the
                    // delete button.
                    afo.FileDeleteVisible =
                        ((App.CurrentRole == Telbevex.Base.TelbevexConstants.TelbevexRoles.ExecutionTeamLeader) ||
                         (ude.User_id == GeneralContext.user.id));

                    afo.IsImage = bf.IsImage();
                    afo.source_ude = this;

                    // The preview load is started without waiting for it, so the item is added at
                    // once and its image appears when loading finishes.
                    if (afo.IsImage && showImagePreview)
                        this.LoadImageInBackground(afo);
                    this.Attachments.Add(afo);
                }

                this.FileDeleteClickedCommand = new RelayCommand<object>(this.FileDeleteClicked);
                this.FileOpenClickedCommand = new RelayCommand<object>(this.FileOpenClicked);
                this.FileRenameClickedCommand = new RelayCommand<object>(this.FileRenameClicked);
            }
        }

        // Constructor for AttachmentsControl (used when uploading a new file).  
        // This class shares the same interface, therefore the attachments control doesn't need to know
        // about the type used.
        public UserDrivenEventHistoryListItem_VM(SimObjectWrapper sow, AttachmentFileObject_FromExternal afo)
        {
            // No event is stored here, so only the open command is wired; delete and rename stay
            // null.
            this.Attachments.Add(afo);
            this.OpenVisibility = Visibility.Visible;
            this.OpenInSpreadsheetVisibility = Visibility.Hidden;
            this.FileOpenClickedCommand = new RelayCommand<object>(this.FileOpenClicked);
        }

        // -------------------------------------------
        public async Task LoadImageInBackground(AttachmentFileObject_FromBlobTable afo)
        {
            // Loads the file's contents, using the cache when possible, then raises ImageSource by
            // hand so the bound image refreshes.
            var content = await FileOperations.LoadFileContents_AE_TryCache(afo.bf, false);
            afo.ImageSource = content;
            afo.RaisePropertyChanged("ImageSource");
        }

        // CONSTRUCTORS  ............................................................................




        #endregion CONSTRUCTORS

        #region 15 METHODS ------------------------------------------------------------------------
        // -------------------------------------------
        public void SetIcons(CachedImages ci)
        {
            // A user id of -2 gets only the cloud icon and skips the category logic below.
            if (this.User_id == -2)
            {
                this.Icon1 = ci.GetIcon("ic_cloud_empty_blue.png").ImageSource;
                return;
            }

            ActivityStateForAppScope s = null;
            string icon_s = UserDrivenEvent.GetIconName(this.ude.E);

            switch (this.ude.E)
            {
                case UserDrivenEvent.Category.ActivityStateUpdate:
                case UserDrivenEvent.Category.PresentationState:
                    // With neither state recorded, no state icon is shown.
                    if (this.ude.StateBefore == 0 && this.ude.StateAfter == 0)
                    { // both properties unset, unlikely to occur
                        this.Icon3 = null;
                        break;
                    }

                    // When only the new state is known or nothing changed, one icon for that state
                    // goes in Icon3; for example, before 0 and after 5 shows the icon for state 5.
                    if (this.ude.StateBefore == 0 ||
                        this.ude.StateBefore == this.ude.StateAfter)
                    {
                        s = App.CurrentScopeContainer.GetActivityStateForAppScope((ActivityInstance.State)this.ude.StateAfter);
                        if (s != null &&
                            s.icon_name != null)
                        {
                            this.Icon3 = ci.GetIcon(s.icon_name).ImageSource;
                            break; // === EXIT CASE
                        }
                        break;
                    }

                    // When only the previous state is known, its icon is shown alone.
                    if (this.ude.StateAfter == 0)
                    {
                        s = App.CurrentScopeContainer.GetActivityStateForAppScope((ActivityInstance.State)this.ude.StateBefore);
                        if (s != null &&
                            s.icon_name != null)
                        {
                            this.Icon3 = ci.GetIcon(s.icon_name).ImageSource;
                            break; // === EXIT CASE
                        }
                        break;
                    }

                    // Both states are known and differ: Icon1 shows the old state and Icon2 the
                    // new one, which also makes the arrow between them visible.
                    s = App.CurrentScopeContainer.GetActivityStateForAppScope((ActivityInstance.State)this.ude.StateBefore);
                    if (s != null &&
                        s.icon_name != null)
                        this.Icon1 = ci.GetIcon(s.icon_name).ImageSource;
                    s = App.CurrentScopeContainer.GetActivityStateForAppScope((ActivityInstance.State)this.ude.StateAfter);
                    if (s != null &&
                        s.icon_name != null)
                        this.Icon2 = ci.GetIcon(s.icon_name).ImageSource;
                    break;

                default:
                    // Other categories use the icon name that UserDrivenEvent.GetIconName maps
                    // from the category.
                    this.Icon3 = ci.GetIcon(icon_s).ImageSource;
                    break;
            }
        }

        // -------------------------------------------
        public void SetIsPresentation(bool b)
        {
            this.IsPresentation = b;
            // Replaces the visibility set in the constructor: the spreadsheet button shows only
            // outside presentation mode and when the event spans more than one activity.
            if (this.ude != null &&
                this.ude.ActivityCount > 1 &&
                this.IsPresentation == false)
                this.OpenInSpreadsheetVisibility = Visibility.Visible;
            else
                this.OpenInSpreadsheetVisibility = Visibility.Hidden;

            // Passes the presentation flag on to every attachment.
            foreach (AttachmentFileObject afo in this.Attachments)
                afo.IsPresentation = b;
        }

        // -------------------------------------------
        private async void FileDeleteClicked(object param)
        {
            // Only attachments stored with the event can be deleted; newly uploaded external files
            // are ignored.
            if (param == null ||
                !(param is Telbevex.Desktop.GeneralControls.Attachments.AttachmentFileObject_FromBlobTable))
                return;

            var message = @"Are you sure you wish to delete this attachment?";
            // Warns about shared attachments; an activity count of 4 adds "this will also affect 3
            // other activities".
            if (this.ude.ActivityCount > 1)
                message += $"{Environment.NewLine}Note: this will also affect {this.ude.ActivityCount - 1} other activities.";

            if (Display2.QuestionDialog(@"Delete?", message) != win.MessageBoxResult.Yes)
                return;

            var afo = (AttachmentFileObject_FromBlobTable) param;
            try
            {
                this.Update_Busy_Status(true, "Deleting file...");
                // The server delete runs first and the item is removed locally only if it
                // succeeds; on failure the item stays and an error is shown, and the busy state is
                // cleared either way.
                await BlobCalls.DeleteFromUserDrivenEvent(GeneralContext.pipeAE, GeneralContext.teamAE_id, ude.id, afo.bf.id);
                this.Attachments.Remove(afo);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $@"Error deleting file '{afo.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", Display2.Category.Error);
            }
            finally
            {
                this.Update_Busy_Status(false, "Deleting file complete");
            }
        }

        // -------------------------------------------
        private async void FileOpenClicked(object param)
        {
            if (param == null ||
                !(param is AttachmentFileObject))
                return;

            AttachmentFileObject afo = (AttachmentFileObject) param;
            try
            {
                // Clears any leftover progress header before the busy indicator is shown.
                this.ProgressHeader = "";

                this.Update_Busy_Status(true, "Opening file...");
                await afo.Open();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $@"Error opening file '{afo.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", Display2.Category.Error);
            }
            finally
            {
                this.Update_Busy_Status(false, "Opening file complete");
            }
        }

        // -------------------------------------------
        private async void FileRenameClicked(object param)
        {
            if (param == null ||
                !(param is Telbevex.Desktop.GeneralControls.Attachments.AttachmentFileObject_FromBlobTable afo))
                return;

            var bf       = afo.bf;
            // Reads the current name the same way the constructor set DisplayName, so an unchanged
            // name can be detected.
            var old_name = bf.SystemAtts[2].DataRec?.vString() ?? bf.D;
            var dlg      = new RenameObject();
            dlg.Init(bf);
            dlg.txtName.Text = old_name;
            dlg.txtName.SelectAll();
            if (dlg.ShowDialog() != true)
                return;

            string newName = dlg.txtName.Text?.Trim();
            // An empty, whitespace-only or unchanged name makes no server call.
            if (string.IsNullOrEmpty(newName) || newName == old_name)
                return;

            try
            {
                this.Update_Busy_Status(true, "Renaming file...");
                int id = bf.SystemAtts[2].DataRec.idD;
                // The new name is saved to the record behind system attribute 2 first; the local
                // value and the displayed name change only after that call succeeds.
                await DataRecCalls.UpdateString(GeneralContext.pipeAE, id, newName);
                bf.SystemAtts[2].DataRec.v = newName;

                afo.DisplayName = newName;
                afo.RaisePropertyChanged("DisplayName");
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $@"Error renaming file.{Environment.NewLine}{Environment.NewLine}{ex.Message}", Display2.Category.Error);
            }
            finally
            {
                this.Update_Busy_Status(false, "Renaming file complete");
            }
        }

        // -------------------------------------------
        private async void SpreadsheetClicked(object param)
        {
            // Opens the spreadsheet view for all activities this event touched, identified by the
            // event id.
            await OpenSpreadsheet.Go_FromUserDrivenEvent(this.ude.id);
        }
        #endregion METHODS
    }
}
