/*
 * Code-behind that only loads the tile's XAML markup on construction.
 */
namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

public partial class AttachmentTile
{
    public AttachmentTile()
    {
        InitializeComponent();
    }
}
