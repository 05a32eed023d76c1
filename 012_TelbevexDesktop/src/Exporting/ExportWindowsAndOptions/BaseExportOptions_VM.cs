/*
 * Shared state for export option dialogs: page size, margins and a dip-to-millimetre scale, an
 * optional sign-off strip, optional PDFs merged before and after the export, the output directory
 * and some dialog flags. Geometry setters raise change notifications and then call the virtual
 * OnPageSetupChanged so derived classes can react. Derived values such as content-area sizes and
 * the paper-size name are computed on each read from the stored fields. LoadSettings and
 * SaveSettings persist the output directory and are virtual; the derived class shown calls the
 * base first.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Exporting;
using Telbevex.Base.JsonMapping.PdfMerge;
using Telbevex.WpfInterop;
using System.Collections.Generic;
using System.IO;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions {
	public abstract class BaseExportOptions_VM : Base_VM {

		protected bool? _IsCoverPageChecked;
		public bool? IsCoverPageChecked {
			get { return _IsCoverPageChecked; }
			set {
				_IsCoverPageChecked = value;
				RaisePropertyChanged(nameof(IsCoverPageChecked));
			}
		}

		private bool? _IncludePageNumbers = false;
		public bool? IncludePageNumbers {
			get { return _IncludePageNumbers; }
			set {
				_IncludePageNumbers = value;
				RaisePropertyChanged(nameof(IncludePageNumbers));
			}
		}

		/// <summary>
		/// A public field rather than a property, so assigning it raises no change notification; it
		/// stays XPS unless set.
		/// </summary>
		public FileFormats fileFormat = FileFormats.XPS;

		public enum FileFormats {
			XPS = 1,
			PDF = 2,
			Excel = 3,
			DADAPI = 4
		}

		private bool _IncludeSignOffStrip;
		public bool IncludeSignOffStrip {
			get { return _IncludeSignOffStrip; }
			set {
				_IncludeSignOffStrip = value;
				RaisePropertyChanged(nameof(IncludeSignOffStrip));
			}
		}

		// ---------------------------------------------
		// The space reserved for the sign-off strip
		// ---------------------------------------------
		public double SignOffStrip_scaled_height_in_dip
			=> PdfExportRules.SignOffReserveScaledDip(IncludeSignOffStrip, Scale_of_dip_to_mm);

		// ---------------------------------------------
		// Extra pdf pages:
		//   - 1 pdf before the activity
		//   - 1 pdf after the activity
		// ---------------------------------------------
		private string _LeadingPdfPath;
		/// <summary>
		/// Besides its own name, the setter raises LeadingPdfName and HasLeadingPdf because both
		/// are computed from this path and bindings would otherwise show stale values.
		/// </summary>
		public string LeadingPdfPath {
			get { return _LeadingPdfPath; }
			set {
				_LeadingPdfPath = value;
				RaisePropertyChanged(nameof(LeadingPdfPath));
				RaisePropertyChanged(nameof(LeadingPdfName));
				RaisePropertyChanged(nameof(HasLeadingPdf));
			}
		}

		private string _TrailingPdfPath;
		public string TrailingPdfPath {
			get { return _TrailingPdfPath; }
			set {
				_TrailingPdfPath = value;
				RaisePropertyChanged(nameof(TrailingPdfPath));
				RaisePropertyChanged(nameof(TrailingPdfName));
				RaisePropertyChanged(nameof(HasTrailingPdf));
			}
		}

		public bool HasLeadingPdf => !string.IsNullOrEmpty(LeadingPdfPath);
		public bool HasTrailingPdf => !string.IsNullOrEmpty(TrailingPdfPath);

		/// <summary>
		/// A path ending in intro.pdf shows intro.pdf, while a null or empty path shows the
		/// placeholder text.
		/// </summary>
		public string LeadingPdfName => HasLeadingPdf ? Path.GetFileName(LeadingPdfPath) : "None chosen";
		public string TrailingPdfName => HasTrailingPdf ? Path.GetFileName(TrailingPdfPath) : "None chosen";

		// Merge-action file entries for the leading (before) / trailing (after) pdfs
		public List<PdfMergeFile> LeadingPdfFiles()
			=> HasLeadingPdf ? new List<PdfMergeFile> { new PdfMergeFile(LeadingPdfPath) } : new List<PdfMergeFile>();
		/// <summary>
		/// Returns a new list on each call, empty when no path is set, so a caller that adds to it
		/// does not touch this object.
		/// </summary>
		public List<PdfMergeFile> TrailingPdfFiles()
			=> HasTrailingPdf ? new List<PdfMergeFile> { new PdfMergeFile(TrailingPdfPath) } : new List<PdfMergeFile>();

		public bool HasExtraPages => HasLeadingPdf || HasTrailingPdf;

		public enum Contexts {
			ActivityDetails = 1,
			Spreadsheet = 2
		}

		public Contexts context { get; private set; }

		public string TitleText { get; set; }

		public bool MassiveMergeAllowed { get; set; }

		public bool MassiveMergeTicked { get; set; }

		/// <summary>
		/// Not a notifying property, so it must be set before the view reads ExportCountText.
		/// </summary>
		public int ExportCount { get; set; } = 1;

		/// <summary>
		/// A count of 1 gives "1 activity chosen", 0 gives "0 activities chosen", and 1234 gives
		/// "1,234 activities chosen" with the current culture's group separator.
		/// </summary>
		public string ExportCountText => ExportCount == 1 ? "1 activity chosen" : $"{ExportCount:N0} activities chosen";

		private bool _OpenFileAfterExport;
		public bool OpenFileAfterExport {
			get { return _OpenFileAfterExport; }
			set {
				_OpenFileAfterExport = value;
				RaisePropertyChanged(nameof(OpenFileAfterExport));
			}
		}

		private string _OutputDirectory;
		public string OutputDirectory {
			get { return _OutputDirectory; }
			set {
				_OutputDirectory = value;
				RaisePropertyChanged(nameof(OutputDirectory));
			}
		}

		/// <summary>
		/// The defaults give 14 mm margins on a 210 by 297 mm page.
		/// </summary>
		private double _Margins_in_mm = 14;
		public double Margins_in_mm {
			get { return _Margins_in_mm; }
			set {
				_Margins_in_mm = value;
				RaisePropertyChanged(nameof(Margins_in_mm));
				// Runs after the notification, so an override reads the new margin through the
				// property.
				OnPageSetupChanged();
			}
		}

		private double _PageHeight_in_mm = 297;
		public double PageHeight_in_mm {
			get { return _PageHeight_in_mm; }
			set {
				_PageHeight_in_mm = value;
				RaisePropertyChanged(nameof(PageHeight_in_mm));
				// PaperSize is derived from width and height, so it is announced again whenever
				// either of them changes.
				RaisePropertyChanged(nameof(PaperSize));
				OnPageSetupChanged();
			}
		}

		private double _PageWidth_in_mm = 210;
		public double PageWidth_in_mm {
			get { return _PageWidth_in_mm; }
			set {
				_PageWidth_in_mm = value;
				RaisePropertyChanged(nameof(PageWidth_in_mm));
				RaisePropertyChanged(nameof(PaperSize));
				OnPageSetupChanged();
			}
		}

		// The paper-size dropdown: picking a known name sets width/height,
		// an unknown name counts as a custom size.
		public IReadOnlyList<string> PaperSizeNames => PaperSizeRules.Names;
		/// <summary>
		/// Once a name with no match is picked, PaperSize reads "Custom size" until a known name is
		/// picked; setting the width or height directly does not clear it.
		/// </summary>
		private bool _CustomPaperPicked;

		public string PaperSize {
			get {
				if(_CustomPaperPicked) return "Custom size";
				return PaperSizeRules.NameFor(PageWidth_in_mm, PageHeight_in_mm);
			}
			set {
				var size = PaperSizeRules.Find(value);
				_CustomPaperPicked = (size == null);
				// A known size writes the backing fields directly, so OnPageSetupChanged runs once
				// rather than once per dimension. An unknown name leaves the width and height as
				// they were.
				if(size != null) {
					_PageWidth_in_mm = size.WidthMm;
					_PageHeight_in_mm = size.HeightMm;
					RaisePropertyChanged(nameof(PageWidth_in_mm));
					RaisePropertyChanged(nameof(PageHeight_in_mm));
					OnPageSetupChanged();
				}
				RaisePropertyChanged(nameof(PaperSize));
			}
		}

		/// <summary>
		/// Defaults to 1.5 and feeds the sign-off reserve and both content-area sizes.
		/// </summary>
		private double _Scale_of_dip_to_mm = 1.5;
		public double Scale_of_dip_to_mm {
			get { return _Scale_of_dip_to_mm; }
			set {
				_Scale_of_dip_to_mm = value;
				RaisePropertyChanged(nameof(Scale_of_dip_to_mm));
				OnPageSetupChanged();
			}
		}

		/// <summary>
		/// An empty hook; the geometry setters and the PaperSize setter call it after raising their
		/// notifications.
		/// </summary>
		protected virtual void OnPageSetupChanged() {
		}

		/// <summary>
		/// Range limits exposed for the UI; the setters above store any value without checking
		/// them.
		/// </summary>
		public double PageMinDimension_in_mm { get; set; } = 200;
		public double PageMaxDimension_in_mm { get; set; } = 10000;
		public double PageMinMargins_in_mm { get; set; } = 0;
		public double PageMaxMargins_in_mm { get; set; } = 50;
		/// <summary>
		/// The height loses the sign-off strip reserve as well as the margins, while the width
		/// loses only the margins; both use SpreadsheetPdfRules.ScaledContentAreaDip.
		/// </summary>
		public double Page_scaled_content_area_height_in_dip
			=> Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.ScaledContentAreaDip(PageHeight_in_mm, Margins_in_mm, Scale_of_dip_to_mm) - SignOffStrip_scaled_height_in_dip;
		public double Page_scaled_content_area_width_in_dip => Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPdfRules.ScaledContentAreaDip(PageWidth_in_mm, Margins_in_mm, Scale_of_dip_to_mm);
		public double ScaleMin { get; set; } = 1;
		public double ScaleMax { get; set; } = 10;

		/// <summary>
		/// LoadSettings is virtual and runs before context is assigned, so an override runs before
		/// its own class's constructor body and sees context still at default 0.
		/// </summary>
		public BaseExportOptions_VM(Contexts context) {
			LoadSettings();
			this.context = context;
			OpenFileAfterExport = true;
		}

		public virtual void LoadSettings() {
			// The temp folder is the fallback, and a non-empty saved CustomOutputDir replaces it.
			OutputDirectory = App.MyDocumentsTemp();
			string v = Properties.Settings.Default.CustomOutputDir;
			if(v != null && v.Length > 0) {
				OutputDirectory = Properties.Settings.Default.CustomOutputDir;
			}
		}

		public virtual void SaveSettings() {
			// Choosing the temp folder saves nothing, so a custom directory saved earlier stays in
			// settings and comes back on the next load.
			if(OutputDirectory != null && OutputDirectory != App.MyDocumentsTemp()) {
				Properties.Settings.Default.CustomOutputDir = OutputDirectory;
			}
		}
	}
}
