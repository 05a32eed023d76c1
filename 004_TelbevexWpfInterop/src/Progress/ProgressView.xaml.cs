/*
 * Code-behind that only loads this user control's XAML content.
 */
using System.Windows.Controls;

namespace Telbevex.WpfInterop.Progress;

public partial class ProgressView : UserControl
{
    public ProgressView()
    {
        InitializeComponent();
    }
}
