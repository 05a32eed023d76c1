using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.WBS.ProofCard
{
	/// <summary>
	/// View half of the Work Package Proof Card.
	/// </summary>
	public partial class WorkPackageProofCard : UserControl
	{
		public WorkPackageProofCard()
		{
			// Builds the named elements declared in the XAML.
			InitializeComponent();
		}
	}
}
