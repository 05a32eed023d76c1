/*
 * Context menu for a spreadsheet row, built on that row's view model. Entries open the row's own
 * activity, open the selected activities either as a custom scope in the reports view or in a new
 * spreadsheet, and reuse shared functions for world details, alert clearing and due dates. Both
 * open-selection entries are offered only when Selected_Activity_ids returns at least one id, and
 * both pass the count through RefusedAsTooMany before doing anything, so an over-large selection
 * is announced and stopped in one place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.Spreadsheet.Editors;

#pragma warning disable 1591

namespace Telbevex.Desktop.Spreadsheet.RowContextFunctions
{
	public class Menu : Telbevex.Desktop.ContextFunctions.BaseMenu
	{
		/// <summary>
		/// Row the menu was opened on; OpenActivityDetails takes its activity id from here.
		/// </summary>
		public ColumnarRow_VM row_vm;

		public Menu( Editors.ColumnarRow_VM row_vm )
		{
			this.row_vm = row_vm;


			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new OpenActivityDetails( this ), ci ) );
			Items.Add( new Separator() );

			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new OpenIn( this ), ci ) );
			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new OpenSelectedInNewSpreadsheet( this ), ci ) );

			Items.Add( new Separator() );
			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new Telbevex.Desktop.ContextFunctions.OpenWorldDetailsWindow( this ), ci ) );
			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new Telbevex.Desktop.ContextFunctions.ClearActivityAlert( this ), ci ) );

			Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new Telbevex.Desktop.ContextFunctions.SetDueDate( this ), ci ) );


		}//eoc

	}//eoc


	public class OpenActivityDetails : Telbevex.Desktop.ContextFunctions.BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public OpenActivityDetails( BaseMenu cm ) : base(cm)
		{
			this.caption = "Open Activity Details";
			this.Icon = AppIcon.Activity;
		}

		public override async System.Threading.Tasks.Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async System.Threading.Tasks.Task GoAsync()
		{
			// Uses the row the menu was built for, not the current selection.
			Telbevex.Desktop.AppWorkflows.OpenActivityDetails.Go( this.menu.row_vm.ai.id );
			return;
		}//eom

	}//eoc


	public class OpenIn : Telbevex.Desktop.ContextFunctions.BaseFunction
	{
		private Menu menu { get { return (Menu) cm; } }

		public OpenIn( BaseMenu cm ) : base(cm)
		{
			this.caption = "Open in...";
			this.Icon = AppIcon.View;
			this.tooltip = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetSheetRules.MaxPickedCaption;
		}

		public override async System.Threading.Tasks.Task<bool> IsValidAsync()
		{
			// Offered only when at least one activity id is selected.
			return this.menu.Selected_Activity_ids().Count > 0;
		}

		public override async System.Threading.Tasks.Task GoAsync()
		{
			Telbevex.Base.Objects.PivotTree.SavedScope ss = null;

			try
			{
				var list = this.menu.Selected_Activity_ids();
				// The limit is checked at run time; a refused count returns before any scope is
				// built.
				if ( OpenSelectedInNewSpreadsheet.RefusedAsTooMany( list.Count ) ) return;

				// An empty list leaves ss null, so the view is not switched.
				if ( list.Count > 0 )
				{
					ss = new Telbevex.Base.Objects.PivotTree.SavedScope();
					ss.D = "Custom Spreadsheet Selection";

					//set the id list
					Telbevex.Desktop.AppWorkflows.SavedScopeChanges.Populate_ActivityIds( ss, list );
				}//fi

				// The reports context is switched first, then the custom scope is handed to the
				// scopes-and-reports view model to show.
				if ( ss != null )
				{
					App.CurrentScopeContainer.gcw.SwitchContext_Reports();
					// Expects the main window to be a MainDesktopWindow whose DataContext is a
					// MainWindow_VM; any other type makes the cast throw, which the catch below
					// turns into a notification.
					var mainWindowVM = (Telbevex.Desktop.MainInterface.MainWindow_VM)
						( (MainDesktopWindow) System.Windows.Application.Current.MainWindow ).DataContext;
					await mainWindowVM.ScopesAndReports_VM.SwitchedHereFromTree( ss );
				}
			} catch ( Exception ex )
			{
				// Any failure while building or opening the scope is shown to the user as an info
				// notification and not passed on.
				Display.Notify( "Could not open the selection", ex.Message,
					Telbevex.WpfInterop.Display2.Category.Info );
			}

			return;
		}//eom

	}//eoc


	//=============================================
	// OPEN SELECTED IN A NEW SPREADSHEET TAB
	//---------------------------------------------

	public class OpenSelectedInNewSpreadsheet : Telbevex.Desktop.ContextFunctions.BaseFunction
	{
		private Menu menu { get { return (Menu)cm; } }


		public OpenSelectedInNewSpreadsheet( BaseMenu cm ) : base(cm)
		{
			this.caption = "Open in new Spreadsheet"; 
			this.Icon = AppIcon.ReportSpreadsheet;
			this.tooltip = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetSheetRules.MaxPickedCaption;
		}

		public override async System.Threading.Tasks.Task<bool> IsValidAsync()
		{ 
			return this.menu.Selected_Activity_ids().Count > 0;
		}

		public override async System.Threading.Tasks.Task GoAsync()
		{
			var ids = this.menu.Selected_Activity_ids();
			// Same refusal as OpenIn: an over-large selection is announced and nothing opens.
			if ( RefusedAsTooMany( ids.Count ) ) return;

			await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go_FromSelectedActivities(ids);
			return;
			
		}

		/// <summary>
		/// Friendly heads-up when an over-large selection is refused, so the refusal is never
		/// silent. Returns true if it refused (caller should stop).
		/// </summary>
		internal static bool RefusedAsTooMany( int picked )
		{
			// The rules return a message only when the count is over the allowed limit.
			var tooMany = Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetSheetRules.TooManyPickedMessage( picked );
			// A null message means the count is allowed, so the caller continues.
			if ( tooMany == null ) return false;

			Display.Notify( "Too many activities", tooMany,
				Telbevex.WpfInterop.Display2.Category.Info );
			return true;
		}//eom


	}//eoc

}//eons
