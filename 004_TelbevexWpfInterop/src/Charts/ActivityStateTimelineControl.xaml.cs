using System.Windows.Controls;

namespace Telbevex.WpfInterop.Charts
{
    /// <summary>
    /// Code-behind for <see cref="ActivityStateTimelineControl"/>.
    /// </summary>
    public partial class ActivityStateTimelineControl : UserControl
    {
        /// <summary>
        /// The XAML declares no content, so the control starts out empty.
        /// </summary>
        public ActivityStateTimelineControl()
        {
            // Loads the XAML markup; the constructor does nothing else.
            InitializeComponent();
        }
    }
}
