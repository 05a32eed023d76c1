using System;
using System.Windows;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Desktop.ScopesAndReports.Reports;

/// <summary>
/// Modeless window that shows a stacked bar chart of the days each activity spent in each
/// activity state for a given scope.
/// </summary>
public partial class ActivityStateTimelineWindow : CustomChromeLibrary.CustomChromeWindow
{
    public ActivityStateTimelineWindow()
    {
        InitializeComponent();

        // Wire Close directly so the window goes away when the user picks Close.
        btnClose.Click += (_, _) => Close();
        btnCopy.Click += BtnCopyToClipboard_Click;
    }

    /// <summary>
    /// The chart loads only once the window is shown, and only if the expected view model is the
    /// data context.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is ActivityStateTimelineWindow_VM vm)
            await vm.LoadAsync();
    }

    private void BtnCopyToClipboard_Click(object sender, RoutedEventArgs e)
    {
        Random rnd1 = new Random();
        // A random seven-digit suffix keeps each copy's image file name distinct within the temp
        // folder.
        string rn1 = $"{rnd1.Next(1000000, 9999999)}";

        string output_path1 = App.MyDocumentsTemp() + "\\timeline_" + rn1 + ".png";
        // Renders the chart control alone, not the buttons, to a PNG and the clipboard.
        Telbevex.Desktop.Dashboard.Helpers.SaveVisualToPngAndClipboard(this.chartControl, output_path1);
        Display.Notify("Copy Success", "Chart copied to clipboard successfully.", Display2.Category.Success);
    }
}
