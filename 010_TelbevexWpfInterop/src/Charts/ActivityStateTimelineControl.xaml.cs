/*
 * Code-behind for a WPF user control whose only logic is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Charts
{
    /// <summary>
    /// Interaction logic for ActivityStateTimelineControl.xaml
    /// </summary>
    public partial class ActivityStateTimelineControl : UserControl
    {
        public ActivityStateTimelineControl()
        {
            InitializeComponent();
        }
    }
}
