using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using Telbevex.Desktop.Themes;

namespace Telbevex.Desktop.MainInterface
{
    /// <summary>
    /// ViewModel for a single qualification attachment (file).
    /// Represents a BlobFile associated with a UserQualification.
    /// </summary>
    public class QualificationAttachment_VM : Base_VM
    {
        /// <summary>
        /// Gets or sets the underlying blob file.
        /// </summary>
        public BlobFile BlobFile { get; set; }

        /// <summary>
        /// Gets the display name from the original filename (SystemAtts), falling back to blob name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The order of preference is SystemAtts[2], then D, then "Unknown". AttachmentItem
                // uses the same order for its file name.
                if (BlobFile == null) return "Unknown";
                // Prefer the stored original filename over blob.D, which may be a stale/generated name
                if (BlobFile.SystemAtts != null && BlobFile.SystemAtts.Count > 2 && BlobFile.SystemAtts[2].DataRec != null)
                    return BlobFile.SystemAtts[2].DataRec.vString() ?? BlobFile.D ?? "Unknown";
                return BlobFile.D ?? "Unknown";
            }
        }

        /// <summary>
        /// Gets the file size as a human-readable string.
        /// </summary>
        public string FileSizeDescription
        {
            get
            {
                if (BlobFile == null) return "";
                var bytes = BlobFile.GetBlobSize();
                // Integer division rounds down, so 1,572,864 bytes shows as "1 MB" and 1023 bytes
                // shows as "1023 B".
                if (bytes < 1024) return $"{bytes} B";
                if (bytes < 1024 * 1024) return $"{bytes / 1024} KB";
                return $"{bytes / (1024 * 1024)} MB";
            }
        }

        /// <summary>
        /// Gets whether this attachment is an image (for preview).
        /// </summary>
        public bool IsImage
        {
            get
            {
                // The comparison ignores case. A file with a name such as "photo.webp" is not
                // treated as an image.
                var ext = Path.GetExtension(DisplayName)?.ToLower();
                return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif" || ext == ".bmp";
            }
        }

        private ImageSource _imageSource;
        /// <summary>
        /// Gets or sets the image preview source (for image attachments).
        /// </summary>
        public ImageSource ImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Initializes a new instance of the QualificationAttachment_VM class.
        /// </summary>
        public QualificationAttachment_VM(BlobFile blobFile)
        {
            BlobFile = blobFile;
        }

        /// <summary>
        /// Load image preview for image attachments.
        /// </summary>
        public async Task LoadImagePreviewAsync()
        {
            if (!IsImage || BlobFile?.Contents == null)
                return;

            try
            {
                // The bitmap is built on the UI thread. The error catch applies only to code that
                // runs inside this call.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(BlobFile.Contents);
                    // OnLoad decodes the image at EndInit, so the image does not depend on the
                    // stream after this point.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only, which allows it to be used outside the
                    // thread that created it.
                    bitmap.Freeze();
                    ImageSource = bitmap;
                });
            }
            catch
            {
                // Ignore image loading errors
            }
        }
    }

    /// <summary>
    /// ViewModel for a single UserQualification row.
    /// Wraps a UserQualification object with its display properties and commands.
    /// </summary>
    public class UserQualification_VM : Base_VM
    {
        /// <summary>
        /// Gets or sets the underlying UserQualification object.
        /// </summary>
        public UserQualification Qualification { get; set; }

        /// <summary>
        /// Gets or sets the list of attachments for this qualification.
        /// </summary>
        public ObservableCollection<QualificationAttachment_VM> Attachments { get; set; }

        /// <summary>
        /// Gets the qualification ID.
        /// </summary>
        public int Id => Qualification?.id ?? 0;

        /// <summary>
        /// Gets or sets the qualification type ID.
        /// </summary>
        public int QualificationTypeId
        {
            get => Qualification?.B ?? 0;
            set
            {
                if (Qualification != null)
                {
                    Qualification.B = value;
                    RaisePropertyChanged("QualificationTypeId");
                    // The type id is changed, but D is not, so TypeDisplayName still shows the old
                    // name until D is updated as well.
                    RaisePropertyChanged("TypeDisplayName");
                }
            }
        }

        /// <summary>
        /// Gets the display name for the qualification type.
        /// </summary>
        public string TypeDisplayName
        {
            get
            {
                return Qualification?.D ?? "Unknown";
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get => Qualification?.GetDescription() ?? string.Empty;
        }

        /// <summary>
        /// Gets whether the qualification has at least one attachment.
        /// </summary>
        public bool HasAttachments => Attachments != null && Attachments.Count > 0;

        /// <summary>
        /// Gets a count of attachments as a string for display.
        /// </summary>
        public string AttachmentCountDisplay
        {
            get
            {
                if (!HasAttachments)
                    return "None";
                return $"{Attachments.Count} file(s)";
            }
        }

        /// <summary>
        /// Gets the attached files' background color based on whether files exist.
        /// </summary>
        public Brush AttachmentStatusColor
        {
            get
            {
                if (!HasAttachments)
                    return ThemeManager.Brush("TextMuted");
                return ThemeManager.Brush("Success");
            }
        }

        /// <summary>
        /// Gets or sets the command for opening/viewing a file.
        /// </summary>
        public ICommand FileOpenClickedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for deleting a file.
        /// </summary>
        public ICommand FileDeleteClickedCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the UserQualification_VM class.
        /// </summary>
        public UserQualification_VM()
        {
            Qualification = new UserQualification();
            Attachments = new ObservableCollection<QualificationAttachment_VM>();
        }

        /// <summary>
        /// Initializes a new instance of the UserQualification_VM class with an existing qualification.
        /// </summary>
        /// <param name="qualification">The qualification to wrap.</param>
        /// <param name="attachments">Optional list of attachments.</param>
        public UserQualification_VM(UserQualification qualification, List<BlobFile> attachments = null)
        {
            Qualification = qualification ?? new UserQualification();
            Attachments = new ObservableCollection<QualificationAttachment_VM>();

            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    Attachments.Add(new QualificationAttachment_VM(attachment));
                }
            }
        }

        /// <summary>
        /// Add an attachment to this qualification.
        /// </summary>
        /// <param name="blobFile">The blob file to attach.</param>
        public void AddAttachment(BlobFile blobFile)
        {
            Attachments.Add(new QualificationAttachment_VM(blobFile));
            RaisePropertyChanged("HasAttachments");
            RaisePropertyChanged("AttachmentCountDisplay");
        }

        /// <summary>
        /// Get the list of BlobFile objects for saving.
        /// </summary>
        public List<BlobFile> GetBlobFiles()
        {
            // Attachments with no blob add null entries to this list.
            return Attachments.Select(a => a.BlobFile).ToList();
        }
    }
}
