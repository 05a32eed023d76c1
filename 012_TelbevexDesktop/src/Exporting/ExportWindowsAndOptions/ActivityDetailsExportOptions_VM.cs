/*
 * Holds the choices for exporting activities to PDF as bindable nullable checkbox flags, split
 * into the activity's own content and content taken from its linked item. LoadSettings fills the
 * flags from the application settings, SaveSettings writes them back, and Content packs them into
 * an ActivityPdfContent for the exporter. Each flag setter raises a change notification so bound
 * checkboxes refresh. WithDefaultContent builds a fixed preset over the loaded settings, and Init
 * stores a list of ActivityDocumentForExport_VM.
 */
using Telbevex.Base;
using Telbevex.Base.Exporting;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions {
	public class ActivityDetailsExportOptions_VM : BaseExportOptions_VM {

		/// <summary>
		/// Plain auto-property with no change notification, so later assignments are not announced
		/// to bindings; the constructor sets it.
		/// </summary>
		public Visibility WorldObjectOptionsVisibility { get; set; }
		public string WorldObjectOptionsHeader {
			get {
				// The header wording depends on GeneralContext.SupportsDadOperations: false gives
				// the linked-item text and true gives the dad-item text.
				if(!GeneralContext.SupportsDadOperations) return "From the linked item";
				return "From the dad item";
			}
		}

		private bool? _IsSimDataChecked;
		public bool? IsSimDataChecked {
			get { return _IsSimDataChecked; }
			set {
				_IsSimDataChecked = value;
				RaisePropertyChanged(nameof(IsSimDataChecked));
			}
		}

		private bool? _IsSimRelsChecked;
		public bool? IsSimRelsChecked {
			get { return _IsSimRelsChecked; }
			set {
				_IsSimRelsChecked = value;
				RaisePropertyChanged(nameof(IsSimRelsChecked));
			}
		}

		/// <summary>
		/// This flag is saved under the ActivityPdfIsDadConnectionsChecked setting and reaches the
		/// exporter as LinkedConnections, so a rename on either side must keep both in step.
		/// </summary>
		private bool? _IsSimWiringChecked;
		public bool? IsSimWiringChecked {
			get { return _IsSimWiringChecked; }
			set {
				_IsSimWiringChecked = value;
				RaisePropertyChanged(nameof(IsSimWiringChecked));
			}
		}

		private bool? _IsSimImageChecked;
		public bool? IsSimImageChecked {
			get { return _IsSimImageChecked; }
			set {
				_IsSimImageChecked = value;
				RaisePropertyChanged(nameof(IsSimImageChecked));
			}
		}

		private bool? _IsSimRefPdfsChecked;
		public bool? IsSimRefPdfsChecked {
			get { return _IsSimRefPdfsChecked; }
			set {
				_IsSimRefPdfsChecked = value;
				RaisePropertyChanged(nameof(IsSimRefPdfsChecked));
			}
		}

		private bool? _IsSimSavedLayoutChecked;
		public bool? IsSimSavedLayoutChecked {
			get { return _IsSimSavedLayoutChecked; }
			set {
				_IsSimSavedLayoutChecked = value;
				RaisePropertyChanged(nameof(IsSimSavedLayoutChecked));
			}
		}

		public Visibility ActivityOptionsVisibility { get; set; }

		private bool? _IsActivityHistoryChecked;
		public bool? IsActivityHistoryChecked {
			get { return _IsActivityHistoryChecked; }
			set {
				_IsActivityHistoryChecked = value;
				RaisePropertyChanged(nameof(IsActivityHistoryChecked));
			}
		}

		private bool? _IsActivityDataChecked;
		public bool? IsActivityDataChecked {
			get { return _IsActivityDataChecked; }
			set {
				_IsActivityDataChecked = value;
				RaisePropertyChanged(nameof(IsActivityDataChecked));
			}
		}

		private bool? _IsActivityImagesChecked;
		public bool? IsActivityImagesChecked {
			get { return _IsActivityImagesChecked; }
			set {
				_IsActivityImagesChecked = value;
				RaisePropertyChanged(nameof(IsActivityImagesChecked));
			}
		}

		private bool? _IsActivityStatusChecked;
		public bool? IsActivityStatusChecked {
			get { return _IsActivityStatusChecked; }
			set {
				_IsActivityStatusChecked = value;
				RaisePropertyChanged(nameof(IsActivityStatusChecked));
			}
		}

		/// <summary>
		/// A plain bool, but SaveSettings stores it as text and LoadSettings parses it back.
		/// </summary>
		private bool _IncludeLastEditInfo;
		public bool IncludeLastEditInfo {
			get { return _IncludeLastEditInfo; }
			set {
				_IncludeLastEditInfo = value;
				RaisePropertyChanged(nameof(IncludeLastEditInfo));
			}
		}

		private bool _IncludeActivityLink;
		public bool IncludeActivityLink {
			get { return _IncludeActivityLink; }
			set {
				_IncludeActivityLink = value;
				RaisePropertyChanged(nameof(IncludeActivityLink));
			}
		}

		private bool? _IsEmbeddedPDFAttachmentsChecked;
		public bool? IsEmbeddedPDFAttachmentsChecked {
			get { return _IsEmbeddedPDFAttachmentsChecked; }
			set {
				_IsEmbeddedPDFAttachmentsChecked = value;
				RaisePropertyChanged(nameof(IsEmbeddedPDFAttachmentsChecked));
			}
		}

		private bool? _IsPDFAttachmentsChecked;
		public bool? IsPDFAttachmentsChecked {
			get { return _IsPDFAttachmentsChecked; }
			set {
				_IsPDFAttachmentsChecked = value;
				RaisePropertyChanged(nameof(IsPDFAttachmentsChecked));
			}
		}		

		public List<ActivityDocumentForExport_VM> afes { get; set; }

		/// <summary>
		/// The base constructor already calls the virtual LoadSettings, so this override runs once
		/// there, before this body, and again here on the fully built object.
		/// </summary>
		public ActivityDetailsExportOptions_VM() : base(Contexts.ActivityDetails) {
			TitleText = "Activity PDF Options";
			ActivityOptionsVisibility = Visibility.Visible;
			WorldObjectOptionsVisibility = Visibility.Visible;
			LoadSettings();
			OpenFileAfterExport = true;
		}

		/// <summary>
		/// A nullable backing field behind a non-nullable property, so it reads as false while
		/// unset; it is neither loaded from nor saved to settings here.
		/// </summary>
		private bool? _CopyFilesToOutputDirectory;
		public bool CopyFilesToOutputDirectory {
			get { return _CopyFilesToOutputDirectory.GetValueOrDefault(); }
			set {
				_CopyFilesToOutputDirectory = value;
				RaisePropertyChanged(nameof(CopyFilesToOutputDirectory));
			}
		}

		/// <summary>
		/// The object initializer runs after the constructor, so these values replace what
		/// LoadSettings read. IncludePageNumbers, IncludeActivityLink, IncludeLastEditInfo and
		/// OutputDirectory keep their loaded values, and OpenFileAfterExport ends up false despite
		/// the constructor.
		/// </summary>
		public static ActivityDetailsExportOptions_VM WithDefaultContent() {
			return new ActivityDetailsExportOptions_VM() {
				fileFormat = BaseExportOptions_VM.FileFormats.PDF,
				IsActivityStatusChecked = true,
				IsActivityDataChecked = true,
				IsActivityHistoryChecked = true,
				IsActivityImagesChecked = false,
				IsPDFAttachmentsChecked = false,
				IsEmbeddedPDFAttachmentsChecked = false,
				IsSimDataChecked = false,
				IsSimRelsChecked = false,
				IsSimWiringChecked = false,
				IsSimImageChecked = false,
				IsSimRefPdfsChecked = false,
				IsSimSavedLayoutChecked = false,
				IncludeSignOffStrip = false,
				CopyFilesToOutputDirectory = false,
				MassiveMergeAllowed = true,
				MassiveMergeTicked = true,
				OpenFileAfterExport = false
			};
		}

		/// <summary>
		/// Only stores the list; with no await, the returned task is already complete.
		/// </summary>
		public async Task Init(List<ActivityDocumentForExport_VM> afes) {
			this.afes = afes;
		}

		/// <summary>
		/// The base call sets OutputDirectory first; the flags then come from the
		/// ActivityPdf-prefixed settings.
		/// </summary>
		public override void LoadSettings() {
			base.LoadSettings();

			var Default = Properties.Settings.Default;

			IsActivityDataChecked = Default.ActivityPdfIsActivityDataChecked;
			IsActivityHistoryChecked = Default.ActivityPdfIsActivityHistoryChecked;
			IsActivityImagesChecked = Default.ActivityPdfIsActivityImagesChecked;
			IsActivityStatusChecked = Default.ActivityPdfIsActivityStatusChecked;
			IsEmbeddedPDFAttachmentsChecked = Default.ActivityPdfIsEmbeddedPDFAttachmentsChecked;
			IsPDFAttachmentsChecked = Default.ActivityPdfIsPDFAttachmentsChecked;
			IsSimDataChecked = Default.ActivityPdfIsSimDataChecked;
			IsSimRelsChecked = Default.ActivityPdfIsSimRelsChecked;
			IsSimWiringChecked = Default.ActivityPdfIsDadConnectionsChecked;
			IsSimImageChecked = Default.ActivityPdfIsSimImageChecked;
			IsSimRefPdfsChecked = Default.ActivityPdfIsSimRefPdfsChecked;

			IncludePageNumbers = Default.ActivityPdfIncludePageNumbers;
			IncludeSignOffStrip = Default.ActivityPdfIncludeSignOffStrip;
			IncludeActivityLink = Default.ActivityPdfIncludeActivityLink;
			// The setting is stored as text: "True" or "False" parse to a bool, and anything
			// bool.TryParse rejects becomes null. PdfExportRules.IncludesLastEditDetails then
			// combines that value with the global ShowLastEditInfo setting to give the result.
			IncludeLastEditInfo = PdfExportRules.IncludesLastEditDetails(bool.TryParse(Default.ActivityPdfIncludeLastEditInfo, out bool v) ? v : null, Default.ShowLastEditInfo);
		}

		/// <summary>
		/// Maps the tri-state checkboxes to plain flags, and a null (indeterminate) box counts as
		/// false. The Sim flags feed the Linked fields; for example, IsSimImageChecked feeds
		/// LinkedImages.
		/// </summary>
		public ActivityPdfContent Content() {
			return new ActivityPdfContent {
				Status = IsActivityStatusChecked.GetValueOrDefault(),
				Data = IsActivityDataChecked.GetValueOrDefault(),
				History = IsActivityHistoryChecked.GetValueOrDefault(),
				LinkedData = IsSimDataChecked.GetValueOrDefault(),
				LinkedConnections = IsSimWiringChecked.GetValueOrDefault(),
				LinkedRelationships = IsSimRelsChecked.GetValueOrDefault(),
				PdfAttachments = IsPDFAttachmentsChecked.GetValueOrDefault(),
				ImageAttachments = IsActivityImagesChecked.GetValueOrDefault(),
				EmbeddedPdfAttachments = IsEmbeddedPDFAttachmentsChecked.GetValueOrDefault(),
				LinkedImages = IsSimImageChecked.GetValueOrDefault(),
				LinkedPdfs = IsSimRefPdfsChecked.GetValueOrDefault()
			};
		}

		/// <summary>
		/// Every nullable checkbox must hold true or false here, because .Value on null throws
		/// InvalidOperationException and the settings after it are then left unwritten. The base
		/// call has already stored the output directory by then. IncludePageNumbers instead uses
		/// GetValueOrDefault, so a null is saved as false.
		/// </summary>
		public override void SaveSettings() {
			base.SaveSettings();

			var Default = Properties.Settings.Default;

			Default.ActivityPdfIsActivityDataChecked = IsActivityDataChecked!.Value;
			Default.ActivityPdfIsActivityHistoryChecked = IsActivityHistoryChecked!.Value;
			Default.ActivityPdfIsActivityImagesChecked = IsActivityImagesChecked!.Value;
			Default.ActivityPdfIsActivityStatusChecked = IsActivityStatusChecked!.Value;
			Default.ActivityPdfIsEmbeddedPDFAttachmentsChecked = IsEmbeddedPDFAttachmentsChecked!.Value;
			Default.ActivityPdfIsPDFAttachmentsChecked = IsPDFAttachmentsChecked!.Value;
			Default.ActivityPdfIsSimDataChecked = IsSimDataChecked!.Value;
			Default.ActivityPdfIsSimRelsChecked = IsSimRelsChecked!.Value;
			Default.ActivityPdfIsDadConnectionsChecked = IsSimWiringChecked!.Value;
			Default.ActivityPdfIsSimImageChecked = IsSimImageChecked!.Value;
			Default.ActivityPdfIsSimRefPdfsChecked = IsSimRefPdfsChecked!.Value;

			Default.ActivityPdfIncludePageNumbers = IncludePageNumbers.GetValueOrDefault();
			Default.ActivityPdfIncludeSignOffStrip = IncludeSignOffStrip;
			Default.ActivityPdfIncludeActivityLink = IncludeActivityLink;
			// bool.ToString gives "True" or "False", which is the form the parse in LoadSettings
			// accepts.
			Default.ActivityPdfIncludeLastEditInfo = IncludeLastEditInfo.ToString();
		}
	}
}
