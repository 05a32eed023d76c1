using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for DadLinkedBadge.xaml
    /// </summary>
    public partial class DadLinkedBadge : UserControl
    {
        /// <summary>
        /// The control has no behaviour of its own beyond loading its XAML.
        /// </summary>
        public DadLinkedBadge()
        {
            InitializeComponent();
        }
    }
}
