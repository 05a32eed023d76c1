/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Telbevex.WpfInterop.ResequenceItems;

public partial class ResequenceItemControl : System.Windows.Controls.UserControl
{
    public ResequenceItemControl()
    {
        this.InitializeComponent();
    }
}
