/*
 * Hosts a pivot tree's change history. Init skips trees that are null or have no positive id,
 * loads the history list, then shows the empty-state text when it has no items.
 */
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects.PivotTree;
using CustomChromeLibrary;
using Telbevex.Desktop.ActivityDetails.ActivityHistory;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
  public partial class PivotTreeHistoryWindow : CustomChromeWindow
  {
    public PivotTreeHistoryWindow()
    {
      InitializeComponent();
      btnClose.Click += (s, e) => Close();
    }

    public async Task Init(PivotTree? pt)
    {
      // A tree without a positive id is not loaded, so the window shows neither rows nor the
      // empty-state text.
      if (pt == null || pt.id <= 0) return;
      await historyListView.InitAsync(pt, false);
      txtEmpty.Visibility = historyListView.ItemCount == 0 ? Visibility.Visible : Visibility.Collapsed;
    }
  }
}
