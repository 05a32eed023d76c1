/*
 * Shows the current user's qualifications, up to MaxQualifications of them. The user can add, edit
 * and delete qualifications, and can open, add or remove their files. Init stores the profile view
 * model and must run first, because loads and saves report busy status through it. Each successful
 * change writes objects and relations through Tools.Telbevex and then calls
 * LoadQualificationsAsync. That method rebuilds the bound _qualifications collection from the
 * User_UserQualification and UserQualification_BlobFile relations. The add button state is
 * recomputed after every load, and the delete button follows the list selection.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.Attachments;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Telbevex.Desktop.MainInterface.Settings.UserQualificationContextFunctions;
using Label = System.Windows.Controls.Label;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class MyQualificationsControl : UserControl
    {
        /// <summary>
        /// This is bound as the list's ItemsSource in the constructor, so clearing and refilling it
        /// is what the list shows; its Count also drives the add limit.
        /// </summary>
        private readonly ObservableCollection<UserQualification_VM> _qualifications = new();
        /// <summary>
        /// The limit is checked by UpdateAddButtonState and again inside the add handler, so it
        /// holds in the handler as well as through the button.
        /// </summary>
        public const int MaxQualifications = 10;
        /// <summary>
        /// Created once with this control and reused for every attachment right-click;
        /// PrepForPopupAsync fills it for each popup.
        /// </summary>
        UserQualificationContextFunctions.AttachmentMenu _attachmentContextMenu;
        /// <summary>
        /// This stays null until Init sets it, so any handler that reports busy status needs Init
        /// to have run.
        /// </summary>
        private UserProfile_VM _vm;

        public MyQualificationsControl()
        {
            this.InitializeComponent();
            btnAddQualification.Click += OnBtnAddQualification_Click;
            icQualifications.ItemsSource = _qualifications;
            icQualifications.SelectionChanged += IcQualifications_SelectionChanged;
            _attachmentContextMenu = new UserQualificationContextFunctions.AttachmentMenu(this);
        }

        private void IcQualifications_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete is enabled only while at least one qualification is selected;
            // DeleteSelectedQualificationsAsync also checks for an empty selection on its own.
            btnDeleteSelected.IsEnabled = icQualifications.SelectedItems.Count > 0;
        }

        public async Task Init(UserProfile_VM vm)
        {
            _vm = vm;
            // The qualification types go into the shared static list before the qualifications
            // load; when the read returns null, the list keeps its earlier value.
            if (await EditUserQualification_VM.ReadQualificationTypesAsync() is { } qtypes) EditUserQualification_VM.LoadedQualificationTypes = qtypes;
            await LoadQualificationsAsync();
        }

        private void UpdateAddButtonState()
        {
            // With 10 items the button is disabled and the tooltip names the limit; with 9 it is
            // enabled again.
            btnAddQualification.IsEnabled = _qualifications.Count < MaxQualifications;
            btnAddQualification.ToolTip = _qualifications.Count >= MaxQualifications
                ? $"Maximum of {MaxQualifications} qualifications reached"
                : "Add a new qualification";
        }

        private async void DeleteSelectedQualifications_Click(object sender, RoutedEventArgs e)
        {
            await DeleteSelectedQualificationsAsync();
        }

        private async Task LoadQualificationsAsync()
        {
            // Without a signed-in user nothing is loaded, and the busy status and add button are
            // left unchanged.
            if (GeneralContext.userTelbevex == null) return;

            _vm.Update_Busy_Status(true, "Loading qualifications...");
            try
            {
                // The list is cleared before reading, so after an error it holds only the items
                // loaded before the failure.
                _qualifications.Clear();

                // Finds the relations that have the user id as parent; each relation's idC is the
                // id of a qualification object.
                var userQualRels = await Tools.Telbevex.GetMatchesAsync(RelTypes.User_UserQualification, 0, GeneralContext.userTelbevex.id, 0);
                if (userQualRels != null)
                {
                    foreach (var rel in userQualRels)
                    {
                        var qualObj = await Tools.Telbevex.LoadObjAsync(rel.idC);
                        // Loaded objects of any other type are skipped.
                        if (qualObj is UserQualification qual)
                        {
                            var attachments = new List<BlobFile>();
                            // Attachments are the BlobFile objects linked to the qualification;
                            // their contents are not loaded here, only later when a file is opened
                            // or edited.
                            var blobRels = await Tools.Telbevex.GetMatchesAsync(RelTypes.UserQualification_BlobFile, 0, qual.id, 0);
                            if (blobRels != null)
                            {
                                foreach (var bRel in blobRels)
                                {
                                    var bf = await Tools.Telbevex.LoadObjAsync(bRel.idC);
                                    if (bf is BlobFile blob)
                                    {
                                        attachments.Add(blob);
                                    }
                                }
                            }

                            var vm = new UserQualification_VM(qual, attachments);
                            // Each item gets a command that passes the clicked attachment to
                            // OpenAttachment.
                            vm.FileOpenClickedCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<QualificationAttachment_VM>(OpenAttachment);
                            _qualifications.Add(vm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Failed to load qualifications: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                // This runs after success and failure alike, so busy status is cleared and the add
                // button matches the new count.
                _vm.Update_Busy_Status(false, "");
                UpdateAddButtonState();
            }
        }

        private async void OpenAttachment(QualificationAttachment_VM attachment)
        {
            // Does nothing when there is no attachment or blob file.
            if (attachment?.BlobFile == null) return;

            try
            {
                // Contents are fetched, possibly from cache, only when they are not already in
                // memory; if they are still null afterwards, nothing is opened.
                if (attachment.BlobFile.Contents == null)
                {
                    await FileOperations.LoadFileContents_Telbevex_TryCache(attachment.BlobFile, false);
                }

                if (attachment.BlobFile.Contents != null)
                {
                    var tempDir = Path.GetFullPath(Path.GetTempPath());
                    // Path.GetFileName keeps only the last segment of the display name, and the
                    // path is resolved inside the temp folder; if the result lies outside that
                    // folder or is the folder itself, the user is told and nothing is written.
                    var fileName = Path.GetFullPath(Path.Combine(tempDir, Path.GetFileName(attachment.DisplayName)));
                    if (!fileName.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase) || fileName.Length <= tempDir.Length)
                    {
                        Display.Notify("Error", "Invalid attachment file name.", Telbevex.WpfInterop.Display2.Category.Error);
                        return;
                    }
                    // A temp file with the same name is overwritten, and the file is then opened
                    // with the shell's default program for its type.
                    File.WriteAllBytes(fileName, attachment.BlobFile.Contents);
                    Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // Errors from writing or launching are shown to the user rather than thrown,
                // because this method is async void.
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
        }

        private async void OnBtnAddQualification_Click(object sender, RoutedEventArgs e)
        {
            if (_qualifications.Count >= MaxQualifications)
            {
                Display.Notify("Limit Reached", $"You can only have a maximum of {MaxQualifications} qualifications.", Telbevex.WpfInterop.Display2.Category.Error);
                return;
            }

            // Type ids already in the list are passed to the dialog, leaving out any id of 0 or
            // less.
            var existingQualIds = _qualifications.Select(q => q.QualificationTypeId).Where(id => id > 0).ToList();
            var editWindow = new EditUserQualificationWindow(existingQualIds);
            
            if (CustomChromeLibrary.ModalDialog.Show(editWindow) == true)
            {
                _vm.Update_Busy_Status(true, "Saving qualification...");
                try
                {
                    var resultQual = editWindow.ResultQualification;
                    // Creates the object from the dialog's B value and D text, using "Unknown"
                    // when D is null, and returns it with its system attributes.
                    var newQualObj = await Tools.Telbevex.CreateAndGetSystemAttsAsync((int)ObjTypes.UserQualification, resultQual.B, 0, resultQual.D ?? "Unknown", 0);
                    
                    // If the returned object is not a UserQualification, nothing more is written,
                    // but the list is still reloaded and success is shown.
                    if (newQualObj is UserQualification createdQual)
                    {
                        // The description is written first, then the user relation is created,
                        // then the attachments follow; each call is awaited in turn, so a failure
                        // stops the rest.
                        await UpdateQualificationSystemAttsAsync(createdQual, resultQual);
                        await Tools.Telbevex.CreateAsync(GeneralContext.userTelbevex.id, createdQual.id, RelTypes.User_UserQualification, 0, 0, 0);

                        if (editWindow.AttachmentsToAdd != null)
                        {
                            foreach (var att in editWindow.AttachmentsToAdd)
                            {
                                await CreateQualificationAttachmentAsync(createdQual.id, att.Contents, att.FileName);
                            }
                        }
                    }

                    await LoadQualificationsAsync();
                    Display.Notify("Success", "Qualification added successfully.", Telbevex.WpfInterop.Display2.Category.Success);
                }
                catch (Exception ex)
                {
                    Display.Notify("Error", "Failed to save qualification: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                }
                finally
                {
                    _vm.Update_Busy_Status(false, "");
                }
            }
        }

        private async void EditQualification_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.DataContext is not UserQualification_VM qualVm) return;

            // Ensure all attachments are loaded before opening the editor
            foreach (var att in qualVm.Attachments)
            {
                // Contents are loaded up front so that each blob reaches the editor with its
                // bytes.
                if (att.BlobFile != null && att.BlobFile.Contents == null)
                {
                    await FileOperations.LoadFileContents_Telbevex_TryCache(att.BlobFile, false);
                }
            }

            // The qualification being edited is left out, so its own type is not among the ids
            // passed to the dialog.
            var existingQualIds = _qualifications
                .Where(q => q.Id != qualVm.Id)
                .Select(q => q.QualificationTypeId)
                .Where(id => id > 0)
                .ToList();

            var editWindow = new EditUserQualificationWindow(qualVm.Qualification, qualVm.GetBlobFiles(), existingQualIds);
            
            if (CustomChromeLibrary.ModalDialog.Show(editWindow) == true)
            {
                _vm.Update_Busy_Status(true, "Updating qualification...");
                try
                {
                    var resultQual = editWindow.ResultQualification;
                    await UpdateQualificationSystemAttsAsync(resultQual, editWindow.ResultQualification);
                    // The type picked in the dialog (B, and its name in D) is written too.
                    await Tools.Telbevex.UpdateObjXAsync("b", resultQual.id, resultQual.B);
                    await Tools.Telbevex.UpdateObjDAsync(resultQual.id, "", resultQual.D);

                    // All removals run before any additions.
                    if (editWindow.AttachmentsToRemove != null)
                    {
                        foreach (var attId in editWindow.AttachmentsToRemove)
                        {
                            await DeleteQualificationAttachmentAsync(resultQual.id, attId);
                        }
                    }

                    if (editWindow.AttachmentsToAdd != null)
                    {
                        foreach (var att in editWindow.AttachmentsToAdd)
                        {
                            await CreateQualificationAttachmentAsync(resultQual.id, att.Contents, att.FileName);
                        }
                    }

                    await LoadQualificationsAsync();
                    Display.Notify("Success", "Qualification updated successfully.", Telbevex.WpfInterop.Display2.Category.Success);
                }
                catch (Exception ex)
                {
                    Display.Notify("Error", "Failed to update qualification: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
                }
                finally
                {
                    _vm.Update_Busy_Status(false, "");
                }
            }
        }

        /// <summary>
        /// Loads target's system data records, then writes source's description (or an empty string
        /// when it is null) into target's first system attribute. Target needs at least one system
        /// attribute. If that attribute has no data record, or its idD is 0 or less, nothing is
        /// written and no error is raised.
        /// </summary>
        private async Task UpdateQualificationSystemAttsAsync(UserQualification target, UserQualification source)
        {
            var sourceDesc = source.GetDescription() ?? string.Empty;
            await Tools.Telbevex.GetSystemDataRecsAsync(target);

            var targetAtt = target.SystemAtts[0];
            var targetDataRec = targetAtt.DataRec;
            
            if (targetDataRec != null && targetDataRec.idD > 0)
            {
                await Tools.Telbevex.UpdateStringAsync(targetAtt.id, targetDataRec.idD, sourceDesc);
            }
        }

        /// <summary>
        /// Writes the bytes as a new blob, then links it to the qualification with a
        /// UserQualification_BlobFile relation. For "cert.pdf" the stored extension is ".pdf".
        /// contents must not be null, because its Length is read.
        /// </summary>
        private async Task CreateQualificationAttachmentAsync(int qualificationId, byte[] contents, string fileName)
        {
            var addition = new FileAddition
            {
                BinaryData = contents,
                Filename = fileName,
                FileExtension = Path.GetExtension(fileName),
                Length = contents.Length
            };

            int blobId = await Tools.Telbevex.WriteBlobAsync(addition);
            await Tools.Telbevex.CreateAsync(qualificationId, blobId, RelTypes.UserQualification_BlobFile, 0, 0, 0);
        }

        private async Task DeleteQualificationAttachmentAsync(int qualificationId, int blobFileId)
        {
            // Delete the base blob file object
            await Tools.Telbevex.PrepareForDeleteAsync(blobFileId);
        }

        private async void Attachment_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement element) return;
            if (element.DataContext is not QualificationAttachment_VM attachment) return;

            // The owning qualification is found by searching each item's attachments; if none
            // holds it, no menu opens.
            var parentQual = _qualifications.FirstOrDefault(q => q.Attachments.Contains(attachment));
            if (parentQual == null) return;

            // The menu is placed on the clicked element and opened only when PrepForPopupAsync
            // returns true.
            if (await _attachmentContextMenu.PrepForPopupAsync(attachment, parentQual))
            {
                _attachmentContextMenu.PlacementTarget = element;
                _attachmentContextMenu.IsOpen = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Deletes one attachment's blob and reloads the list; it returns with no change when
        /// either argument or the blob file is null.
        /// </summary>
        public async Task RemoveAttachmentAsync(UserQualification_VM parentQual, QualificationAttachment_VM attachment)
        {
            if (attachment?.BlobFile == null) return;
            if (parentQual == null) return;

            _vm.Update_Busy_Status(true, "Removing attachment...");
            try
            {
                await DeleteQualificationAttachmentAsync(parentQual.Id, attachment.BlobFile.id);
                await LoadQualificationsAsync();
                Display.Notify("Success", "Attachment removed successfully.", Telbevex.WpfInterop.Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Failed to remove attachment: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                _vm.Update_Busy_Status(false, "");
            }
        }

        public IEnumerable<UserQualification_VM> GetSelectedQualifications()
        {
            // Cast throws if any selected item is not a UserQualification_VM.
            return icQualifications.SelectedItems.Cast<UserQualification_VM>();
        }

        public async Task DeleteSelectedQualificationsAsync()
        {
            // The selection is copied to a list before anything changes, so the loop and the count
            // in the messages stay fixed while the reload clears the bound collection.
            var selected = GetSelectedQualifications().ToList();

            if (!selected.Any())
            {
                Display.Notify("Info", "No qualifications selected.", Telbevex.WpfInterop.Display2.Category.Info);
                return;
            }

            // Any answer other than Yes cancels, and nothing is deleted.
            if (MessageBox.Show($"Are you sure you want to delete {selected.Count} selected qualification(s)?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            _vm.Update_Busy_Status(true, "Deleting qualifications...");
            try
            {
                // Each qualification's attachments are deleted before the qualification itself. On
                // the first failure the loop stops, earlier deletions stay, and the list is not
                // reloaded.
                foreach (var qualVm in selected)
                {
                    // First delete attachments
                    foreach (var att in qualVm.Attachments)
                    {
                        if (att.BlobFile != null)
                        {
                            await DeleteQualificationAttachmentAsync(qualVm.Id, att.BlobFile.id);
                        }
                    }
                    // Then delete the qualification
                    await Tools.Telbevex.PrepareForDeleteAsync(qualVm.Id);
                }
                await LoadQualificationsAsync();
                Display.Notify("Success", $"{selected.Count} qualification(s) deleted successfully.", Telbevex.WpfInterop.Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Failed to delete qualifications: " + ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                _vm.Update_Busy_Status(false, "");
            }
        }
    }
}
