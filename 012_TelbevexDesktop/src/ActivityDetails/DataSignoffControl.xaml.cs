using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// Interaction logic for DataSignoffControl.xaml
    /// </summary>
    public partial class DataSignoffControl : UserControl
    {
        /// <summary>
        /// Layout only; no code-behind logic.
        /// </summary>
        public DataSignoffControl()
        {
            InitializeComponent();
        }
    }
}
