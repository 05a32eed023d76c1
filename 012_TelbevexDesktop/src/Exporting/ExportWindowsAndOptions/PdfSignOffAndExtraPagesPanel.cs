using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

/// <summary>
/// Sign-off checkbox plus optional front/back extra pages for PDF export, backed by
/// <see cref="BaseExportOptions_VM"/>. The sign-off checkbox's UI-automation id is built from
/// <see cref="IdPrefix"/>.
/// </summary>
public partial class PdfSignOffAndExtraPagesPanel : System.Windows.Controls.UserControl
{
	/// <summary>
	/// Changing the prefix reapplies the automation id; the default gives
	/// "ActivityPdf.SignOffStrip".
	/// </summary>
	public static readonly DependencyProperty IdPrefixProperty = DependencyProperty.Register(
		nameof(IdPrefix), typeof(string), typeof(PdfSignOffAndExtraPagesPanel), new PropertyMetadata("ActivityPdf",
			(d, _) => ((PdfSignOffAndExtraPagesPanel)d).ApplyIds()));

	public string IdPrefix
	{
		get => (string)GetValue(IdPrefixProperty);
		set => SetValue(IdPrefixProperty, value);
	}

	public PdfSignOffAndExtraPagesPanel()
	{
		this.InitializeComponent();
		ApplyIds();
	}

	private void ApplyIds()
	{
		// Skipped when the callback fires before InitializeComponent; the constructor applies the
		// id afterwards.
		if (chkSignOff is null) return;
		AutomationProperties.SetAutomationId(chkSignOff, IdPrefix + ".SignOffStrip");
	}
}
