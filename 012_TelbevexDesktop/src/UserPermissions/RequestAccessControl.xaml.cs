/*
 * Lets a user enter a team or project code with an optional message and send an access request. On
 * submit the code format is checked first, then RequestAccessTool is run and its returned status
 * is shown as a notification. The host calls Init to set which parts are visible and listens to
 * Cancelled and Submitted to react.
 */
using System;
using System.Windows.Controls;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.L4.Toolbox.Telbevex.Tools.Access;
using Telbevex.WpfInterop;
using System.Windows;


namespace Telbevex.Desktop.UserPermissions {
  public partial class RequestAccessControl: UserControl {

    /// <summary>
    /// Preset message text; both the click handler and submit treat it as empty, so it is never
    /// sent.
    /// </summary>
    private const string MessagePlaceholder = "Please give me access...";

    public event EventHandler Cancelled;
    /// <summary>
    /// Raised after any successful tool call, whatever status it returns; not raised on bad format
    /// or on failure.
    /// </summary>
    public event EventHandler Submitted;


    public RequestAccessControl() {
      InitializeComponent();

      btnApplyToTeam.Click += OnBtnApplyToTeam_Click;
      btnCancel.Click += OnBtnCancel_Click;

      // Clicking into either box clears its preset text so the user can type straight away.
      txtTeamCode2.PreviewMouseDown += OnTxtTeamCode2_PreviewMouseDown;
      txtMessage.PreviewMouseDown += OnTxtMessage_PreviewMouseDown;
    }

    private void OnTxtTeamCode2_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      if (txtTeamCode2.Text == "12345678") txtTeamCode2.Text = "";
    }

    private void OnTxtMessage_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      if (txtMessage.Text == MessagePlaceholder) txtMessage.Text = "";
    }

    /// <summary>
    /// Hosts that must force a request pass canCancel false, which hides the Cancel button.
    /// </summary>
    public void Init(bool canCancel, bool showNoProjects) {
      if (showNoProjects)
        grpNoProjects.Visibility = Visibility.Visible;
      else
        grpNoProjects.Visibility = Visibility.Collapsed;

      if (canCancel)
        btnCancel.Visibility = Visibility.Visible;
      else
        btnCancel.Visibility = Visibility.Collapsed;
    }

    private async void OnBtnApplyToTeam_Click(object sender, RoutedEventArgs e) {
      try {
        string teamCode = txtTeamCode2.Text;
        string message = txtMessage.Text?.Trim() ?? "";
        if (message == MessagePlaceholder) message = "";

        // A code passes if it matches either the team or the project format; otherwise the method
        // returns without calling the tool.
        if (!Team.IsActivationCodeValid(teamCode) && !Project.IsActivationCodeValid(teamCode)) {
          Display.Notify("Invalid", "The format of the team code is invalid.", WpfInterop.Display2.Category.Error);
          return;
        }

        var result = await GeneralContext.Tools.Execute(
            new RequestAccessTool(),
            new RequestAccessInput(teamCode ?? string.Empty, message ?? string.Empty));

        // Failure throws into the catch, which shows the error and skips Submitted.
        if (!result.Success)
          throw new Exception("AppStartup/RequestAccess failed: " + (result.UserMessage ?? "no detail"));

        // A null result maps to -1 and is shown as the invalid case; its reason then defaults to
        // 0.
        Telbevex.Base.Rel.Rel_Parent_User.enStatus status = (Telbevex.Base.Rel.Rel_Parent_User.enStatus)(result.Value?.Status ?? -1);
        // Statuses not listed show no notification but still raise Submitted.
        switch (status) {
          case (Telbevex.Base.Rel.Rel_Parent_User.enStatus)(-1):
            Display.Notify("Invalid", Telbevex.Base.Rel.RequestAccessReasons.UserMessage(
                (Telbevex.Base.Rel.RequestAccessReason)(result.Value?.Reason ?? 0)), WpfInterop.Display2.Category.Error);
            break;
          case Telbevex.Base.Rel.Rel_Parent_User.enStatus.RequestPending:
            Display.Notify("Request Sent", "Access requested successfully and is pending approval.", WpfInterop.Display2.Category.Success);
            break;
          case Telbevex.Base.Rel.Rel_Parent_User.enStatus.Approved:
            Display.Notify("Approved", "Access is approved.", WpfInterop.Display2.Category.Success);
            break;
          case Telbevex.Base.Rel.Rel_Parent_User.enStatus.Denied:
          case Telbevex.Base.Rel.Rel_Parent_User.enStatus.DeniedAndBlocked:
            Display.Notify("Denied", "Access is denied.", WpfInterop.Display2.Category.Error);
            break;
          // New is reported to the user the same way as a pending request.
          case Telbevex.Base.Rel.Rel_Parent_User.enStatus.New:
            Display.Notify("Request Sent", "Access requested successfully and is pending approval.", WpfInterop.Display2.Category.Success);
            break;
        }

        Submitted?.Invoke(this, null);
      } catch (Exception ex) {
        Globals.Display.Notify_Error(ex.Message, ex);
      }
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e) {
      Cancelled?.Invoke(this, null);
    }
  }
}
