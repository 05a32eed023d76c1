/*
 * Shows a modal confirmation dialog owned by the main window. The dialog has a heading, an
 * optional body, a custom OK label and a Cancel button. Confirm returns true only when the user
 * presses OK.
 */
using System.Windows;
using CustomChromeLibrary;

namespace Telbevex.Desktop.Spreadsheet;

public partial class CloseSheetsWindow : CustomChromeWindow
{
    private CloseSheetsWindow(string title, string text, string okLabel)
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
        Title = title;

        // Splits at the first blank line only. For example, "Close all?\n\nUnsaved edits are lost"
        // gives the heading "Close all?" and that body. Text with no blank line gets an empty,
        // collapsed body, and null text counts as empty.
        var parts = (text ?? "").Split("\n\n", 2);
        txtHeading.Text = parts[0];
        txtBody.Text = parts.Length > 1 ? parts[1] : "";
        txtBody.Visibility = txtBody.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        btnOk.Content = okLabel;

        btnOk.Click += (_, __) => { DialogResult = true; Close(); };
        btnCancel.Click += (_, __) => { DialogResult = false; Close(); };
    }

    public static bool Confirm(string title, string text, string okLabel)
    {
        var dlg = new CloseSheetsWindow(title, text, okLabel);
        return ModalDialog.Show(dlg, null) == true;
    }
}
