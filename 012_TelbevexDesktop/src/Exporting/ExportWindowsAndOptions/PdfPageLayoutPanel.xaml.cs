/*
 * Sets the page-numbers checkbox's UI-automation id to IdPrefix plus ".PageNumbers". The id is set
 * again whenever IdPrefix changes.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Page-numbers checkbox for PDF export. Its UI-automation id is built from
/// <see cref="IdPrefix"/>.
/// </summary>
public partial class PdfPageLayoutPanel : System.Windows.Controls.UserControl
{
	/// <summary>
	/// With the default, the id is "ActivityPdf.PageNumbers" until a prefix is assigned.
	/// </summary>
	public static readonly DependencyProperty IdPrefixProperty = DependencyProperty.Register(
		nameof(IdPrefix), typeof(string), typeof(PdfPageLayoutPanel), new PropertyMetadata("ActivityPdf",
			(d, _) => ((PdfPageLayoutPanel)d).ApplyIds()));

	public string IdPrefix
	{
		get => (string)GetValue(IdPrefixProperty);
		set => SetValue(IdPrefixProperty, value);
	}

	public PdfPageLayoutPanel()
	{
		this.InitializeComponent();
		// The change callback does not fire for the default value, so the constructor applies it.
		ApplyIds();
	}

	private void ApplyIds()
	{
		// When the checkbox field is not yet assigned, this skips the work and leaves the id to
		// the constructor's call.
		if (chkPageNumbers is null) return;
		AutomationProperties.SetAutomationId(chkPageNumbers, IdPrefix + ".PageNumbers");
	}
}
