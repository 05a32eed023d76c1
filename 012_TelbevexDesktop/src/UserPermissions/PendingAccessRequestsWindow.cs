/*
 * Shows the current user's pending access requests in a grouped, sorted list and opens a response
 * dialog for the one the user picks. LoadRequestsAsync runs when the window loads, on Refresh, and
 * after a response dialog closes with true. It swaps between a loading overlay, the list and a
 * message text. An optional relId passed to the constructor makes the first successful load select
 * that request and open its dialog at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telbevex.Base.Notifications;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.L4.Toolbox.Telbevex.Tools.Access;
using CustomChromeLibrary;




namespace Telbevex.Desktop.UserPermissions {

  /// <summary>
  /// Dialog window that displays pending access requests and lets the user respond to them.
  /// </summary>
  public partial class PendingAccessRequestsWindow: CustomChromeWindow {
    /// <summary>
    /// Holds the last fetched requests; each load replaces it.
    /// </summary>
    private List<PendingAccessRequest> _requests;
    /// <summary>
    /// Request to open automatically; cleared once a load has reached the list, so later reloads do
    /// not reopen it.
    /// </summary>
    int? _highlightRelId;

    public PendingAccessRequestsWindow(int? highlightRelId=null) {
      InitializeComponent();

      Owner = Application.Current.MainWindow;
      _highlightRelId = highlightRelId;
      
      lvRequests.SelectionChanged += LvRequests_SelectionChanged;

      // The fetch starts only once the window is shown, so the loading overlay is visible while it
      // runs.
      Loaded += async (s, e) => await LoadRequestsAsync();
    }

    /// <summary>
    /// Respond is enabled only while a request is selected; LoadRequestsAsync disables it again
    /// before each fetch.
    /// </summary>
    private void LvRequests_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      btnRespond.IsEnabled =
        lvRequests.SelectedItem is PendingAccessRequest;
    }

    public async System.Threading.Tasks.Task LoadRequestsAsync() {
      // --- Show loading overlay, hide early states ---
      grdLoading.Visibility = Visibility.Visible;
      lvRequests.Visibility = Visibility.Collapsed;
      txtNoRequests.Visibility = Visibility.Collapsed;
      btnRespond.IsEnabled = false;

      try {
        var result = await GeneralContext.Tools.Execute(
            new ListPendingAccessRequestsTool(),
            new ListPendingAccessRequestsInput());

        // A failed call throws into the catch below, which shows the message in place of the list.
        if (!result.Success)
          throw new Exception("AccessRequest/Pending failed: " + (result.UserMessage ?? "no detail"));

        // A null result becomes an empty list and shows the "no requests" state, not an error.
        _requests = result.Value?.ToList() ?? new List<PendingAccessRequest>();


        if (_requests == null || _requests.Count == 0) { 
          grdLoading.Visibility = Visibility.Collapsed;
          txtNoRequests.Visibility = Visibility.Visible;
          return;
        }

        // Sorts by client, then asset, project, team and requester, so requests sharing a client
        // and asset are ordered by project name.
        List<PendingAccessRequest> sorted = _requests
          .OrderBy(r => r.ClientName)
          .ThenBy(r => r.AssetName)
          .ThenBy(r => r.ProjectName)
          .ThenBy(r => r.TeamName)
          .ThenBy(r => r.RequestingUserName)
          .ToList();

        lvRequests.ItemsSource = sorted;

        var view = CollectionViewSource.GetDefaultView(lvRequests.ItemsSource);
        view.GroupDescriptions.Clear();
        // An empty property path passes each whole request to the converter, which groups by its
        // context heading; groups appear in the order their first item occurs in the sorted list.
        view.GroupDescriptions.Add(new PropertyGroupDescription("", new CAPTUGroupConverter()));

        grdLoading.Visibility = Visibility.Collapsed;
        lvRequests.Visibility = Visibility.Visible;

        // If a specific relId was requested, select and respond to it
        if (_highlightRelId.HasValue && _highlightRelId.Value > 0) {
          // If no request has that relId, nothing is selected, but the id is still cleared.
          PendingAccessRequest target = sorted.FirstOrDefault(r => r.RelId == _highlightRelId.Value);
          if (target != null) {
            lvRequests.SelectedItem = target;
            OpenRespondDialog(target);
          }
          _highlightRelId = null;
        }
      } catch (Exception ex) {
        grdLoading.Visibility = Visibility.Collapsed;
        txtNoRequests.Visibility = Visibility.Visible;
        txtNoRequests.Text = $"Error loading requests: {ex.Message}";
      }
    }

    /// <summary>
    /// The list is reloaded only when the dialog returns true; on cancel it stays as it is. The
    /// reload is not awaited; its errors are shown by LoadRequestsAsync's own catch.
    /// </summary>
    private void OpenRespondDialog(PendingAccessRequest request) {
      var dlg = new RespondToAccessRequestDialog(request);
      bool? result = ModalDialog.Show(dlg);
      if (result == true)
        _ = LoadRequestsAsync();
    }

    private void BtnRespond_Click(object sender, RoutedEventArgs e) {
      if (lvRequests.SelectedItem is not PendingAccessRequest pending)
        return;

      OpenRespondDialog(pending);
    }

    private async void BtnRefresh_Click(object sender, RoutedEventArgs e) {
      await LoadRequestsAsync();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    /// <summary>
    /// Uses the same path as the Respond button.
    /// </summary>
    private void MiRespond_Click(object sender, RoutedEventArgs e) {
      if (lvRequests.SelectedItem is not PendingAccessRequest pending)
        return;

      OpenRespondDialog(pending);
    }
  }

  /// <summary>
  /// Turns a grouped item into its group label; anything other than a request falls into the group
  /// with an empty label. Grouping is one-way, so ConvertBack is not supported.
  /// </summary>
  public class CAPTUGroupConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value is not PendingAccessRequest pending)
        return "";
      return pending.ContextHeading();
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
      throw new NotSupportedException();
  }
}
