using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// One project card in the selection rail; a click asks the window to focus its project.
    /// </summary>
    public partial class ProjectSelectionRailCard : UserControl
    {
        public event EventHandler<ProjectSelectionTile_VM> FocusRequested;

        public ProjectSelectionRailCard()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => UpdateFocusBorder();
        }

        private void OnCard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is ProjectSelectionTile_VM vm)
                FocusRequested?.Invoke(this, vm);
        }

        // The focused card carries a thicker border in the accent colour.
        private void UpdateFocusBorder()
        {
            if (DataContext is ProjectSelectionTile_VM vm)
            {
                vm.PropertyChanged -= OnVm_PropertyChanged;
                vm.PropertyChanged += OnVm_PropertyChanged;
                card.BorderThickness = new Thickness(vm.IsFocused ? 2 : 1);
                card.SetResourceReference(Border.BorderBrushProperty, vm.IsFocused ? "Accent" : "CardBorder");
            }
        }

        private void OnVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectSelectionTile_VM.IsFocused) && ReferenceEquals(sender, DataContext))
                UpdateFocusBorder();
        }
    }
}
