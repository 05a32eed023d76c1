/*
 * Hosts the ruleset editor dialog. Init hands the child controls to the view model and routes
 * their EnableDisableShowHideTabs events to VM.RefreshUI. Cancel and window close both go through
 * ConfirmDiscard, which asks before dropping unsaved changes. Finish closes the dialog only after
 * a successful save, and preview errors are shown as notifications.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;

public partial class EditRuleset : CustomChromeWindow
{
    /// <summary>
    /// Once the user confirms a discard, this stays true, so later checks during the same close do
    /// not ask again.
    /// </summary>
    private bool _leaveConfirmed;

    public EditRuleset()
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
    }

    /// <summary>
    /// The cast assumes DataContext is an EditRuleset_VM before Init or any handler runs.
    /// </summary>
    private EditRuleset_VM VM => (EditRuleset_VM)DataContext;

    public async Task Init(ActivityRuleset ruleset, bool justCreated)
    {
        VM.WorkflowControl            = workFlow;
        VM.PropertiesControl          = properties;
        VM.WorldObjectOptionsControl  = simOptions;
        VM.TeamsControl               = teams;
        VM.HistoryListView            = historyListView;
        VM.TemplateDesignerControl    = templateDesigner;
        VM.EvmsControl                = evms;

        workFlow.EnableDisableShowHideTabs                 += OnEnableDisableShowHideTabs;
        properties.EnableDisableShowHideTabs               += OnEnableDisableShowHideTabs;
        simOptions.EnableDisableShowHideTabs               += OnEnableDisableShowHideTabs;
        teams.EnableDisableShowHideTabs                    += OnEnableDisableShowHideTabs;
        templateDesigner.EnableDisableShowHideTabs         += OnEnableDisableShowHideTabs;
        evms.EnableDisableShowHideTabs                     += OnEnableDisableShowHideTabs;
    }

    // ── Sub-control callbacks ───────────────────────────────────────────────

    private void OnEnableDisableShowHideTabs(object sender, EventArgs e)
    {
        VM.RefreshUI();
    }

    // ── Cancel / close guard ───────────────────────────────────────────────

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
        if (ConfirmDiscard())
            DialogResult = false;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // DialogResult is still null only when the window is closed from its chrome. Cancel and
        // Finish set it first, which closes the window without a second prompt.
        if (DialogResult == null && !ConfirmDiscard())
            e.Cancel = true;

        base.OnClosing(e);
    }

    private bool ConfirmDiscard()
    {
        // If nothing is unsaved, or a discard was already confirmed, the dialog closes without
        // asking.
        if (_leaveConfirmed || !VM.HasUnsavedChanges())
            return true;

        var result = Display2.QuestionDialog(
            "Discard changes?",
            "Discard your changes to this type?\n\nYes discards them. No keeps you editing.");
        // Answering No leaves the flag false, so the next close attempt asks again.
        _leaveConfirmed = result == MessageBoxResult.Yes;
        return _leaveConfirmed;
    }

    // ── Finish ──────────────────────────────────────────────────────────────

    private async void OnBtnFinish_Click(object sender, RoutedEventArgs e)
    {
        // A false result from SaveAsync leaves the dialog open for further editing.
        if (await VM.SaveAsync())
            DialogResult = true;
    }

    private async void OnBtnPreviewPdf_Click(object sender, RoutedEventArgs e)
    {
        // The handler is async void, so an exception from the preview is caught here and shown
        // instead of escaping.
        try
        {
            await VM.GeneratePreviewAsync();
        }
        catch (Exception ex)
        {
            Display.Notify("Preview Error", ex.Message, Display2.Category.Error);
        }
    }

}
