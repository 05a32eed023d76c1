/*
 * Turns a click on a finish button into a Finish_VM result, using the button's Tag as the numeric
 * FinishClickResult.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    /// <summary>
    /// Interaction logic for FinishControl.xaml
    /// </summary>
    public partial class FinishControl : UserControl
    {
        /// <summary>
        /// The button disabled by the last click; it is re-enabled when the control is shown again,
        /// so a repeat click is blocked until then.
        /// </summary>
        private Button _clicked;
        public FinishControl()
        {
            InitializeComponent();
            this.IsVisibleChanged += (s, e) =>
            {
                if (this.IsVisible && _clicked != null)
                {
                    _clicked.IsEnabled = true;
                    _clicked = null;
                }
            };
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.IsEnabled = false;
            _clicked = btn;
            // For example, a Tag of "21" becomes TL_RaiseAndAssign.
            Finish_VM.FinishClickResult value = (Finish_VM.FinishClickResult)int.Parse((string)btn.Tag);
            ((Finish_VM)this.DataContext).SetResult(value);
        }
    }
}
