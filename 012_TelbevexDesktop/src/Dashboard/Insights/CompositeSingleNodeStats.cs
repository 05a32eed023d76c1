/*
 * User control that shows a caption, a pie and a horizontal bar for one node. A data context
 * change sets only the caption and bar visibility; the chart view models are attached when Init
 * receives them.
 */
using System.Windows;
using System.Windows.Controls;

using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;

namespace Telbevex.Desktop.Dashboard.Insights {
	/// <summary>
	/// Interaction logic for CompositeSingleNodeStats.xaml
	/// </summary>
	public partial class CompositeSingleNodeStats : UserControl {
		public CompositeSingleNodeStats() {
			InitializeComponent();
			DataContextChanged += CompositeSingleNodeStats_DataContextChanged;
		}

		private void CompositeSingleNodeStats_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {			
			// The data context must be a CompositeSingleNodeStats_VM. No result is passed here, so
			// the charts keep their current data.
			var stats_vm = (CompositeSingleNodeStats_VM)this.DataContext;
			Init(stats_vm, null);
		}

		#region Public Methods

		public void Init( CompositeSingleNodeStats_VM stats_vm, CompositeResult_VM result_vm ) {
			lblCaption.Content = stats_vm.caption;
			bar.Visibility = stats_vm.HorizBarVisibility;

			if (result_vm != null) {
				Init(result_vm.pie_vm,result_vm.horiz_vm);
			}
		}

		/// <summary>
		/// A null view model leaves that chart's current data context in place.
		/// </summary>
		public void Init(PieBase_VM pie_vm, HorizBar_VM horiz_vm) {			
			if (pie_vm != null ) {
				pie.DataContext = pie_vm;
			}
			if (horiz_vm != null) {
				bar.DataContext = horiz_vm;
			}
		}


		#endregion Public Methods

	}
}
