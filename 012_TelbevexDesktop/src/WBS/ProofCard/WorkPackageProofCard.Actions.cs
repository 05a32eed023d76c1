using System;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.DesktopTreeMVVM.WBS;
using static Telbevex.WpfInterop.Display2;

namespace Telbevex.Desktop.WBS.ProofCard
{
	public partial class WorkPackageProofCard
	{
		#region Actions

		/// <summary>Lazy-load trigger — runs when the card is loaded.</summary>
		private async void WorkPackageProofCard_Loaded(object sender, RoutedEventArgs e)
		{
			// Does nothing if Init has not set a view model before the card loads.
			if (DataContext is WorkPackageProofCard_VM vm)
			{
				await vm.EnsureLoadedAsync();
			}
		}

		/// <summary>Opens the field activities behind this card in a spreadsheet.</summary>
		private async void BtnOpenActivities_Click(object sender, RoutedEventArgs e)
		{
			// Ids of zero or less have no work package behind them, so no query is made.
			if ((DataContext is not WorkPackageProofCard_VM vm) || vm.WorkPackageId <= 0)
			{
				return;
			}

			// The whole card is disabled for the duration, blocking repeat clicks while the call
			// is pending.
			IsEnabled = false;
			try
			{
				var ids = await Tools.AE.GetWbsWorkPackageActivityIdsAsync(vm.WorkPackageId);
				if (ids.Count == 0)
				{
					Display.Notify("No activities", "This work package has no field activities.", Category.Error);
					return;
				}
				await OpenSpreadsheet.Go_FromSelectedActivities(ids);
			}
			finally
			{
				IsEnabled = true;
			}
		}

		/// <summary>
		/// Open the "why was this returned" popup. Toggles shut if already open so the user
		/// can dismiss it by clicking the same control.
		/// </summary>
		private void BtnP6Return_Click(object sender, RoutedEventArgs e)
		{
			// Placement is set on each click so the popup anchors to the button.
			p6ReturnPopup.PlacementTarget = btnP6Return;
			p6ReturnPopup.IsOpen = !p6ReturnPopup.IsOpen;
		}

		#endregion
	}
}
