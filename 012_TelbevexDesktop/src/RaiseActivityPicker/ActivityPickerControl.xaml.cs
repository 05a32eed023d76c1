/*
 * Code-behind for the activity picker view: it follows whichever ActivityPicker_VM is set as
 * DataContext, starts its load, and turns list clicks and search-box keys into calls on it. The
 * view model talks back through SelectionCleared and HighlightRequested, which this control
 * answers by changing the selections of the two lists. The _highlighting flag separates selections
 * made for a highlight from selections the user makes, so only the latter choose a template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop.RaiseActivityPicker {
    public partial class ActivityPickerControl: UserControl {
        ActivityPicker_VM? _vm;
        bool _highlighting;

        public ActivityPickerControl() {
            InitializeComponent();
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Unhooks the previous view model before hooking the new one, so a replaced DataContext no
        /// longer drives these lists; the load is started without awaiting it.
        /// </summary>
        void OnDataContextChanged (object? sender, DependencyPropertyChangedEventArgs e) {
            if (_vm != null) {
                _vm.SelectionCleared -= OnSelectionCleared;
                _vm.HighlightRequested -= OnHighlightRequested;
            }
            _vm = DataContext as ActivityPicker_VM;
            if (_vm != null) {
                _vm.SelectionCleared += OnSelectionCleared;
                _vm.HighlightRequested += OnHighlightRequested;
                _ = _vm.EnsureLoadedAsync();
            }
        }

        async void OnLoaded (object sender, RoutedEventArgs e) {
            txtSearch.Focus();
            if (DataContext is ActivityPicker_VM vm) await vm.EnsureLoadedAsync();
        }

        void OnSelectionCleared (object? sender, EventArgs e) {
            lstAll.SelectedItem = null;
            lstRecent.SelectedItem = null;
        }

        /// <summary>
        /// Selects and scrolls to the row while _highlighting is set, so the SelectionChanged this
        /// raises is ignored by OnRowSelected and no template is chosen.
        /// </summary>
        void OnHighlightRequested (object? sender, RaiseActivityOptionRow row) {
            _highlighting = true;
            try {
                lstRecent.SelectedItem = null;
                lstAll.SelectedItem = row;
                lstAll.ScrollIntoView(row);
            }
            finally { _highlighting = false; }
        }

        void OnRowSelected (object sender, SelectionChangedEventArgs e) {
            // Clearing the other list below raises SelectionChanged with no added items, which
            // this check also stops.
            if (e.AddedItems.Count == 0 || _highlighting) return;
            var row = e.AddedItems[0] as RaiseActivityOptionRow;
            if (sender == lstAll) lstRecent.SelectedItem = null;
            else lstAll.SelectedItem = null;
            if (row != null && DataContext is ActivityPicker_VM vm) vm.ChooseTemplate(row);
        }

        void OnSearchKeyDown (object sender, KeyEventArgs e) {
            if (DataContext is not ActivityPicker_VM vm) return;
            // Enter selects the first filtered row, which goes through OnRowSelected and so
            // chooses that template.
            if (e.Key == Key.Enter) {
                var first = vm.FilteredOptions.FirstOrDefault();
                if (first != null) lstAll.SelectedItem = first;
                e.Handled = true;
            }
            else if (e.Key == Key.Down && lstAll.Items.Count > 0) {
                lstAll.SelectedIndex = 0;
                if (lstAll.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem container) container.Focus();
                e.Handled = true;
            }
        }
    }
}
