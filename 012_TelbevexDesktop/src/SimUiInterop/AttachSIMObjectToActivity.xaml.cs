/*
 * Lets the user pick exactly one search result and attach it, through a remote activity call, to
 * an activity instance. Init must run first: it stores the activity instance and ruleset and
 * initialises the embedded search control, whose OK and Cancel events were wired in the
 * constructor. On OK, the handler checks that Init ran and that exactly one result is selected,
 * then derives MU from the current role and reads the activity's verb attribute. It then awaits
 * the update call, notifies success and raises StatusChanged so the host can react.
 */
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Desktop.SimUiInterop
{
  /// <summary>
  /// Interaction logic for AttachSIMObjectToActivity.xaml
  /// </summary>
  public partial class AttachSIMObjectToActivity : UserControl
  {
    /// <summary>
    /// Set by Init; while it is null, ValidityCheck rejects every search action.
    /// </summary>
    private ActivityInstance ai;

    private ActivityRuleset ruleset;

    #region events

    public event EventHandler StatusChanged;

    #endregion

    #region ctors

    public AttachSIMObjectToActivity()
    {
      InitializeComponent();

      // Wired once here; both handlers depend on Init having set ai before the user clicks.
      search.CancelClicked += this.OnSearch_CancelClicked;
      search.OkClicked += this.OnSearch_OkClicked;

    }

    #endregion

    #region init methods

    public void Init(ActivityInstance ai, ActivityRuleset ruleset)
    {
      this.ai = ai;
      this.ruleset = ruleset;
      search.Init(false, false);
    }

    #region validity  methods

    private bool ValidityCheck()
    {
      if (ai == null)
      {
        Display.Notify("Error", "This window has not been intialised properly.", Display2.Category.Error);
        // Disables the whole control after the error so the user cannot keep triggering the same
        // failure.
        base.IsEnabled = false;
        return false;
      }

      return true;
    }

    #endregion

    #region SearchControl Methods

    private void OnSearch_CancelClicked(object sender, EventArgs e)
    {
      if (ValidityCheck() == false) return;
      // Cancel does nothing beyond a notice that the feature is missing.
      Globals.Display.Notify_FunctionalityMissing();
    }

    private async void OnSearch_OkClicked(object? sender, EventArgs e)
    {
      if (ValidityCheck() == false) return;

      // Zero or several selections are rejected, because only SelectedResults[0] is used below.
      if (search.SelectedResults == null || search.SelectedResults.Count != 1)
      {
        Display.Notify("Error", "Invalid selection.", Display2.Category.Error);
        return;
      }

      // MU - current project's mu
      int MU;

      // Project access gives MU = -1 and team access uses the team's id; any other role stops
      // here, so no call is made.
      if (TelbevexConstants.HasProjectAccess(App.CurrentRole)) MU = -1;
      else if (TelbevexConstants.HasTeamAccess(App.CurrentRole)) MU = GeneralContext.teamAE.id;
      else
      {
        Globals.Display.Notify_Error("Invalid role for this operation.");
        return;
      }

      XObj da_Att = search.SelectedResults[0];
      GenericParams? gp = null;
      // gp stays null when pipeDAD.db is null and is passed on as null.
      gp = GeneralContext.pipeDAD.db?.Params;

      // Null when the Verb system attribute has no DataRec.
      string? verb = ai.SystemAtts[(int)SystemAttOffsetEnum.Verb].DataRec?.vString();

      // Awaited so the success notice and StatusChanged follow only on completion; an exception
      // skips both.
      await TrafficRouter.DesktopAE.ActivityCalls.UpdateExternalObject(GeneralContext.pipeAE, gp, GeneralContext.user.id, ruleset.Verb, ai.id, (int)ai.C, ai.D, da_Att.id, da_Att.D, verb, MU, false);
      Display.Notify("Success", "dad object assigned succesfully.", Display2.Category.Info);
      StatusChanged?.Invoke(this, e);

      return;
    }

    #endregion

    #endregion
  }
}
