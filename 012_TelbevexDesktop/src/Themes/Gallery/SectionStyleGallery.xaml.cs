/*
 * A window that only loads its XAML content.
 */
using CustomChromeLibrary;

namespace Telbevex.Desktop.Themes.Gallery;

public partial class SectionStyleGallery : CustomChromeWindow
{
    public SectionStyleGallery() { InitializeComponent(); }
}
