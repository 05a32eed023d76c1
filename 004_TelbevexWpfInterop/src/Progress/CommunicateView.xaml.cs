using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress;

/// <summary>
/// Interaction logic for CommunicateView.xaml
/// </summary>
public partial class CommunicateView : UserControl
{
    /// <summary>
    /// The markup declares only an empty Grid.
    /// </summary>
    public CommunicateView()
    {
        InitializeComponent();
    }
}
