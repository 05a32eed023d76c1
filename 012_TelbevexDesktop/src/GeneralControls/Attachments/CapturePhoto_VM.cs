/*
 * Drives the photo capture window. It creates a PreviewPhoto_VM, listens for its cancel and accept
 * events, and starts it on the list control's dispatcher. An accepted photo's path is added to the
 * owning AttachmentListView. Both outcomes end in Close, which detaches the handlers, cleans up
 * the preview and raises CloseThisWindow so the window closes.
 */
using Telbevex.Base.External;
using Telbevex.WpfInterop;
using System;
using System.Windows;
using static Telbevex.WpfInterop.Base_VM;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class CapturePhoto_VM : Base_VM
    {
        AttachmentListView lvw;
        public event EventHandler CloseThisWindow;

        public PreviewPhoto_VM? previewPhoto_VM { get; set; }

        public CapturePhoto_VM(AttachmentListView lvw)
        {
            ProgressHeader = "Initialising Camera";
            ProgressCaption = "Please wait...";

            ProgressIsIndeterminate = true;
            this.lvw = lvw;
            previewPhoto_VM = new PreviewPhoto_VM();

            previewPhoto_VM.IsPreviewPhotoVisible = true;

            previewPhoto_VM.CancelClicked += PreviewPhoto_VM_CancelClicked;
            previewPhoto_VM.PhotoAccepted += PreviewPhoto_VM_PhotoAccepted;

            previewPhoto_VM.Init(lvw.Dispatcher);

        }

        private void PreviewPhoto_VM_CancelClicked(object? sender, EventArgs e)
        {
            Close();
        }

        private void PreviewPhoto_VM_PhotoAccepted(object? sender, EventArgs e)
        {
            // Send the PreviewPhoto's file name to our drag/drop control for upload
            string? filename = previewPhoto_VM.ResultPhotoPath;

            // A null ResultPhotoPath adds nothing, but the window still closes.
            if (filename is not null)
            {
                lvw.AddFile(filename);
            }

            Close();
        }

        public void Close()
        {
            // Cleanup this ViewModel
            if (previewPhoto_VM is not null)
            {
                previewPhoto_VM.CancelClicked -= PreviewPhoto_VM_CancelClicked;
                previewPhoto_VM.PhotoAccepted -= PreviewPhoto_VM_PhotoAccepted;
                previewPhoto_VM.Cleanup();
                previewPhoto_VM = null;
            }

            CloseThisWindow?.Invoke(this, EventArgs.Empty);
        }

    }
}
