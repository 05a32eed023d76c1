/*
 * Code-behind for the alerts panel. The constructor wires two button handlers: one shows or hides
 * a details panel and swaps its button caption locally, and the other hands acknowledgement of a
 * design change to the AlertsViewModel found in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telbevex.UI.Core.ActivityDetails;

namespace Telbevex.Desktop.ActivityDetails.Alerts
{
    /// <summary>
    /// Interaction logic for AlertsControl.xaml
    /// </summary>
    public partial class AlertsControl : UserControl
    {
        public AlertsControl()
        {
            InitializeComponent();

            this.btnAcknowledgeDesignChange.Click += OnBtnAcknowledgeDesignChange_Click;
            this.btnToggleDetails.Click += OnBtnToggleDetails_Click;
        }

        private void OnBtnToggleDetails_Click(object sender, RoutedEventArgs e)
        {
            {
                // Any state other than Visible, Hidden as well as Collapsed, counts as closed, so
                // a click opens the panel.
                bool show = this.detailsPanel.Visibility != Visibility.Visible;
                this.detailsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                this.btnToggleDetails.Content = show ? "Hide details" : "Details";
            }
        }

        private async void OnBtnAcknowledgeDesignChange_Click(object sender, RoutedEventArgs e)
        {
            // Requires DataContext to be an AlertsViewModel; another type fails on this cast, and
            // a null context fails on the call below.
            AlertsViewModel vm = (AlertsViewModel)this.DataContext;
            await vm.AcknowledgeDesignChange();
        }
    }
}
