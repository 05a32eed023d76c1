/*
 * Code-behind for a user control; the constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress
{
    /// <summary>
    /// Interaction logic for CommunicateView.xaml
    /// </summary>
    public partial class CommunicateView : UserControl
    {
        public CommunicateView()
        {
            InitializeComponent();
        }
    }
}
