/*
 * User control that shows a work history list inside a group box and offers spreadsheet and
 * context-menu actions from one overflow button. InitAsync builds a WorkHistory_VM for the current
 * project or team and the given id, then makes it the DataContext. A left press on the overflow
 * button opens the spreadsheet, and a right press opens a context Menu for the view model. Both do
 * nothing until InitAsync has finished.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;



//----------------------------------------------------------------------------
//
//----------------------------------------------------------------------------
namespace Telbevex.Desktop.GeneralControls.WorkHistory
    {
    /// <summary>
    /// Interaction logic for WorkHistoryListView.xaml
    /// </summary>
    public partial class WorkHistoryListView : UserControl
        {
        private WorkHistory_VM _wvm;

        public WorkHistoryListView()
            {
            InitializeComponent();

            // Only the name column of the list view is shown.
            lvw.ShowNameColumnOnly();
            // Preview handlers run in the tunneling phase, before the button handles the press
            // itself.
            this.btnOverflow.PreviewMouseLeftButtonDown += OnBtnOverflow_LeftClick;
            this.btnOverflow.PreviewMouseRightButtonDown += OnBtnOverflow_RightClick;
            }

        public string Title
            {
            // A header that is not a string, or no header at all, reads as an empty string.
            get { return this.grp.Header as string ?? string.Empty; }
            set
                {
                this.grp.Header = value;
                }
            }

        //****************************************************************
        //
        //****************************************************************
        public async Task InitAsync(int xo_id)
            {
            _wvm = new WorkHistory_VM();
            await _wvm.InitAsync(App.CurrentScopeContainer.GetProj_or_teamAE(), xo_id);
            // Set after loading completes, so the view first binds to a filled view model.
            this.DataContext = _wvm;
            }

        //****************************************************************
        //
        //****************************************************************
        private void OnBtnOverflow_LeftClick(object sender, RoutedEventArgs e)
            {
            var vm = this.DataContext as WorkHistory_VM;
            if (vm == null) return;
            // Null means no saved report is passed.
            vm.OpenSpreadsheet(null);
            }
        private void OnBtnOverflow_RightClick(object sender, RoutedEventArgs e)
            {
            // Does nothing until InitAsync has set the DataContext.
            var vm = this.DataContext as WorkHistory_VM;
            if (vm == null) return;
            var cm = new Desktop.GeneralControls.WorkHistory.ContextFunctions.Menu(vm);
            // The menu is created fresh on each right press and opened in code.
            cm.IsOpen = true;
            }

        private void BtnOverflow_Click(object sender, RoutedEventArgs e)
            {
            // Uses a direct cast, unlike the handlers above, but still returns when no DataContext
            // is set.
            var vm = (WorkHistory_VM)this.DataContext;
            if (vm == null) return;

            vm.OpenSpreadsheet(null);
            }
        }
    }
