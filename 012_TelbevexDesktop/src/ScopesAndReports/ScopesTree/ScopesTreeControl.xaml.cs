using Telbevex.Base.CompositeObjects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using Telbevex.WpfInterop.TreeMVVM;
using Microsoft.Win32;
using Material.Icons.WPF;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
    /// <summary>
    /// Simple WPF wrapper around the tree. The ⋮ button opens the same
    /// context menu as a right-click in the tree, using the selection
    /// held by ScopesTree_VM.
    /// </summary>
    public partial class ScopesTreeControl : UserControl
    {
        /// <summary>
        /// Declared for subscribers; nothing in this class raises it.
        /// </summary>
        public event EventHandler? SelectionChanged;

        public ScopesTreeControl()
        {
            InitializeComponent();
            btnMenu.Click += OnBtnMenu_Click;
        }

        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            var vm = (ScopesTree_VM)DataContext;

            // Re-syncing the view model's selection first means the menu reflects what is
            // currently highlighted, just as a right-click would.
            vm.Core_SelectionChanged(null, null);

            var menu = new Menu(vm);

            // The menu opens only when preparation reports at least one applicable command.
            if (await menu.PrepForPopupAsync(vm._selected, vm._selecteds))
                menu.IsOpen = true;
        }
    }
}
