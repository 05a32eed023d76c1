/*
 * Spreadsheet-level context menu functions. Each class supplies a caption and icon, an
 * IsValidAsync check that decides whether it is offered, and a GoAsync that hands the work to the
 * spreadsheet reached through the Menu cast from cm, so exporting, refreshing and report handling
 * happen there. Six are always offered; the others depend on scope permissions to raise activities
 * or edit reports, on a selection existing, on the current role together with project flags, or on
 * the reports tree having entries.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.MainInterface;
using CustomChromeLibrary;

namespace Telbevex.Desktop.Spreadsheet.SpreadsheetContextFunctions
{
	public class CloseAllSheets : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public CloseAllSheets( BaseMenu cm ) : base(cm)
		{
			this.caption = "Close All Spreadsheets";
			this.Icon = AppIcon.Delete;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.CloseAllSheets();
			return;
		}//eom

	}//eoc


	public class ExportCoordinates : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportCoordinates( BaseMenu cm ) : base(cm)
		{
			this.caption = "Export Coordinates";
			this.Icon = AppIcon.Gps;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.ExportToKML();
			return;
		}//eom
	}//eoc


	public class ImportRowsFromExcel : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ImportRowsFromExcel( BaseMenu cm ) : base(cm)
		{
			this.caption = "Import rows from Excel…";
			this.Icon = AppIcon.ExportExcel;
		}

		public override Task<bool> IsValidAsync()
		{
			AppScopeContainer sc = App.CurrentScopeContainer;

			// A missing scope container or one without raise permission hides the entry.
			if ( sc == null || !sc.CanRaiseActivity )
			{
				return Task.FromResult( false );
			}//fi

			// Once the templates list has loaded, don't offer raise when there are none.
			if ( sc.AdhocRaiseTemplatesLoaded && !sc.HasAdhocRaiseTemplates )
			{
				return Task.FromResult( false );
			}//fi

			return Task.FromResult( true );
		}//eom

		public override Task GoAsync()
		{
			//	Raise prefills a subject, so carry it when all rows share exactly one.
			var sheet =
				this.menu.spreadsheet._qr?.UnorderedResultList?
					.Where( r => r.rs_id > 0 )
					.Select( r => r.rs_id )
					.Distinct()
					.ToList();

			// Rows with rs_id 0 or below are ignored. Example: rs_id values 7, 7, 0 give the
			// distinct list [7], so 7 is prefilled; 7 and 9 give two entries and no subject. A
			// null query result also gives no subject.
			int? subjectId = ( sheet != null && sheet.Count == 1 ) ? sheet[0] : (int?) null;

			var raiseWindow = new Desktop.RaiseActivityTab.RaiseActivityWindow( subjectId );
			// The dialog's result is not read; the raise window handles the outcome itself.
			CustomChromeLibrary.ModalDialog.Show( raiseWindow, null );

			return Task.CompletedTask;
		}//eom
	}//eoc


	public class ExportToExcel : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportToExcel( BaseMenu cm ) : base(cm)
		{
			this.caption = "Export spreadsheet to Excel";
			this.Icon = AppIcon.ExportExcel;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.ExportToExcel();
			return;
		}//eom
	}//eoc


	public class ExportSelectedToExcel : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportSelectedToExcel( BaseMenu cm ) : base(cm)
		{
			this.caption = "Export selected to Excel";
			this.Icon = AppIcon.ExportExcel;
		}

		public override Task<bool> IsValidAsync()
		{
			// Offered only when the spreadsheet reports one or more selected activities.
			return Task.FromResult( this.menu.spreadsheet.GetSelectedActivities().Count > 0 );
		}

		public override Task GoAsync()
		{
			this.menu.spreadsheet.ExportSelectedToExcel();
			return Task.CompletedTask;
		}//eom
	}//eoc


	public class ExportToPdf : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportToPdf( BaseMenu cm ) : base(cm)
		{
			this.caption = "Generate PDF Report";
			this.Icon = AppIcon.ExportPdf;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.ExportToPdf();
			return;
		}//eom

	}//eoc


	public class ExportToIndividualPdfs : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportToIndividualPdfs( BaseMenu cm ) : base(cm)
		{
			this.caption = "Generate Individual PDF Reports";
			this.Icon = AppIcon.ExportPdf;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.ExportToPdfs();
			return;
		}//eom

	}//eoc


	public class ExportToDADAPI : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public ExportToDADAPI( BaseMenu cm ) : base(cm)
		{
			this.caption = "Export spreadsheet to dad (via API)";

			//because no item VM then, set icon as string
			this.icon_string = "DADIcon.png";

		}//eoc

		public override async Task<bool> IsValidAsync()
		{
			// Only the PCA and PC roles can export to dad; every other role falls to default and
			// gets false.
			switch ( App.CurrentRole )
			{
				case TelbevexConstants.TelbevexRoles.PCA:
				case TelbevexConstants.TelbevexRoles.PC:
				{
					// IsDadEnabled alone is not enough: the IsExportToDADEnabled bit in the project's C
					// flags must also be set.
					if ( !App.CurrentScopeContainer.cap.project.IsDadEnabled() )
					{
						return false;
					}//fi

					var f = (Project.SpecialProjectFlags) App.CurrentScopeContainer.cap.project.C;
					// Example: with that bit and others set in C, the AND leaves only that bit and
					// the test is true; with the bit clear it leaves zero and the test is false.
					return ( f & Project.SpecialProjectFlags.IsExportToDADEnabled ) == Project.SpecialProjectFlags.IsExportToDADEnabled;
				}
				default:
				{
					return false;
				}
			}//sw
		}//eom

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.ExportToDADAPI();
			return;
		}//eom

	}//eoc


	public class Refresh : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public Refresh( BaseMenu cm ) : base(cm)
		{
			this.caption = "Refresh";
			this.Icon = AppIcon.Refresh;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			this.menu.spreadsheet.Refresh( true );
			return;
		}//eom

	}//eoc

	public class CreateNewReportFormat : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public CreateNewReportFormat( BaseMenu cm ) : base(cm)
		{
			this.caption = "Save Report Format...";
			this.Icon = AppIcon.Cog;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Hidden when the scope container does not allow editing reports.
			if ( !App.CurrentScopeContainer.AllowEditReports ) return false;
			return true;
		}

		public override async Task GoAsync()
		{
			await this.menu.spreadsheet.CreateNewReport();
			return;
		}
	}

	public class OpenReportFormat : BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public OpenReportFormat( BaseMenu cm ) : base(cm)
		{
			this.caption = "Apply Report Format...";
			this.Icon = AppIcon.Refresh;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Offered only when the reports tree root has at least one child node to choose from.
			return App.CurrentScopeContainer.ReportsTree_VM.Core.TreeRoot_DataNode.Children.Count > 0;
		}

		public override async Task GoAsync()
		{
			// Choosing and applying the format both happen inside the spreadsheet.
			await this.menu.spreadsheet.SelectAndApplyReportFormat();
			return;
		}
	}

}//eons
