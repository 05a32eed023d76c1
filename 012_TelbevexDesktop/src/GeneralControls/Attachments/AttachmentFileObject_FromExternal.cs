/*
 * An attachment entry for an external object that works out its caption, size and image preview
 * lazily. The constructor shows the object's name and a placeholder caption. GetFilename resolves
 * the file path, then sets the caption to the upper-case extension, the size from the FileLength
 * attribute, and the image flag and source, raising PropertyChanged for each. Open loads the file
 * contents and reports failure as a notification.
 */
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class AttachmentFileObject_FromExternal : AttachmentFileObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string ImageSource { get; set; }

        public bool IsImage { get; set; }

        XObj _xo;
        public AttachmentFileObject_FromExternal(XObj xo)
        {
            _xo = xo;
            DisplayName = xo.D;
            DisplayCaption = "...";
        }
        public override async Task<string> GetFilename()
        {
            string filepath = await FileOperations.GetFilename_DAD(_xo);

            string fileType = Path.GetExtension(filepath);

            DisplayCaption = fileType.ToUpper() ?? "";
            RaisePropertyChanged("DisplayCaption");

            // The size is shown only when a FileLength attribute exists, has a data record and
            // holds a positive value. That double is truncated to a long before formatting.
            DataAtt fileLengthAtt = _xo.SystemAtts.FirstOrDefault(d => d.D == "FileLength");
            if (fileLengthAtt != null && fileLengthAtt.DataRec != null)
            {
                if (fileLengthAtt.DataRec.vDouble() > 0)
                {
                    FileSizeDescription = Telbevex.Base.Helpers.GetBytesReadable((long)fileLengthAtt.DataRec.vDouble());
                    RaisePropertyChanged("FileSizeDescription");
                }
            }

            //images
            string fileTypeInCanonicalFmt = fileType.Replace(".", "").ToLower();
            // Matching ignores case once the dot is removed, so PHOTO.JPG gives jpg and counts as
            // an image, while any other extension does not.
            if (fileTypeInCanonicalFmt == "bmp" || fileTypeInCanonicalFmt == "png" || fileTypeInCanonicalFmt == "jpg" || fileTypeInCanonicalFmt == "jpeg")
            {
                IsImage = true;
            }
            else
            {
                IsImage = false;
            }
            RaisePropertyChanged("IsImage");

            // ImageSource is left unchanged for files that are not images.
            if (IsImage)
            {
                ImageSource = filepath;
                RaisePropertyChanged("ImageSource");
            }

            return filepath;
        }

        /// <summary>
        /// Every failure returns false instead of throwing, and the message shown always begins
        /// with "File is already open." followed by the exception text.
        /// </summary>
        public override async Task<bool> Open()
        {
            try
            {
                await FileOperations.LoadFileContents_DAD_TryCache(_xo, true);
                return true;
            }
            catch (System.Exception ex)
            {
                FailMessage = "File is already open. " + System.Environment.NewLine + ex.Message;
                Display.Notify("Error", FailMessage, Display2.Category.Error);
                return false;
            }
        }
    }

}
