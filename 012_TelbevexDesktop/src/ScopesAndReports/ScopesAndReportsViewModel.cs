/*
 * Two modal dialogs built on CustomChromeWindow, each closing with DialogResult set to true or
 * false so a caller can read the user's choice. ConfigureScopesWindow wires its Ok and Cancel
 * buttons to those two results. LargeSheetWindow asks before something large is opened; its
 * constructor is private, so it is reached only through Confirm, which sets the title, body text
 * and open-button label, shows the window modally and returns the answer.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ScopesAndReports
{
	public partial class ConfigureScopesWindow : CustomChromeWindow
	{
		public ConfigureScopesWindow()
		{
			InitializeComponent();

			btnCancel.Click += BtnCancel_Click;
			btnOk.Click += BtnOk_Click;
		}//eoc

		//---------------------------------------------
		private void BtnCancel_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult before Close is what lets a modal caller see false rather than
			// no result.
			this.DialogResult = false;
			this.Close();
		}//eom

		//---------------------------------------------
		private void BtnOk_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = true;
			this.Close();
		}//eom

	}//eoc


	//==================================================================
	// LARGE-SHEET CONFIRM: ask before actually opening.
	//------------------------------------------------------------------
	public partial class LargeSheetWindow : CustomChromeWindow
	{
		private LargeSheetWindow( string title, string message,
			string goText )
		{
			InitializeComponent();
			// Owning the dialog by the main window keeps it above that window.
			this.Owner = Application.Current.MainWindow;
			this.Title = title;
			this.txtBody.Text = message;
			this.btnOpen.Content = goText;
			// Both handlers are lambdas, so nothing can unhook them; the window lives only for one
			// Confirm call.
			this.btnOpen.Click += ( s, e ) => { DialogResult = true; Close(); };
			this.btnCancel.Click += ( s, e ) => { DialogResult = false; Close(); };
		}//eom

		public static bool Confirm( string title, string message, string goText = "Open anyway" )
		{
			// A null result from Show, as when the window is closed without pressing either
			// button, is treated as a refusal.
			return CustomChromeLibrary.ModalDialog
				.Show( new LargeSheetWindow( title, message, goText ), null ) ?? false;
		}//eom

	}//eoc
}//eons
