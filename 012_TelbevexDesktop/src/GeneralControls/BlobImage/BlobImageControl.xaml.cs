/*
 * Code-behind for the blob image control; it only loads its XAML, and its measure override leaves
 * layout entirely to the base class.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.BlobImage
{
    public partial class BlobImageControl : System.Windows.Controls.UserControl
    {
        public BlobImageControl()
        {
            this.InitializeComponent();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);

        }

    }
}
