/*
 * Code-behind for a CheckBox-derived toggle whose look comes from its XAML.
 */
using System.Windows.Controls;


namespace Telbevex.Desktop.GeneralControls.ToggleSwitch
{
	public partial class MahToggle : CheckBox
	{
		public MahToggle()
		{
			InitializeComponent();
		}
	}
}
