/*
 * Code-behind for a window built on CustomChromeWindow; all of its content is defined in the
 * paired XAML and loaded in the constructor.
 */
using CustomChromeLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.SimUiInterop.SelectLayerAndView
{
    public partial class SelectLayerAndViewContextPopup : CustomChromeWindow
    {
        public SelectLayerAndViewContextPopup()
        {
            InitializeComponent();
        }
    }
}
