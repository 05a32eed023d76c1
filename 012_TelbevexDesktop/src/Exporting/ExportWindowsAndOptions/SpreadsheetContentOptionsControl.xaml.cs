/*
 * Code-behind for the spreadsheet content options control. It only loads its XAML and adds no
 * handlers or properties.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Interaction logic for SpreadsheetContentOptionsControl.xaml
/// </summary>
public partial class SpreadsheetContentOptionsControl : System.Windows.Controls.UserControl
{

	public SpreadsheetContentOptionsControl()
    {
        this.InitializeComponent();
    }
}
