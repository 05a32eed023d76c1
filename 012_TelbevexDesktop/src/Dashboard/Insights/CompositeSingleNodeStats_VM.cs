/*
 * Plain view model carrying a node, its caption and whether the stats control shows its horizontal
 * bar.
 */
using System.Windows;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;

namespace Telbevex.Desktop.Dashboard.Insights {
	public class CompositeSingleNodeStats_VM {

		#region Utility Properties

		public PivotNodeWPF_VM pn { get; set; } 

		public string caption { get; set; }

		/// <summary>
		/// Write-only: true collapses the bar and false shows it. Until it is set,
		/// HorizBarVisibility is Visible, the enum default.
		/// </summary>
		public bool isFinalLevel {
			set {
				if (value) {
					HorizBarVisibility = Visibility.Collapsed;
				} else {
					HorizBarVisibility = Visibility.Visible;
				}
			}
		}

		public Visibility HorizBarVisibility { get; set; }

		#endregion Utility Properties

	} // End class CompositeSingleNodeStats_VM
} // End namespace Telbevex.Desktop.Dashboard.Insights
