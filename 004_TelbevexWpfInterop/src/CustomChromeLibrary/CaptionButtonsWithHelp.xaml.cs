using System.Windows.Controls;

namespace CustomChromeLibrary
{
    /// <summary>
    /// Interaction logic for CaptionButtonsWithHelp.xaml
    /// </summary>
    public partial class CaptionButtonsWithHelp : UserControl
    {
        /// <summary>
        /// Loads the caption-button layout that includes the help button from its XAML.
        /// </summary>
        public CaptionButtonsWithHelp()
        {
            InitializeComponent();
        }
    }
}
