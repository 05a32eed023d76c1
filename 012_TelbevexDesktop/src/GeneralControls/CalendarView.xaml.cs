using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for CalendarView.xaml
    /// </summary>
    public partial class CalendarView : UserControl
    {
        /// <summary>
        /// The control has no behaviour of its own beyond loading its XAML.
        /// </summary>
        public CalendarView()
        {
            InitializeComponent();
        }
    }
}
