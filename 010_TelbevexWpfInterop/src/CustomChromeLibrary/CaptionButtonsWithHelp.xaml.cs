/*
 * Code-behind for a XAML-defined user control; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CustomChromeLibrary
{
    public partial class CaptionButtonsWithHelp : UserControl
    {

        public CaptionButtonsWithHelp()
        {
            InitializeComponent();
        }

    }

}
