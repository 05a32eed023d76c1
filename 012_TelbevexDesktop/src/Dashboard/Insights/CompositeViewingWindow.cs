/*
 * Window that hosts the element named stats and hands it the data to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using Telbevex.Desktop.DesktopTreeMVVM;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.L4.Toolbox.Dad;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using LiveChartsCore.SkiaSharpView.WPF;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using SkiaSharp;

namespace Telbevex.Desktop.Dashboard.Insights {
    /// <summary>
    /// Interaction logic for CompositeViewingWindow.xaml
    /// </summary>
    public partial class CompositeViewingWindow : Window {

        public CompositeViewingWindow() {
            InitializeComponent();
        }

		#region Public Methods

		/// <summary>
		/// The node and helper go together as one tuple into the stats element's DataContext, so
		/// that element receives the Tuple itself rather than either item.
		/// </summary>
		public void Init(Tuple<PivotNode_VM,InsightsHelper> data ) {
			stats.DataContext = data;
		}


		#endregion Public Methods

	} // End class CompositeViewingWindow

} // End namespace Telbevex.Desktop.Dashboard.Insights
