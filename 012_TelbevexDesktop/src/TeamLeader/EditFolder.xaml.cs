/*
 * A dialog window owned by the main window that only loads its XAML.
 */
using System.Windows;
using CustomChromeLibrary;

namespace Telbevex.Desktop.TeamLeader;

public partial class EditFolder : CustomChromeWindow
{
    public EditFolder()
    {
        Owner = Application.Current.MainWindow;
        InitializeComponent();
    }
}
