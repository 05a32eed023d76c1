/*
 * Code-behind whose constructor only calls InitializeComponent to load its markup.
 */
namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

public partial class AttachmentsOnlyRow
{
    public AttachmentsOnlyRow()
    {
        InitializeComponent();
    }
}
