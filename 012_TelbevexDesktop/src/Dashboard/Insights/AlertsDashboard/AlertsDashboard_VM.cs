/*
 * Holds the alert-filter cards and the alerts pie for the alerts dashboard and rebuilds both on
 * refresh. Refresh_OnUIThread first loads the cards from the helper's subset. It then derives one
 * pie slice per card that has items and sets HasItems so the view can tell whether there is
 * anything to show.
 */
using System;
using Telbevex.Base.Business;
using System.Threading.Tasks;
using Telbevex.WpfInterop;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Desktop.Dashboard.Inboxes;
using Telbevex.Desktop.Dashboard.Insights.PieChart;

namespace Telbevex.Desktop.Dashboard.Insights.AlertsDashboard;

// ******************************************************************************** AlertsDashboard_VM
public class AlertsDashboard_VM : Base_VM
{
	// ******************************************************************** pie_vm
	public Pie_ByAlerts_VM pie_vm { set; get; }

	// ******************************************************************** inboxes_vm -- same set of alert-filter cards used in inbox
	public Inboxes3_VM inboxes_vm { set; get; }

	// ******************************************************************** hasItems
	private bool _hasItems = false;
	public bool HasItems
	{
		get => _hasItems;
		// Raises PropertyChanged on every assignment, even when the value is unchanged, so the
		// loop below can raise it several times.
		set { _hasItems = value; RaisePropertyChanged(); }
	}

	// ******************************************************************** constructor
	public AlertsDashboard_VM()
	{
		inboxes_vm = new Inboxes3_VM(Inboxes3_VM.Contexts.ByActivityAlert);
		pie_vm = new Pie_ByAlerts_VM();
	}

	// ******************************************************************** Refresh_OnUIThread
	public async Task Refresh_OnUIThread(AllDashboards_VM helper)
	{
		var subset = helper.get_Subset();

		GeneralContext.pipeAENew?.WriteToLog("Refreshing alerts dashboard data");
		await inboxes_vm.Init(subset);

		// HasItems and the pie's counts are reset before the loop, so cards from an earlier
		// refresh never carry over and HasItems stays false when no card has items.
		HasItems = false;
		pie_vm.FlagCounts = new();
		foreach (var inbox_vm_a in inboxes_vm.inboxes)
		{
			if (inbox_vm_a.HasItems)
			{
				pie_vm.FlagCounts.Add(new System.Tuple<ActivityAlert, int>(inbox_vm_a.alert, inbox_vm_a.ItemCount));
				HasItems = true;
			}
		}

		if (HasItems)
		{
			await pie_vm.Refresh();
		}
	}
}
