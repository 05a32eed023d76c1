using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Interaction logic for PageSizeControl.xaml
/// </summary>
public partial class PageSizeControl : UserControl
{
	/// <summary>
	/// No logic here; content comes from the XAML.
	/// </summary>
	public PageSizeControl() => InitializeComponent();
}
