/*
 * Wraps a blob-table file record as an entry in the attachment list. The constructor stores the
 * record through bf, which reads and writes the base Blob. It then fills in the display name, a
 * readable size and an upper-case extension caption. GetFilename and Open both pass that record to
 * FileOperations. Open turns any exception into an error notification and a false result instead
 * of rethrowing it.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class AttachmentFileObject_FromBlobTable: Telbevex.Base.AttachmentFileObject
    {
        public Telbevex.Base.Objects.BlobFile bf
        {
            get { return base.Blob; }
            set { base.Blob = value; }
        }

        public AttachmentFileObject_FromBlobTable(Telbevex.Base.Objects.BlobFile blobFile)
        {
            this.bf=blobFile;

            this.DisplayName = bf.D;
            this.FileSizeDescription = Telbevex.Base.Helpers.GetBytesReadable(bf.GetBlobSize());

            // A record with no extension gets an empty caption rather than a null one.
            DisplayCaption = bf.GetFileExtension()?.ToUpper()??"";
        }

        public async override Task<string> GetFilename()
        {
            return await Telbevex.Desktop.AppWorkflows.FileOperations.GetFilename_AE(bf);
        }

        public override async Task<bool> Open()
        {
            try
            {
                await Telbevex.Desktop.AppWorkflows.FileOperations.LoadFileContents_AE_TryCache(bf, true);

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
