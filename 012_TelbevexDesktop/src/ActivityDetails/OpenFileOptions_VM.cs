/*
 * Drives the open-file options for one attachment. Init must run first, because it fetches the
 * local file name and the display name that the other methods use. Both actions wrap the
 * attachment's Open in a busy indicator and an error notice, and on success publish
 * CloseWindowEvent so that the subscribed window closes. The overwrite action first deletes the
 * cached copy so that Open downloads the file again.
 */
using Prism.Events;
using System;
using System.IO;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects.Dad;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.WpfInterop;
using Material.Icons;

namespace Telbevex.Desktop.ActivityDetails
{
    public class OpenFileOptions_VM : Base_VM
    {
        string _displayName;
        public string displayName
        {
            get { return _displayName; }
            set { _displayName = value; this.RaisePropertyChanged(nameof(displayName)); }
        }

        string _filePath;
        public string filePath
        {
            get { return _filePath; }
            set { _filePath = value; this.RaisePropertyChanged(nameof(filePath)); }
        }

        /// <summary>
        /// May be null; in that case the close event is skipped and the window stays open.
        /// </summary>
        IEventAggregator _ea;
        AttachmentFileObject _fileObject;

        public OpenFileOptions_VM(IEventAggregator ea, AttachmentFileObject fileObject)
        {
            Title = "Open File Options";
            _ea = ea;
            _fileObject = fileObject;
        }

        public async Task Init()
        {
            // Stored in filePath, which DeleteDownloadAndOpenFile checks against the cache folder;
            // until Init runs it is null.
            this.filePath = await _fileObject.GetFilename();
            this.displayName = _fileObject.DisplayName;
        }

        public async Task OpenExistingFile()
        {
            bool success = false;
            try
            {
                Update_Busy_Status(true, "Opening file '" + _fileObject.DisplayName + "'...");
                success = await _fileObject.Open();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error opening file '{_fileObject.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", WpfInterop.Display2.Category.Error);
            }
            finally
            {
                // Runs whether Open succeeds, returns false or throws, so the busy state is always
                // cleared.
                Update_Busy_Status(false, "Opening file complete");
            }

            // Only a true result closes the window. A false return or a caught exception leaves it
            // open so that the user can pick another option.
            if (success && _ea != null)
            {
                _ea.GetEvent<Telbevex.WpfInterop.PrismEventAggregator.CloseWindowEvent>().Publish();
            }
        }

        public async Task DeleteDownloadAndOpenFile()
        {
            bool success = false;
            try
            {
                // The file is removed only when its path lies inside the temp documents folder.
                // Any other path is left in place and the method goes straight to Open.
                if (CachedFileRules.IsInsideCache(_filePath, App.MyDocumentsTemp()))
                {
                    Update_Busy_Status(true, "Deleting file '" + _fileObject.DisplayName + "'...");
                    // Exception types other than IOException and UnauthorizedAccessException from
                    // ClearForDownload are not caught here; they reach the outer catch and its
                    // error notice.
                    try
                    {
                        // move the download out of the way
                        DadLocalFileRules.ClearForDownload(_filePath);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        // something else is holding the file; say so rather than bubbling a raw message
                        AttributeSetMessageWindow.Notice("Open File Options", CachedFileRules.OverwriteBlockedMessage(_fileObject.DisplayName, ex), MaterialIconKind.AlertCircleOutline);
                        // Returning here still runs the outer finally, so the busy state is
                        // cleared, and success stays false so the window remains open.
                        return;
                    }
                }
                Update_Busy_Status(true, "Downloading and opening file '" + _fileObject.DisplayName + "'...");
                success = await _fileObject.Open();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error opening file '{_fileObject.DisplayName}'.{Environment.NewLine}{Environment.NewLine}{ex.Message}", WpfInterop.Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false, "Overwrite file complete");
            }

            if (success && _ea != null)
            {
                _ea.GetEvent<Telbevex.WpfInterop.PrismEventAggregator.CloseWindowEvent>().Publish();
            }
        }
    }
}
