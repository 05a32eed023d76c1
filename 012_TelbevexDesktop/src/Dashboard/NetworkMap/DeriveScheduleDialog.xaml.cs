/*
 * Preview asks the view model to build a plan from the anchor date and the working days per
 * activity, shows its rows, and keeps that plan for Apply. Apply hands the same stored plan back
 * to the view model to write. Both buttons are switched off while a call runs, so a plan cannot be
 * rebuilt or written twice at once.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Telbevex.Desktop.Dashboard.NetworkMap
{
	/// <summary>
	/// Derives planned start/finish windows for the active map's groups from an anchor date and a
	/// per-activity duration, previews them, and writes them to the groups' Work Packages.
	/// </summary>
	public partial class DeriveScheduleDialog : Window
	{
		private readonly NetworkMap_VM _vm;
		/// <summary>
		/// Set only by a preview that returns; Apply writes this plan even if the inputs were
		/// edited afterwards.
		/// </summary>
		private NetworkMap_VM.DerivePlan _plan;

		public DeriveScheduleDialog(NetworkMap_VM vm)
		{
			InitializeComponent();
			_vm = vm;
			dpAnchor.SelectedDate = DateTime.Today;
		}

		private async void OnPreview(object sender, RoutedEventArgs e)
		{
			// Rejects zero, negatives and text that does not parse under the current culture's
			// number format.
			if (!double.TryParse(txtDaysPerActivity.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double days) || days <= 0)
			{
				txtStatus.Text = "Enter a positive number of working days per activity.";
				return;
			}
			btnPreview.IsEnabled = btnApply.IsEnabled = false;
			txtStatus.Text = "Reading the map's activities and deriving the windows…";
			try
			{
				_plan = await _vm.BuildDeriveSchedulePlanAsync(dpAnchor.SelectedDate ?? DateTime.Today, days);
				gridRows.ItemsSource = _plan.Rows;
				txtStatus.Text = !string.IsNullOrEmpty(_plan.Error) ? _plan.Error
					: $"{_plan.WritableCount} of {_plan.Rows.Count} group(s) can be written.";
				// Writing is allowed only for an error-free plan with at least one writable group.
				btnApply.IsEnabled = string.IsNullOrEmpty(_plan.Error) && _plan.WritableCount > 0;
			}
			catch (Exception ex) { txtStatus.Text = "Could not derive the schedule: " + ex.Message; }
			finally { btnPreview.IsEnabled = true; }
		}

		private async void OnApply(object sender, RoutedEventArgs e)
		{
			if (_plan == null) return;
			btnApply.IsEnabled = false;
			// On success Apply stays disabled until the next preview. On failure it is switched
			// back on so the same plan can be retried.
			try { txtStatus.Text = await _vm.ApplyDerivePlanAsync(_plan); }
			catch (Exception ex) { txtStatus.Text = "Could not write the schedule: " + ex.Message; btnApply.IsEnabled = true; }
		}
	}
}
