/*
 * Code-behind whose constructor only calls InitializeComponent to load the control's XAML markup.
 */
using System.Windows;
using Telbevex.UI.Core.ActivityDetails;
namespace Telbevex.Desktop.ActivityDetails.ActivityStatus;

public partial class TeamAssignmentControl
{
    public TeamAssignmentControl()
    {
        InitializeComponent();
    }

}
