using Telbevex.Desktop.AppWorkflows;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Save-to-folder + open-folder row for PDF export. "Open folder" opens the destination folder
/// (falling back to the documents temp folder if the folder does not exist yet); "Choose folder"
/// is the way to change it.
/// </summary>
public partial class PdfSaveBar : System.Windows.Controls.UserControl
{
	public PdfSaveBar() => InitializeComponent();

	private BaseExportOptions_VM? Vm => DataContext as BaseExportOptions_VM;

	private void ChooseFolder_Click(object sender, RoutedEventArgs e)
	{
		var vm = Vm;
		if (vm is null) return;
		var dialog = new Microsoft.Win32.OpenFolderDialog();
		// Preselects the current folder only if it still exists, so the dialog does not start on a
		// missing path.
		if (!string.IsNullOrEmpty(vm.OutputDirectory) && Directory.Exists(vm.OutputDirectory))
			dialog.InitialDirectory = vm.OutputDirectory;
		// Cancelling keeps the existing folder.
		if (dialog.ShowDialog() == true)
			vm.OutputDirectory = dialog.FolderName;
	}

	private void OpenFolder_Click(object sender, RoutedEventArgs e)
	{
		var folder = Vm?.OutputDirectory;
		// Empty, missing or not-yet-created folders fall back to the documents temp folder, so
		// something always opens.
		if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			folder = Telbevex.Base.AppPaths.MyDocumentsTemp();
		FileOperations.OpenFileOnWindows(folder);
	}
}
