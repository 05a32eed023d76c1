/*
 * Code-behind for a Button subclass whose look comes from its XAML.
 */
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings;

public partial class ToolbarButton : Button
{
    public ToolbarButton()
    {
        InitializeComponent();
    }
}
