/*
 * Hosts the resequence control in a window: Init starts the control and subscribes to
 * ReadyToClose, and the handler unsubscribes, copies the view model's dialog result into
 * DialogResult and closes the window.
 */
using Telbevex.UI.Core;
using Telbevex.WpfInterop.ResequenceItems;
using CustomChromeLibrary;

namespace Telbevex.Desktop.Resequence
{
    public partial class ResequenceWindow : CustomChromeWindow
    {
        public ResequenceWindow()
        {
            InitializeComponent();
        }

        public async Task Init()
        {
            resequenceControl.Init();
            resequenceControl.ReadyToClose += ResequenceControl_ReadyToClose;
        }

        private void ResequenceControl_ReadyToClose(object sender, EventArgs e)
        {
            resequenceControl.ReadyToClose -= ResequenceControl_ReadyToClose;
            var viewModel = (BaseResequence_VM)base.DataContext;
            this.DialogResult = viewModel.DialogResult_get();
            Close();
        }
    }
}
