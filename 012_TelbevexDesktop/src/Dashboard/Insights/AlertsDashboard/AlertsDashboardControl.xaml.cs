/*
 * Code-behind for the alerts dashboard view: the constructor only loads the XAML, so all layout
 * and bindings live in the markup.
 */
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using Telbevex.Desktop.Dashboard.Inboxes;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Business;


namespace Telbevex.Desktop.Dashboard.Insights.AlertsDashboard
{
	public partial class AlertsDashboardControl : UserControl
	{
		// ******************************************************************** constructor
		public AlertsDashboardControl()
		{
			InitializeComponent();
		}
	}
}
