using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Telbevex.Desktop.MainInterface
{
    /// <summary>
    /// ViewModel for AttachmentItem - represents a file attachment.
    /// </summary>
    public class AttachmentItem : Base_VM
    {
        /// <summary>
        /// The existing blob file (for loading existing attachments).
        /// </summary>
        public BlobFile ExistingFile { get; set; }

        /// <summary>
        /// The file contents (for new attachments).
        /// </summary>
        public byte[] Contents { get; set; }

        /// <summary>
        /// The file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Whether this is a new attachment (not yet persisted).
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Get the file size description.
        /// </summary>
        public string FileSizeDescription
        {
            get
            {
                // New attachments give their length in bytes. Existing ones without loaded
                // contents fall back to the stored blob size, and the value is 0 when neither is
                // known.
                int size = Contents?.Length ?? ExistingFile?.GetBlobSize() ?? 0;
                return Telbevex.Base.Helpers.GetBytesReadable(size);
            }
        }

        /// <summary>
        /// Get the file extension for display.
        /// </summary>
        public string FileExtension
        {
            get
            {
                // For example, "scan.final.pdf" becomes "PDF". A name with no extension shows
                // "FILE".
                string ext = Path.GetExtension(FileName)?.TrimStart('.').ToUpperInvariant();
                return string.IsNullOrEmpty(ext) ? "FILE" : ext;
            }
        }

        /// <summary>
        /// Constructor for existing attachment.
        /// </summary>
        public AttachmentItem(BlobFile existingFile)
        {
            ExistingFile = existingFile;
            // Prefer the stored original filename (SystemAtts[2]) over blob.D, which may be a stale/generated name
            if (existingFile?.SystemAtts != null && existingFile.SystemAtts.Count > 2 && existingFile.SystemAtts[2].DataRec != null)
                FileName = existingFile.SystemAtts[2].DataRec.vString() ?? existingFile?.D ?? "Unknown";
            else
                FileName = existingFile?.D ?? "Unknown";
            // This may be null until the contents are loaded later.
            Contents = existingFile?.Contents;
            IsNew = false;
        }

        /// <summary>
        /// Constructor for new attachment.
        /// </summary>
        public AttachmentItem(string fileName, byte[] contents)
        {
            FileName = fileName;
            Contents = contents;
            IsNew = true;
        }
    }

    /// <summary>
    /// ViewModel for the EditUserQualificationWindow.
    /// Handles editing of a single qualification with its attachments.
    /// </summary>
    public class EditUserQualification_VM : Base_VM
    {
        // List to track attachments that should be removed
        private List<int> _attachmentsToRemove = new List<int>();

        // Qualification type IDs that are already in use and should not be offered in the picker.
        private HashSet<int> _excludedTypeIds = new HashSet<int>();

        /// <summary>
        /// The qualification being edited.
        /// </summary>
        public UserQualification Qualification { get; private set; }

        /// <summary>
        /// Collection of attachments.
        /// </summary>
        public ObservableCollection<AttachmentItem> Attachments { get; set; }

        /// <summary>
        /// List of available qualification types.
        /// </summary>
        public ObservableCollection<UserQualificationType> QualificationTypes { get; set; }

        /// <summary>
        /// The master database's qualification types, loaded by MyQualificationsControl before it
        /// opens the dialog; each new view model copies them into QualificationTypes.
        /// </summary>
        public static List<UserQualificationType> LoadedQualificationTypes { get; set; } = new List<UserQualificationType>();

        /// <summary>
        /// Reads the qualification types from the master database, ordered by name; null when the
        /// read fails.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<UserQualificationType>> ReadQualificationTypesAsync()
        {
            var r = await GeneralContext.Tools.Execute(new QueryObjsTool(), new QueryObjsInput((int)ObjTypes.UserQualificationType, null, "d", false, null, ToolDbTarget.Telbevex));
            return r.Success ? r.Value.OfType<UserQualificationType>().ToList() : null;
        }

        /// <summary>
        /// Whether the qualification has at least one attachment.
        /// </summary>
        public bool HasAttachment => Attachments != null && Attachments.Count > 0;

        /// <summary>
        /// Whether the maximum number of attachments (1) has been reached.
        /// </summary>
        public bool CanAddAttachment => Attachments == null || Attachments.Count < MaxAttachmentsPerQualification;

        /// <summary>
        /// A qualification holds only one file, and CanAddAttachment turns false as soon as one is
        /// present.
        /// </summary>
        public const int MaxAttachmentsPerQualification = 1;

        // Filter for the qualification type dropdown
        private string _typeFilter;
        /// <summary>
        /// Setting this also refreshes FilteredQualificationTypes, because that list is computed on
        /// every read and is not stored.
        /// </summary>
        public string TypeFilter
        {
            get => _typeFilter;
            set
            {
                _typeFilter = value;
                RaisePropertyChanged("TypeFilter");
                RaisePropertyChanged("FilteredQualificationTypes");
            }
        }

        /// <summary>
        /// Filtered qualification types based on filter text.
        /// </summary>
        public IEnumerable<UserQualificationType> FilteredQualificationTypes
        {
            get
            {
                // Types that are already in use are always hidden, even when they match the
                // filter. The results are ordered by DisplayName before filtering.
                var types = QualificationTypes
                    .Where(q => !_excludedTypeIds.Contains(q.id))
                    .OrderBy(q => q.DisplayName);
                if (string.IsNullOrWhiteSpace(_typeFilter))
                    return types;
                // The filter matches any part of the name and ignores case, so "eng" matches
                // "Engineer".
                return types.Where(q => q.DisplayName.Contains(_typeFilter, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Whether a valid qualification type has been selected.
        /// </summary>
        public bool CanSave => SelectedQualificationType != null;

        private UserQualificationType _selectedQualificationType;
        /// <summary>
        /// Selected qualification type from catalog.
        /// </summary>
        public UserQualificationType SelectedQualificationType
        {
            get => _selectedQualificationType;
            set
            {
                _selectedQualificationType = value;
                RaisePropertyChanged("SelectedQualificationType");
                RaisePropertyChanged("CanSave");
            }
        }

        private string _description;
        /// <summary>
        /// Optional description of the qualification.
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Default constructor for adding a new qualification.
        /// </summary>
        public EditUserQualification_VM(IEnumerable<int> excludedTypeIds = null)
            : this(new UserQualification(), null, excludedTypeIds)
        {
        }

        /// <summary>
        /// Constructor for editing an existing qualification.
        /// </summary>
        /// <param name="qualification">The qualification to edit.</param>
        /// <param name="attachments">List of attachments.</param>
        /// <param name="excludedTypeIds">Qualification type IDs already in use — hidden from the type picker.</param>
        public EditUserQualification_VM(UserQualification qualification, List<BlobFile> attachments, IEnumerable<int> excludedTypeIds = null)
        {
            Qualification = qualification ?? new UserQualification();
            Attachments = new ObservableCollection<AttachmentItem>();
            // The ids are copied into a new set, so later changes to the caller's sequence do not
            // affect the picker.
            _excludedTypeIds = excludedTypeIds != null ? new HashSet<int>(excludedTypeIds) : new HashSet<int>();

            // Load existing attachments
            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    Attachments.Add(new AttachmentItem(attachment));
                }
            }

            // Filled before the lookup below, so an edited qualification shows its own type picked.
            QualificationTypes = new ObservableCollection<UserQualificationType>(LoadedQualificationTypes);

            // Find the currently selected type
            _selectedQualificationType = QualificationTypes.FirstOrDefault(x => x.id == Qualification.B);

            // Load existing description
            _description = Qualification.GetDescription() ?? string.Empty;
        }

        /// <summary>
        /// Add a new attachment to the qualification.
        /// </summary>
        public void AddAttachment(string fileName, byte[] contents)
        {
            Attachments.Add(new AttachmentItem(fileName, contents));
            RaisePropertyChanged("HasAttachment");
            RaisePropertyChanged("CanAddAttachment");
        }

        /// <summary>
        /// Remove an attachment from the qualification.
        /// </summary>
        public void RemoveAttachment(AttachmentItem item)
        {
            // If it's an existing file, mark it for removal
            if (!item.IsNew && item.ExistingFile != null)
            {
                // Only files that were stored before need a delete on save. Removing a new file
                // just drops it from the list.
                _attachmentsToRemove.Add(item.ExistingFile.id);
            }
            Attachments.Remove(item);
            RaisePropertyChanged("HasAttachment");
            RaisePropertyChanged("CanAddAttachment");
        }

        /// <summary>
        /// Get the list of new attachments to be added during save.
        /// </summary>
        public List<AttachmentItem> GetAttachmentsToAdd()
        {
            return Attachments.Where(a => a.IsNew).ToList();
        }

        /// <summary>
        /// Get the list of attachment IDs to be removed during save.
        /// </summary>
        public List<int> GetAttachmentsToRemove()
        {
            // The live list is returned, not a copy, so the caller sees any removals made after
            // this call.
            return _attachmentsToRemove;
        }

        /// <summary>
        /// Apply changes to the qualification.
        /// </summary>
        public void ApplyChanges()
        {
            // Update qualification type
            if (SelectedQualificationType != null)
            {
                Qualification.B = SelectedQualificationType.id;
            }

            // Update description via attribute
            Qualification.AddEmptyDataRecs();
            // AddEmptyDataRecs runs first so that SystemAtts[0] exists before the description slot
            // is read.
            var desc = Qualification.SystemAtts[0].DataRec;
            if (desc != null)
                desc.v = Description ?? string.Empty;

            // Store type display name for convenience
            Qualification.D = SelectedQualificationType?.DisplayName ?? "Unknown";
        }
    }
}
