/*
 * Code-behind for an options user control; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions {
	public partial class ActivityContentOptionsControl : UserControl {

		public ActivityContentOptionsControl() {
			InitializeComponent();
		}
	}
}
