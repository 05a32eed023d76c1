/*
 * Dialog shell bound to an ImportActivities_VM: the view model can close it or bring the owner
 * window forward, its defaults are refreshed whenever the window is activated, and closing is
 * cancelled while IsRaising is true.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using CustomChromeLibrary;
using System.Windows;

namespace Telbevex.Desktop.RaiseActivityTab.Import
{
    public partial class ImportActivitiesWindow : CustomChromeWindow
    {
        private readonly ImportActivities_VM _vm;

        public ImportActivitiesWindow(ImportActivities_VM vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;

            vm.CloseRequested += (_, __) => Close();
            vm.ChangeRequested += (_, __) => Owner?.Activate();

            Activated += (_, __) => _vm.RefreshDefaults();
            Closing += (_, e) =>
            {
                if (_vm.IsRaising)
                    e.Cancel = true;
            };
        }
    }
}
