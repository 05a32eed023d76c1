/*
 * A window based on CustomChromeWindow that loads its XAML and then sets a fixed title.
 */
using System.Windows;
using System.Windows.Controls;
using CustomChromeLibrary;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for ChromedWindow.xaml
    /// </summary>
    public partial class ChromedWindow : CustomChromeWindow
    {
        public ChromedWindow()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so it overrides any title set in the XAML.
            this.Title = "Some Title";
        }
    }
}
