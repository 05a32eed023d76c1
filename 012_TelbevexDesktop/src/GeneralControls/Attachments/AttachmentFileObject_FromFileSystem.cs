/*
 * Wraps a path on the local disk as an attachment list entry, keeping the full path for opening
 * and a short name for display. The constructor computes the size text once, from the file as it
 * is at that moment, so later changes on disk are not reflected. Open asks FileOperations to open
 * the path with the operating system. Any exception becomes an error notification and a false
 * result.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class AttachmentFileObject_FromFileSystem: Telbevex.Base.AttachmentFileObject
    {
        public string filenameLong {get;set;}

        public AttachmentFileObject_FromFileSystem(string fileLong,string fileShort)
        {
            filenameLong=fileLong;

            this.DisplayName=fileShort;
            this.FileSizeDescription = Telbevex.Base.Helpers.GetBytesReadable(GetFileSize());

        }

        public override async Task<string> GetFilename()
        {
            return this.filenameLong;
        }

        public long GetFileSize()
        {
            // A null path, a path of five characters or fewer, and a missing file all report a
            // size of zero instead of throwing.
            if(this.filenameLong!=null&&this.filenameLong.Length>5)
            {
                FileInfo fi = new FileInfo(filenameLong);
                return fi.Exists ? fi.Length : 0;
            }
            return 0;
        }

        public override async Task<bool> Open()
        {
            try
            {
                Telbevex.Desktop.AppWorkflows.FileOperations.OpenFileOnWindows(filenameLong);
                return true;
            }
            catch(Exception ex)
            {
                this.FailMessage = "File is already open. " + Environment.NewLine + ex.Message;
                Display.Notify("Error", FailMessage, Display2.Category.Error);
                return false;
            }


        }

    }
}
