/*
 * A user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.Styles;

public partial class Temp : UserControl
{
    public Temp()
    {
        InitializeComponent();
    }
}
