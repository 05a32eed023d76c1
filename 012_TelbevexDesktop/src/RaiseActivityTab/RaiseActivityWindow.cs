/*
 * Standalone window that creates a fresh RaiseActivityTab_VM once loaded, binds it to the panel
 * and closes when the view model asks; when built with a ruleset id it also starts an import and
 * reports any failure as an error notification.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Buffers;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityTab
{
    /// <summary>
    /// A standalone custom-chrome window that hosts the raise-activity tab.
    /// </summary>
    public partial class RaiseActivityWindow : CustomChromeWindow
    {
        private readonly int? _importRulesetId;
        private readonly bool _startImport;

        public RaiseActivityWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public RaiseActivityWindow(int? importRulesetId) : this()
        {
            // Even a null id starts the import; only the parameterless constructor leaves
            // _startImport false.
            _importRulesetId = importRulesetId;
            _startImport = true;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = new RaiseActivityTab_VM();
            vm.CloseRequested += (s, ev) => Close();
            panel.DataContext = vm;

            if (_startImport)
            {
                // OnLoaded is async void, so this catch is what keeps an import failure from
                // escaping the handler unobserved.
                try
                {
                    await vm.StartImportAsync(_importRulesetId);
                }
                catch (Exception ex)
                {
                    Display.Notify("Error", ex.Message, Display2.Category.Error);
                }
            }
        }
    }
}
