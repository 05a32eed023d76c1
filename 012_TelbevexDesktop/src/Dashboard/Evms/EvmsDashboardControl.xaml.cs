/*
 * Keeps the control's S-curve chart view-model in step with whichever EvmsDashboardViewModel is
 * its DataContext. On each DataContext change it unhooks the old view-model, hooks the new one and
 * loads its current series and markers, and after that only Series notifications reload the chart.
 */
using Telbevex.Desktop.Dashboard.Feed;
using Telbevex.UI.Core.Dashboard;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.Evms;

public partial class EvmsDashboardControl : UserControl
{
    public EvmsScurveChart_VM ScurveVm { get; } = new();

    public EvmsDashboardControl()
    {
        InitializeComponent();

        DataContextChanged += (_, e) =>
        {
            // Unsubscribing stops a replaced view-model from still driving this chart.
            if (e.OldValue is EvmsDashboardViewModel oldVm)
                oldVm.PropertyChanged -= OnVmPropertyChanged;

            if (e.NewValue is EvmsDashboardViewModel newVm)
            {
                newVm.PropertyChanged += OnVmPropertyChanged;
                // Load whatever's already there (in case the VM arrived pre-loaded).
                ScurveVm.Load(newVm.Series, newVm.Markers.ToList());
            }
        };
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A Markers change alone does not reload the chart, because markers are only re-read along
        // with a Series notification.
        if (e.PropertyName == nameof(EvmsDashboardViewModel.Series) &&
            sender is EvmsDashboardViewModel vm)
        {
            ScurveVm.Load(vm.Series, vm.Markers.ToList());
        }
    }
}
