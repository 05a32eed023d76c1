/*
 * Modal picker that edits a working copy of a list of Obj items: rows come from a multi-select
 * search window, every change to the list or view refreshes the summary and OK button, and OK
 * closes the dialog with true only when at least one item is present. Callers read the final list
 * from Items after the dialog returns.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityTab
{
    public partial class SelectAssetItemsWindow : CustomChromeWindow
    {
        private readonly ObservableCollection<Obj> _items;

        public SelectAssetItemsWindow(IEnumerable<Obj> current)
        {
            InitializeComponent();

            // The new collection copies the given items, so edits here leave the caller's sequence
            // untouched.
            _items = new ObservableCollection<Obj>(current);
            lvwItems.Init(_items, allowMultiple: true, emptyDescription: "No items yet", buttonOrientation: System.Windows.Controls.Orientation.Vertical);

            lvwItems.btnAddRow.Click += (_, __) => Find();
            btnFind.Click += (_, __) => Find();
            lvwItems.Changed += (_, __) => Refresh();
            _items.CollectionChanged += (_, __) => Refresh();

            btnOk.Click += (_, __) =>
            {
                // With an empty list OK does nothing and the dialog stays open.
                if (_items.Count > 0)
                    DialogResult = true;
            };

            btnCancel.Click += (_, __) => DialogResult = false;

            Refresh();
        }

        /// <summary>
        /// Each read returns a new list snapshot.
        /// </summary>
        public IReadOnlyList<Obj> Items => _items.ToList();

        private void Refresh()
        {
            txtSummary.Text = AppliesToRules.ItemsSummary(_items.Count);
            // Math.Max keeps the count at least 1 for the label, so with no items the text is
            // built as for one item while the button is disabled.
            btnOk.Content = AppliesToRules.UseButtonText(AppliesToRules.Kind.Items, Math.Max(1, _items.Count));
            btnOk.IsEnabled = _items.Count > 0;
        }

        private void Find()
        {
            try
            {
                SearchForWorldObjectWindow selectAssetWindow = new SearchForWorldObjectWindow();
                selectAssetWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                selectAssetWindow.Init(allowMultiple: true, canCancel: true);
                bool? rc = ModalDialog.Show(selectAssetWindow, null);
                // Results are added only when the search was confirmed and returned at least one
                // object.
                if (rc == true && selectAssetWindow.Results != null && selectAssetWindow.Results.Count > 0)
                {
                    lvwItems.AddIfNotAlready(selectAssetWindow.Results.Cast<Obj>().ToList());
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }
}
