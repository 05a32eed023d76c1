/*
 * Shows a modal message box that is either an Ok/Cancel confirmation or a single-button notice.
 * The constructor is private, so callers go through Confirm or Notice, which hand a new window to
 * ModalDialog.Show. Confirm turns a null result into false.
 */
using System.Windows;
using Material.Icons;

namespace Telbevex.Desktop.ProjectControl.Attributes;

public partial class AttributeSetMessageWindow
{
   private AttributeSetMessageWindow( string title, string text, string okLabel, bool confirm,
      MaterialIconKind? icon = null, bool cancelIsDefault = false, string? automationId = null )
   {
      InitializeComponent();
      // Tag the window and both buttons directly for UI automation.
      if ( !string.IsNullOrEmpty( automationId ) )
      {
         System.Windows.Automation.AutomationProperties.SetAutomationId( this, automationId );
         System.Windows.Automation.AutomationProperties.SetAutomationId( btnOk, automationId + ".Ok" );
         System.Windows.Automation.AutomationProperties.SetAutomationId( btnCancel, automationId + ".Cancel" );
      }
      Owner = Application.Current.MainWindow;          // center + follow the main window
      Title = title;
      if ( icon.HasValue )
        WindowIconKind = icon.Value;

      // Splits only at the first blank line. For example, "Remove set?\n\nIt has 3
      // placements.\n\nUndo is possible." gives the heading "Remove set?" and keeps both later
      // paragraphs in the body. Null text gives an empty heading.
      var parts = ( text ?? "" ).Split( "\n\n", 2 );
      txtHeading.Text = parts[ 0 ];
      txtBody.Text = parts.Length > 1 ? parts[ 1 ] : "";
      // The body is hidden when the text has no blank-line separator, so a one-paragraph message
      // shows only the heading.
      txtBody.Visibility = txtBody.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

      btnOk.Content = okLabel;
      // Confirm-with-Cancel-default: Enter cancels instead of firing the Ok action.
      if ( confirm && cancelIsDefault ) { btnOk.IsDefault = false; btnCancel.IsDefault = true; }
      if ( !confirm )                                   // notice: one button, Esc/Enter close it
      {
         btnCancel.Visibility = Visibility.Collapsed;
         // With Cancel hidden, Esc clicks the Ok button, so a notice closes with a true result.
         btnOk.IsCancel = true;
      }

      // Each button sets DialogResult before closing, so Show returns true or false.
      btnOk.Click += ( _, _ ) =>       { DialogResult = true;  Close(); };
      btnCancel.Click += ( _, _ ) =>   { DialogResult = false; Close(); };
   }

   /// <summary>Ok/Cancel question; true when the user chose the action button.</summary>
   public static bool Confirm( string title, string text, string okLabel,
      MaterialIconKind? icon = null, bool cancelIsDefault = false, string? automationId = null ) =>
      CustomChromeLibrary.ModalDialog.Show(
         new AttributeSetMessageWindow( title, text, okLabel, true, icon, cancelIsDefault, automationId ), null ) ?? false;

   /// <summary>Single-button notice (e.g. a refused drop).</summary>
   public static void Notice( string title, string text,
      MaterialIconKind? icon = null, string? automationId = null ) =>
      CustomChromeLibrary.ModalDialog.Show(
         new AttributeSetMessageWindow( title, text, "Close", false, icon, automationId: automationId ), null );
}
