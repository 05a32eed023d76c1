/*
 * Wraps an XObj reference as an attachment list entry whose details are filled in only when its
 * file name is fetched. The constructor sets only the name and a placeholder caption. GetFilename
 * resolves the file name through FileOperations and then updates the caption, the size text, the
 * image flag and the image source. It raises a change notification for each of them so bound views
 * refresh. Open loads the contents through FileOperations and reports failure as a notification
 * with a false result.
 */
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class AttachmentFileObject_FromWorld: Telbevex.Base.AttachmentFileObject
    {
        private XObj _xo {get;set;}

        public AttachmentFileObject_FromWorld(Telbevex.Base.External.XObj xo)
        {
            _xo=xo;
            this.DisplayName=_xo.D;
            this.DisplayCaption = "...";
        }

        public async override Task<string> GetFilename()
        {
            var tmp_fn = await Telbevex.Desktop.AppWorkflows.FileOperations.GetFilename_DAD(_xo);
            var fileExt = System.IO.Path.GetExtension(tmp_fn);
            DisplayCaption = fileExt.ToUpper()??"";
            RaisePropertyChanged("DisplayCaption");

            var dataDesc = "";

            // The size comes from the system attribute whose D equals "FileLength". For example, a
            // value of 2048 is cast to a long and formatted. If the attribute is missing or its
            // value is not positive, the size text is left unchanged.
            var fe = this._xo.SystemAtts.FirstOrDefault(d => d.D == "FileLength");

            if(fe != null && fe.DataRec != null)
            {
                if(fe.DataRec.vDouble() > 0)
                {
                    this.FileSizeDescription = Telbevex.Base.Helpers.GetBytesReadable((long)fe.DataRec.vDouble());
                    RaisePropertyChanged("FileSizeDescription");
                }
            }

            // For example ".JPG" becomes "jpg", which is in the image list, so IsImage is set and
            // ImageSource is pointed at the resolved file name.
            string fileType = fileExt.Replace(".", "").ToLower();

            if (fileType == "bmp" || fileType == "png" || fileType == "jpg" || fileType == "jpeg")
            {
                    IsImage = true;
            }
            else
            {
                IsImage = false;
            }

            RaisePropertyChanged("IsImage");

            if(IsImage == true)
            {
                ImageSource = tmp_fn;
                RaisePropertyChanged("ImageSource");
            }

                return tmp_fn;
        }


        public override async Task<bool> Open()
        {
            try
            {
                await Telbevex.Desktop.AppWorkflows.FileOperations.LoadFileContents_DAD_TryCache(_xo, true);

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
