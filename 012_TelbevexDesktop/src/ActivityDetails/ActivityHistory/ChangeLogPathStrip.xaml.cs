/*
 * Code-behind that only loads the strip's XAML markup on construction.
 */
namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

public partial class ChangeLogPathStrip
{
    public ChangeLogPathStrip()
    {
        InitializeComponent();
    }
}
