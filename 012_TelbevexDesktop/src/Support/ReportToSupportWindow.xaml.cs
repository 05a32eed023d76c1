/*
 * Shows an error report in a window owned by the main window and lets the user copy the report or
 * pass it to the default mail program. The window only binds ReportToSupport_VM and closes itself.
 * The view model holds the report text, an optional saved file path and the mail subject. It
 * reports each action's outcome through Status instead of throwing, and an empty FilePath switches
 * the file hint to advise pasting instead of attaching.
 */
using System.Windows;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Prism.Commands;

namespace Telbevex.Desktop.Support;

public partial class ReportToSupportWindow : CustomChromeWindow
{
    public ReportToSupportWindow(ReportToSupport_VM vm)
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
        DataContext = vm;
        btnClose.Click += (_, __) => Close();
    }
}

public class ReportToSupport_VM : Base_VM
{
    private string _status = "";

    public ReportToSupport_VM(string report, string filePath, string mailSubject)
    {
        // A null report or subject becomes empty text, so Copy and Email never receive null for
        // them.
        Report = report ?? "";
        FilePath = filePath;
        MailSubject = mailSubject ?? "";
        Title = "Report this error to Support";
        CopyCommand = new DelegateCommand(Copy);
        EmailCommand = new DelegateCommand(Email);
    }

    public string Report { get; }
    public string FilePath { get; }
    public string MailSubject { get; }

    public string FileText => string.IsNullOrEmpty(FilePath)
        ? "The report could not be saved to a file. Use Copy and paste it into your mail."
        : $"Saved as {FilePath}. Attach this file if your mail program does not include the whole report.";

    public string Status
    {
        get => _status;
        // Null is stored as empty text, and each change raises PropertyChanged so the bound status
        // line updates.
        private set { _status = value ?? ""; RaisePropertyChanged("Status"); }
    }

    public System.Windows.Input.ICommand CopyCommand { get; }
    public System.Windows.Input.ICommand EmailCommand { get; }

    private void Copy()
    {
        try { System.Windows.Clipboard.SetText(Report); Status = "Copied."; }
        catch (System.Exception ex) { Status = "Could not copy: " + ex.Message; }
    }

    private void Email()
    {
        try
        {
            var uri = Telbevex.Base.DataResults.SpreadsheetQuery.ChangeSetJobRules.SupportMailto(MailSubject, Report, FilePath, 1800);
            // UseShellExecute lets the shell pass the mailto URI to the registered mail handler
            // instead of treating it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true });
            Status = "Your mail program should open with the report.";
        }
        catch (System.Exception ex)
        {
            Status = $"Could not open your mail program ({ex.Message}). Copy the report and send it to {"support@helpdesk.example"}.";
        }
    }
}
