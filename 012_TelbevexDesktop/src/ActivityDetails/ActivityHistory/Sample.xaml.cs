/*
 * Code-behind that only loads the sample's XAML markup on construction.
 */
namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

public partial class Sample
{
    public Sample()
    {
        InitializeComponent();
    }
}
