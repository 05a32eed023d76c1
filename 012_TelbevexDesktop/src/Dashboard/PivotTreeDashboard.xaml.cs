/*
 * Hosts the dashboard tabs for an AllDashboards_VM data context. Each tab is shown only when its
 * child view model is present. Alt+Left/Right and the mouse side buttons run the pivot tree's back
 * and forward commands. The selected tab sets the tree's multi-select mode, and the refresh button
 * asks the view model for an in-place refresh. Handlers read the data context each time they run,
 * so a new context takes effect without being wired up again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.WpfInterop.TreeMVVM;

namespace Telbevex.Desktop.Dashboard
{
    /// <summary>
    /// Interaction logic for PivotTreeDashboard.xaml
    /// </summary>
    public partial class PivotTreeDashboard : UserControl
    {
        public PivotTreeDashboard()
        {
            InitializeComponent();
            btnRefresh.Click += OnBtnRefresh_Click;
            
            // A tab is also collapsed when the data context is null or is not an AllDashboards_VM.
            this.DataContextChanged += (_, __) => {

                var vm = this.DataContext as AllDashboards_VM;

                tiWBS.Visibility = (vm?.wbs_vm != null) ? Visibility.Visible : Visibility.Collapsed;
                tiNetworkMap.Visibility = (vm?.networkmap_vm != null) ? Visibility.Visible : Visibility.Collapsed;
                tiEarnedValue.Visibility = (vm?.evms_vm != null) ? Visibility.Visible : Visibility.Collapsed;
                tiOperations.Visibility = (vm?.operations_vm != null) ? Visibility.Visible : Visibility.Collapsed;
            };

            tabDash.SelectionChanged += OnDashTabChanged;
            PreviewKeyDown += OnPreviewKeyDown_BackForward;
            PreviewMouseDown += OnPreviewMouseDown_BackForward;
        }
        
        private void OnPreviewKeyDown_BackForward(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+Left arrives as System with SystemKey Left.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // This is an exact match, so Ctrl+Alt+Left does nothing here.
            if (Keyboard.Modifiers != ModifierKeys.Alt)
                return;
            if (key == Key.Left)
                e.Handled = RunBackForward(true);
            else if (key == Key.Right)
                e.Handled = RunBackForward(false);
        }

        private void OnPreviewMouseDown_BackForward(object sender, MouseButtonEventArgs e)
        {
            // Mouse 4 = back, Mouse 5 = forward.
            if (e.ChangedButton == MouseButton.XButton1)
                e.Handled = RunBackForward(true);
            else if (e.ChangedButton == MouseButton.XButton2)
                e.Handled = RunBackForward(false);
        }


        /// <summary>
        /// Returns true only when the command exists and can run, so the input is marked handled
        /// only then and otherwise keeps routing.
        /// </summary>
        private bool RunBackForward(bool back)
        {
            var cmd = back
                ? (DataContext as AllDashboards_VM)?.pivottrees_vm?.BackCommand
                : (DataContext as AllDashboards_VM)?.pivottrees_vm?.ForwardCommand;

            if (cmd == null || !cmd.CanExecute(null)) return false;
            cmd.Execute(null);
            return true;
        }

        private void OnDashTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, so only tabDash's
            // own changes are acted on.
            if (e.OriginalSource != tabDash)
                return;
            var core = (DataContext as AllDashboards_VM)?.pivottrees_vm?.core;
            if (core == null) 
                return;
            
            // Only the network map tab allows multi-select, and only among siblings.
            core.AllowMultiSelect = tabDash.SelectedItem == tiNetworkMap
                ? Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.AllowMulti_SiblingsOnly
                : Telbevex.WpfInterop.TreeMVVM.Tree.MultiSelectOptions.None;
        }

        /// <summary>
        /// Unlike the other handlers, this one casts the data context directly, so the context must
        /// be an AllDashboards_VM.
        /// </summary>
        private async void OnBtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Always use InPlace for toolbar refresh.
            await ((AllDashboards_VM)(DataContext)).RefreshClicked(Dispatcher, AllDashboards_VM.WhatToRefresh.InPlace);
        }
    }

}
