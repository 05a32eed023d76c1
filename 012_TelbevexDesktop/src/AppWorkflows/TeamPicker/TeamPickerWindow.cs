/*
 * Runs a team-pick dialog over its view model. The constructor sets the list's selection mode from
 * the view model and routes buttons, double-click and keys to Accept or Finish. Every exit through
 * those handlers ends in Finish, which records the outcome, clears PickedTeams unless the outcome
 * is Picked, and sets DialogResult. Accept reads the view model's selection only after its message
 * and selection checks pass. Initial focus is chosen only after the view model has loaded.
 */
namespace Telbevex.Desktop.AppWorkflows.TeamPicker {
  using System.Windows.Input;
  using System.Windows.Controls;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Media;
  using System.Windows;

  /// <summary>
  /// The Team pick dialog: loads the teams, reads the search or the list, and returns the
  /// confirmed selection.
  /// </summary>
  public partial class TeamPickerWindow : CustomChromeLibrary.CustomChromeWindow {
    public TeamPickerWindow(TeamPicker_VM vm) {
      InitializeComponent();
      VM = vm;
      DataContext = vm;
      WindowIconKind = vm.IsSignOff ? Material.Icons.MaterialIconKind.AccountMultipleCheck : Material.Icons.MaterialIconKind.AccountGroup;

      lstTeams.SelectionMode = vm.IsMultiSelect ? SelectionMode.Multiple : SelectionMode.Single;

      btnOk.Click += (_, _) => Accept();
      btnCancel.Click += (_, _) => Finish(TeamPickerOutcome.Cancelled);
      btnNone.Click += (_, _) => Finish(TeamPickerOutcome.NoTeam);
      lstTeams.MouseDoubleClick += OnList_MouseDoubleClick;
      txtSearch.PreviewKeyDown += OnSearch_PreviewKeyDown;
      PreviewKeyDown += OnWindow_PreviewKeyDown;
      Loaded += OnLoaded;
    }

    public TeamPicker_VM VM { get; }

    /// <summary>
    /// Starts as Cancelled, so a window closed without going through Finish still reports
    /// Cancelled.
    /// </summary>
    public TeamPickerOutcome Outcome { get; private set; } = TeamPickerOutcome.Cancelled;

    /// <summary>The confirmed selection; empty when not Picked.</summary>
    public System.Collections.Generic.IReadOnlyList<Telbevex.Base.Objects.Team> PickedTeams { get; private set; }
        = System.Array.Empty<Telbevex.Base.Objects.Team>();

    /// <summary>
    /// The focus target is chosen only after LoadAsync completes, because ShowSearch and ShowList
    /// are read after the load.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e) {
      await VM.LoadAsync();
      if (VM.ShowSearch)
        txtSearch.Focus();
      else if (VM.ShowList)
        lstTeams.Focus();
      else
        btnOk.Focus();
    }

    /// <summary>OK / Enter: closes as Cancelled while a message shows; otherwise confirms the selection, if any.</summary>
    private void Accept() {
      if (VM.HasMessage) { Finish(TeamPickerOutcome.Cancelled); return; }
      // With nothing selected, OK does nothing and the dialog stays open.
      if (!VM.HasSelection) return;
      PickedTeams = VM.PickedTeams();
      Finish(TeamPickerOutcome.Picked);
    }

    private void Finish(TeamPickerOutcome outcome) {
      Outcome = outcome;
      // Any outcome other than Picked resets PickedTeams to empty, so a selection read earlier
      // never leaks out with a cancel or no-team result.
      if (outcome != TeamPickerOutcome.Picked) PickedTeams = System.Array.Empty<Telbevex.Base.Objects.Team>();
      // In WPF, setting DialogResult closes a dialog opened with ShowDialog. NoTeam also yields
      // true, so callers must check Outcome to tell it apart from Picked.
      DialogResult = outcome != TeamPickerOutcome.Cancelled;
    }

    private void OnList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
      // In multi-select a double-click never confirms the dialog.
      if (VM.IsMultiSelect) return;
      // Double-clicks that do not land inside a list item, such as on the scrollbar or on empty
      // space, are ignored.
      if (FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject) == null) return;
      Accept();
    }

    /// <summary>
    /// Search keys: Down moves into the result list (in single-select the first pickable Team is
    /// selected); Enter confirms the selection or the single result.
    /// </summary>
    private void OnSearch_PreviewKeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Down) {
        var first = VM.VisibleRows.FirstOrDefault(r => r.IsPickable);
        if (first != null) {
          if (!VM.IsMultiSelect) first.IsSelected = true;
          // UpdateLayout forces the list to build its item containers, so ContainerFromItem can
          // return the row's ListBoxItem instead of null.
          lstTeams.UpdateLayout();
          (lstTeams.ItemContainerGenerator.ContainerFromItem(first) as ListBoxItem)?.Focus();
        }
        // Marked handled even when there is no pickable row, so the key never reaches the text
        // box.
        e.Handled = true;
        return;
      }
      if (e.Key == Key.Enter) {
        // Example in single-select: the search leaves one pickable row plus some already-added
        // rows, so Enter ticks that row and confirms it. With two pickable rows and none selected,
        // Accept returns and the dialog stays open.
        if (!VM.HasSelection && !VM.IsMultiSelect) {
          var pickable = VM.VisibleRows.Where(r => r.IsPickable).ToList();
          if (pickable.Count == 1) pickable[0].IsSelected = true;
        }
        Accept();
        e.Handled = true;
      }
    }

    private void OnWindow_PreviewKeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Escape) {
        Finish(TeamPickerOutcome.Cancelled);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Walks up from the clicked element. It uses visual parents for Visual and Visual3D objects
    /// and logical parents otherwise, since VisualTreeHelper.GetParent accepts only visual objects.
    /// Returns null when it reaches the root without a match.
    /// </summary>
    private static T FindAncestor<T>(DependencyObject d) where T : DependencyObject {
      while (d != null && d is not T)
        d = d is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
      return d as T;
    }
  }
}
