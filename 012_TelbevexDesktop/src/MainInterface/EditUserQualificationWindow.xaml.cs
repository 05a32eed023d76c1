/*
 * Dialog for adding a new user qualification or editing an existing one, with its file
 * attachments. Each constructor builds an EditUserQualification_VM and makes it the DataContext,
 * and the button handlers pass file picks, removals and previews to that view model. Save requires
 * a qualification type, writes the edits into the qualification with ApplyChanges, and closes with
 * DialogResult true. After the dialog closes, the caller reads ResultQualification,
 * AttachmentsToAdd and AttachmentsToRemove to persist the changes.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface
{
    public partial class EditUserQualificationWindow : CustomChromeWindow
    {
        /// <summary>
        /// Gets the edited qualification after the dialog closes with OK.
        /// </summary>
        public UserQualification ResultQualification => _viewModel?.Qualification;

        /// <summary>
        /// Gets the attachments bound to the dialog (for new qualifications).
        /// </summary>
        public List<AttachmentItem> Attachments => _viewModel?.Attachments.ToList();

        /// <summary>
        /// Gets the list of new attachments to be added during save.
        /// </summary>
        public List<AttachmentItem> AttachmentsToAdd => _viewModel?.GetAttachmentsToAdd();

        /// <summary>
        /// Gets the list of attachment IDs to be removed during save.
        /// </summary>
        public List<int> AttachmentsToRemove => _viewModel?.GetAttachmentsToRemove();

        /// <summary>
        /// Both constructors set this before the window is shown, so the handlers and result
        /// properties can use it directly.
        /// </summary>
        private EditUserQualification_VM _viewModel;

        /// <summary>
        /// Initializes the dialog for adding a new qualification.
        /// </summary>
        /// <param name="excludedTypeIds">Qualification type IDs already in use — hidden from the type picker.</param>
        public EditUserQualificationWindow(IEnumerable<int> excludedTypeIds = null)
        {
            InitializeComponent();
            _viewModel = new EditUserQualification_VM(excludedTypeIds);
            // Bindings in the XAML resolve against this view model, including the filtered type
            // list and the attachment rows.
            DataContext = _viewModel;
        }

        /// <summary>
        /// Initializes the dialog for editing an existing qualification.
        /// </summary>
        /// <param name="qualification">The qualification to edit.</param>
        /// <param name="attachments">Existing attachments to display.</param>
        /// <param name="excludedTypeIds">Qualification type IDs already in use — hidden from the type picker.</param>
        public EditUserQualificationWindow(UserQualification qualification, List<BlobFile> attachments = null, IEnumerable<int> excludedTypeIds = null)
        {
            InitializeComponent();
            _viewModel = new EditUserQualification_VM(qualification, attachments, excludedTypeIds);
            DataContext = _viewModel;
        }

        /// <summary>
        /// Reads every picked file fully into memory and queues it as a new attachment; each file
        /// has its own try block, so one failure does not stop the rest.
        /// </summary>
        private void BtnAttach_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "All Files (*.*)|*.*|PDF Files (*.pdf)|*.pdf|Image Files (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg",
                Multiselect = true
            };

            if (dlg.ShowDialog() == true)
            {
                foreach (string filePath in dlg.FileNames)
                {
                    try
                    {
                        var fileInfo = new FileInfo(filePath);
                        // 5 * 1024 * 1024 = 5,242,880 bytes: a file of exactly that size is
                        // accepted, while a 5,242,881-byte file is reported and skipped.
                        if (fileInfo.Length > 5 * 1024 * 1024)
                        {
                            Display.Notify("Error", $"File '{fileInfo.Name}' too large (max 5 MB).", Display2.Category.Error);
                            continue;
                        }

                        byte[] contents = File.ReadAllBytes(filePath);
                        _viewModel.AddAttachment(fileInfo.Name, contents);
                    }
                    catch (Exception ex)
                    {
                        // Failures from FileInfo or ReadAllBytes, such as a file that is no longer
                        // readable, are shown to the user, and the loop moves on to the next file.
                        Display.Notify("Error", ex.Message, Display2.Category.Error);
                    }
                }
            }
        }

        private void BtnRemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The clicked button sits in an attachment row template, so its DataContext is that
            // row's AttachmentItem.
            var attachment = button?.DataContext as AttachmentItem;
            if (attachment != null)
            {
                // For attachments already stored, this records the blob id so the caller can
                // delete it on save; new ones are just dropped from the list.
                _viewModel.RemoveAttachment(attachment);
            }
        }

        /// <summary>
        /// The handler is async void, so all errors are caught inside and shown as notifications
        /// instead of escaping the event.
        /// </summary>
        private async void BtnViewAttachment_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var attachment = button?.DataContext as AttachmentItem;
            if (attachment != null)
            {
                try
                {
                    byte[] contents = attachment.Contents;

                    // For existing files, load contents if not already locally loaded
                    if (contents == null && attachment.ExistingFile != null)
                    {
                        // Contents are loaded onto ExistingFile, not onto the AttachmentItem,
                        // whose Contents stays null; a later view takes this path again.
                        await FileOperations.LoadFileContents_Telbevex_TryCache(attachment.ExistingFile, false);
                        contents = attachment.ExistingFile.Contents;
                    }

                    // If no contents could be obtained, nothing is opened and no message is shown.
                    if (contents != null)
                    {
                        string fileName = Path.GetFileName(attachment.FileName);
                        string tempDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath()));
                        string tempPath = string.IsNullOrEmpty(fileName) ? null : Path.GetFullPath(Path.Combine(tempDir, fileName));
                        // GetFileName drops any directory part, and the result must sit directly
                        // in the temp folder. For example, "scan.pdf" passes, but ".." resolves to
                        // the temp folder's parent and throws. The trailing separator is trimmed
                        // because GetDirectoryName never returns one.
                        if (tempPath == null || !string.Equals(Path.GetDirectoryName(tempPath), tempDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidOperationException($"Invalid attachment file name '{attachment.FileName}'.");
                        }
                        // Any earlier temp file with the same name is overwritten.
                        File.WriteAllBytes(tempPath, contents);
                        // UseShellExecute lets the OS open the file with the program associated
                        // with its extension.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempPath)
                        {
                            UseShellExecute = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    Display.Notify("Error", ex.Message, Display2.Category.Error);
                }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The type is the only required field; the description and attachments may be empty.
            if (_viewModel.SelectedQualificationType == null)
            {
                Display.Notify("Validation", "Please select a qualification type.", Display2.Category.Error);
                return;
            }

            // Must run before closing: until now the type and description live only in the view
            // model, and this copies them into the qualification that ResultQualification returns.
            _viewModel.ApplyChanges();
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // ApplyChanges is skipped, so the qualification keeps its previous type and
            // description.
            DialogResult = false;
            Close();
        }
    }
}
