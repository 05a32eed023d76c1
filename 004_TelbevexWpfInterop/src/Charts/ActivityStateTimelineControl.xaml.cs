using System.Windows.Controls;

namespace Telbevex.WpfInterop.Charts
{
    /// <summary>
    /// Code-behind for <see cref="ActivityStateTimelineControl"/>.
    /// </summary>
    public partial class ActivityStateTimelineControl : UserControl
    {
        /// <summary>
        /// The XAML shows the bound ActivityStateTimeline_VM chart and its status text.
        /// </summary>
        public ActivityStateTimelineControl()
        {
            // Loads the XAML markup; the constructor does nothing else.
            InitializeComponent();
        }
    }
}
