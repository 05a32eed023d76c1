/*
 * Code-behind for the scopes and reports tab, plus a converter for step labels. The constructor
 * restyles the scope tree's rows so that availability and help text come from each row's data. It
 * also hooks visibility and row generation, so the view model refreshes its current selection and
 * watches the trees whenever the tab is shown, or its rows are rebuilt while it is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telbevex.UI.Core;

namespace Telbevex.Desktop.ScopesAndReports.MainTab
{
    public sealed class StepStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b && b ? "done" : "to do";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }

    public partial class ScopesAndReportsControl : UserControl
    {
        public ScopesAndReportsControl()
        {
            InitializeComponent();
            GreyOutUnavailableScopeRows();
            ScrollViewer.SetHorizontalScrollBarVisibility(treeScopes.dtvw, ScrollBarVisibility.Disabled);
            IsVisibleChanged += OnIsVisibleChanged;
            treeScopes.dtvw.ItemContainerGenerator.StatusChanged += OnScopeRowsGenerated;
        }

        private void GreyOutUnavailableScopeRows()
        {
            var tv = treeScopes.dtvw;
            // Basing the new style on the existing ItemContainerStyle keeps that style's setters,
            // which replacing it outright would drop.
            var style = new Style(typeof(TreeViewItem), tv.ItemContainerStyle);
            style.Setters.Add(new Setter(UIElement.IsEnabledProperty,
                new Binding("IsAvailable") { FallbackValue = true }));
            style.Setters.Add(new Setter(AutomationProperties.HelpTextProperty,
                new Binding("HelpText") { FallbackValue = "" }));
            style.Setters.Add(new Setter(ToolTipProperty, new Binding("HelpText")));
            // Without this setter, disabled rows would show no tooltip explaining why they are
            // greyed out.
            style.Setters.Add(new Setter(ToolTipService.ShowOnDisabledProperty, true));
            tv.ItemContainerStyle = style;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is not ScopesAndReports_VM vm) return;
            // Hiding the tab calls LeftTheTab instead of refreshing.
            if ((bool)e.NewValue) { vm.RefreshCurrentSelectionLeaf(); vm.WatchTrees(); }
            else vm.LeftTheTab();
        }

        private void OnScopeRowsGenerated(object? sender, EventArgs e)
        {
            // StatusChanged fires for each generator state. Only the finished state is acted on,
            // and only while the tab is visible, so a hidden tab does not refresh.
            if (treeScopes.dtvw.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
            if (!IsVisible) return;
            if (DataContext is ScopesAndReports_VM vm) { vm.RefreshCurrentSelectionLeaf(); vm.WatchTrees(); }
        }
    }
}
