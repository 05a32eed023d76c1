/*
 * Context menu for a spreadsheet cell, built with the grid view model and the reference of the
 * cell it was opened on, offering copy to clipboard and paste. Each entry's function reaches the
 * menu by casting its cm reference to Menu, then uses the grid and cell stored there. Copy is
 * always offered; paste is offered unless the spreadsheet is job-locked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.Spreadsheet.Editors;
using CustomChromeLibrary;
using Path = System.IO.Path;

#pragma warning disable 1591

namespace Telbevex.Desktop.Spreadsheet.CellContextFunctions
{
	public class Menu : Telbevex.Desktop.ContextFunctions.BaseMenu
	{
		public Telbevex.Desktop.Spreadsheet.Editors.EditorGrid_VM grid_vm;
		/// <summary>
		/// Four ints naming the clicked cell, kept only to be passed to Paste.
		/// </summary>
		private Telbevex.Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt cellRef;

		public Menu( Editors.EditorGrid_VM grid_vm,
			Telbevex.Base.CompositeObjects.Tuples.Tuple4_IntIntIntInt cellRef )
		{
			this.grid_vm = grid_vm;
			this.cellRef = cellRef;

			this.Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new CopyToExcel( this ), ci ) );
			this.Items.Add( new Telbevex.Desktop.ContextFunctions.BaseMenuItem( new PasteFromExcel( this ), ci ) );

		}//eoc

		//-------------------------------

		public class CopyToExcel : Telbevex.Desktop.ContextFunctions.BaseFunction
		{
			private Menu menu { get { return (Menu) cm; } }

			public CopyToExcel( BaseMenu cm ) : base(cm)
			{
				this.caption = "Copy to clipboard";
				this.Icon = AppIcon.Mail;
				this.tooltip = "Copy selected rows (or all if none selected) as TSV — paste into Excel";
			}

			public override async Task<bool> IsValidAsync()
			{
				return true;
			}

			public override async Task GoAsync()
			{
				// A result of zero from Go is reported to the user as nothing to copy instead of
				// failing silently.
				if ( Telbevex.Desktop.Spreadsheet.CopyToExcel.Go( this.menu.grid_vm.spreadsheet.ediGrid ) == 0 )
				{
					Display.Notify( "Copy", "Nothing to copy.",
						Telbevex.WpfInterop.Display2.Category.Info );
				}//fi
			}//eom

		}//eoc







		public class PasteFromExcel : Telbevex.Desktop.ContextFunctions.BaseFunction
		{
			private Menu menu { get { return (Menu) cm; } }

			public PasteFromExcel( BaseMenu cm ) : base(cm)
			{
				this.caption = "Paste from Excel";
				this.Icon = AppIcon.FolderOpen;
			}

			public override Task<bool> IsValidAsync()
			{
				// A null grid or spreadsheet gives a null IsJobLocked, and null != true is true,
				// so paste stays offered in that case.
				return Task.FromResult( this.menu.grid_vm?.spreadsheet?.IsJobLocked != true );
			}

			public override async Task GoAsync()
			{
				// Pastes starting at the cell the menu was opened on.
				await this.menu.grid_vm.Paste( menu.cellRef );
			}//eom

		}//eoc

	}//eoc


}//eons
