/*
 * Lets the user include a cover page and choose or clear its picture through the
 * SpreadsheetExportOptions_VM in DataContext. ShowPictureAndText shows or collapses the picture
 * and text panel. A chosen file is passed to SetCoverImage, and a non-null result is shown to the
 * user as the reason it was not used.
 */
using Telbevex.WpfInterop;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// "Include cover page" checkbox plus the cover picture fields. The picture and text panel can be
/// hidden through <see cref="ShowPictureAndText"/>.
/// </summary>
public partial class SpreadsheetCoverControl : System.Windows.Controls.UserControl
{
	public static readonly DependencyProperty ShowPictureAndTextProperty = DependencyProperty.Register(
		nameof(ShowPictureAndText), typeof(bool), typeof(SpreadsheetCoverControl),
		new PropertyMetadata(true, (d, e) => ((SpreadsheetCoverControl)d).pnlPictureAndText.Visibility =
			(bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

	public bool ShowPictureAndText
	{
		get => (bool)GetValue(ShowPictureAndTextProperty);
		set => SetValue(ShowPictureAndTextProperty, value);
	}

	public SpreadsheetCoverControl()
		=> this.InitializeComponent();

	private void ChooseCoverImage_Click(object sender, RoutedEventArgs e)
	{
		// Both handlers do nothing when DataContext is another type.
		if (DataContext is not SpreadsheetExportOptions_VM vm) return;
		var dlg = new OpenFileDialog {
			Title = "Choose a picture for the cover page",
			Filter = "Pictures (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff",
			Multiselect = false,
		};
		// Passing the owning window makes the dialog modal to it.
		if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;
		// Null means the picture was accepted. Any other text is appended to the message after the
		// file name.
		var problem = vm.SetCoverImage(dlg.FileName);
		if (problem is not null)
			Display2.MessageDialog("Picture not used",
				$"'{Path.GetFileName(dlg.FileName)}' could not be read as a picture. " + problem);
	}

	private void ClearCoverImage_Click(object sender, RoutedEventArgs e)
		=> (DataContext as SpreadsheetExportOptions_VM)?.ClearCoverImage();
}
