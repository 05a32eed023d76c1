/*
 * Drives a dialog that edits an activity ruleset through several tab controls, which the
 * code-behind attaches as properties before InitAsync runs. InitAsync loads the ruleset, and any
 * related template, into each panel that is present, then snapshots the loaded state in a change
 * tracker. RefreshUI recomputes tab visibility and validation from the selected workflow category.
 * SaveAsync builds a change summary and opens a confirmation dialog whose callback runs
 * PerformSaveAsync; that method writes each panel back and takes a new snapshot.
 * GeneratePreviewAsync builds a PDF from the current panel contents, guarded by a cooldown flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.Api.ActivityExchange;
using Telbevex.Desktop.ActivityDetails;
using Telbevex.Desktop.ActivityDetails.ActivityHistory;
using Telbevex.Desktop.ChangeConfig;
using CustomChromeLibrary;
using Telbevex.Desktop.Exporting.Preview;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;

public class EditRuleset_VM : Base_VM
{
    public EditRuleset_VM()
    {
    }

    #region Can Save/Cancel

    /// <summary>
    /// Starts true so finishing is possible before the first RefreshUI, which then sets it to true
    /// only when it finds no validation errors.
    /// </summary>
    private bool _isFinishEnabled = true;

    public bool IsFinishEnabled
    {
        get => _isFinishEnabled;
        set
        {
            _isFinishEnabled = value;
            RaisePropertyChanged(nameof(IsFinishEnabled));
        }
    }

    #endregion
    #region Validation

    private string _validationMessage = "";

    public string ValidationMessage
    {
        get => _validationMessage;
        set { _validationMessage = value; RaisePropertyChanged(nameof(ValidationMessage)); }
    }

    private bool _hasValidationErrors;

    public bool HasValidationErrors
    {
        get => _hasValidationErrors;
        set { _hasValidationErrors = value; RaisePropertyChanged(nameof(HasValidationErrors)); }
    }

    #endregion
    #region Init

    /// <summary>
    /// Set only at the end of InitAsync, so any RefreshUI call made while panels are still loading
    /// returns early.
    /// </summary>
    private bool _initialised;

    public bool Initialised
    {
        get => _initialised;
        set
        {
            _initialised = value;
            RaisePropertyChanged(nameof(Initialised));
        }
    }

    #endregion
    #region Input Properties

    public ActivityRuleset? Ruleset { get; set; }
    public bool NeedsRulesetRun { get; set; }
    public bool JustCreated { get; set; }

    #endregion
    #region Display Properties

    private Visibility _appliesToTabVisibility;

    public Visibility AppliesToTabVisibility
    {
        get => _appliesToTabVisibility;
        set
        {
            _appliesToTabVisibility = value;
            RaisePropertyChanged(nameof(AppliesToTabVisibility));
        }
    }

    /// <summary>
    /// Set when a signoff team change on an existing activity type has been saved.
    /// </summary>
    public bool OfferSignoffSync { get; private set; }

    /// <summary>
    /// True only if the user completed the whole save journey. The dialog can be
    /// shut with the X button, which leaves this false.
    /// </summary>
    public bool SaveConfirmed { get; private set; }

    #endregion
    #region Tab References (set by code-behind from tab instances)

    /// <summary>
    /// Any of these may be null: InitAsync, RefreshUI and the preview skip a missing panel, but
    /// PerformSaveAsync dereferences PropertiesControl and WorldObjectOptionsControl with ! and so
    /// needs both.
    /// </summary>
    public Workflow? WorkflowControl { get; set; }
    public CombinedProperties? PropertiesControl { get; set; }
    public WorldObjectOptions? WorldObjectOptionsControl { get; set; }
    public Teams? TeamsControl { get; set; }
    public UserDrivenEventHistoryListView? HistoryListView { get; set; }
    public TemplateDesigner? TemplateDesignerControl { get; set; }
    public Evms? EvmsControl { get; set; }
    /// <summary>
    /// Holds null! until InitAsync assigns a fresh instance; RefreshUI's null check covers that
    /// window.
    /// </summary>
    public Workflow_VM WorkflowVM { get; private set; } = null!;
    /// <summary>
    /// Stays null when no template relation is found for the ruleset.
    /// </summary>
    private ActivityTemplate? _template;
    private RulesetChangeTracker? _changeTracker;

    #endregion
    #region Initialization

    /// <summary>
    /// Load the ruleset (and its template) and initialise all panels.
    /// Called once after the window opens and the control references are set.
    /// </summary>
    public async Task InitAsync(ActivityRuleset ruleset, bool justCreated)
    {
        // Each panel's load is wrapped so the exception names the failing panel; it still
        // propagates to the caller after the finally clears the busy status.
        try
        {
            Update_Busy_Status(true, "Loading...");
            Ruleset = ruleset;
            JustCreated = justCreated;
            Title = "Activity Type - Edit '" + ruleset.D + "'";

            WorkflowVM = new Workflow_VM();
            WorkflowVM.Init(Ruleset.B);
            WorkflowControl?.Init(WorkflowVM);

            try
            {
                if (PropertiesControl is not null)
                    await PropertiesControl.InitAsync(Ruleset);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising properties panel.", ex);
            }

            try
            {
                // Matches relations by the ruleset id as idP. Only the first match's idC is loaded
                // and any others are ignored. A non-template object makes the cast throw, which is
                // rewrapped as the template error.
                var actTemplRel = new Telbevex.Base.Rel.Rel_ActivityRuleset_ActivityTemplate
                {
                    idP = Ruleset.id
                };
                var rels = await Tools.AE.GetRelMatchesAsync(actTemplRel);
                var templateRel = rels.FirstOrDefault();
                if (templateRel != null)
                {
                    var templateObj = await Tools.AE.GetObjAsync(templateRel.idC);
                    _template = (ActivityTemplate)templateObj;
                }

                if (TemplateDesignerControl is not null && _template is not null)
                    await TemplateDesignerControl.InitAsync(_template);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising template.", ex);
            }

            try
            {
                if (WorldObjectOptionsControl is not null)
                    await WorldObjectOptionsControl.InitAsync(Ruleset);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising dad options panel.", ex);
            }

            try
            {
                if (TeamsControl is not null)
                    await TeamsControl.InitAsync(Ruleset, justCreated);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising teams panel.", ex);
            }

            try
            {
                if (EvmsControl != null)
                    await EvmsControl.InitAsync(Ruleset);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initialising EVMS panel.", ex);
            }

            // A ruleset with id 0 or below is skipped here, so its history list is not loaded.
            if (ruleset != null && ruleset.id > 0 && HistoryListView != null)
                await HistoryListView.InitAsync(ruleset, showImagePreview: false);

            // Initialize change tracker with original values to detect changes
            _changeTracker = new RulesetChangeTracker(this);
            // Taken after every panel has loaded, so the baseline is what the panels show once
            // loading is done.
            _changeTracker.CaptureOriginalState();

            Initialised = true;
            // Must follow setting Initialised, since RefreshUI returns early until then.
            RefreshUI();

            // On creation, bring the Teams panel into view.
            if (justCreated)
                TeamsControl?.BringIntoView();
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }

    #endregion
    #region Refresh UI / Validation

    public void RefreshUI()
    {
        if (!Initialised || WorkflowVM == null) 
            return;

        var category = WorkflowVM.SelectedCategory;
        PropertiesControl?.RefreshUI(category); 
        WorldObjectOptionsControl?.RefreshUI(category); 
        // The Teams panel is told only whether the category is AdHoc, not which category it is.
        TeamsControl?.RefreshUI(category == ActivityRuleset.Category.AdHoc);

        AppliesToTabVisibility = category == ActivityRuleset.Category.AdHoc 
            ? Visibility.Collapsed 
            : Visibility.Visible;

        // For example, an invalid properties panel plus duplicate section names give two messages
        // joined by two spaces, and finishing is disabled.
        var errors = new List<string>();
        if (TemplateDesignerControl?.DesignNotLoaded ?? false)
            errors.Add("The design could not be loaded. Close and try again.");
        
        // A missing properties panel counts as valid.
        if (!(PropertiesControl?.IsValid ?? true))
            errors.Add("Name and verb are required.");

        if (TemplateDesignerControl?.HasDuplicateSectionNames() ?? false)
            errors.Add("Template section names must be unique.");
        
        IsFinishEnabled = errors.Count == 0;
        HasValidationErrors = errors.Count > 0;
        ValidationMessage = string.Join("  ", errors);
    }

    #endregion
    // While true, a further preview request is ignored. Released a few seconds
    // after the preview finishes.
    private bool _isPreviewCooldown = false;

    #region Save Pipeline

    /// <summary>
    /// Checks if there are unsaved changes by comparing current values to original values.
    /// </summary>
    public bool HasUnsavedChanges()
    {
        // Before InitAsync has created the tracker, this reports no changes.
        return _changeTracker?.HasChanges() ?? false;
    }

    public async Task<bool> SaveAsync()
    {
        // Checked before anything else, so nothing is written when the design failed to load.
        if (TemplateDesignerControl?.DesignNotLoaded ?? false)
        {
            Display.Notify("Activity Type", "The design was not loaded, "
                + "so nothing on the Design tab was saved. Close and try again.", 
                Display2.Category.Error);
            return false;
        }

        // Assumes InitAsync has completed. The literal text is the tracker's no-change result; a
        // just-created ruleset still goes on to save without changes.
        string changeDescription = _changeTracker!.BuildChangeDescription();
        if (!(JustCreated) && changeDescription == "No changes detected")
        {
            Display.Notify("Activity Type", "No changes to save.", Display2.Category.Error);
            return false;
        }

        UserDrivenEvent.Category eventCategory = JustCreated ? UserDrivenEvent.Category.ActivityRulesetCreated : UserDrivenEvent.Category.ActivityRulesetEdited;

        var changes = _changeTracker.CollectChangeList();
        // Guarantees the summary has at least one entry by falling back to the overall
        // description.
        if (changes.Count == 0)
            changes.Add(new SaveChange(changeDescription, SaveChangeKind.Changed));

        // Stays an empty map when there is no designer, so the summary reports no losses.
        IReadOnlyDictionary<int, CapturedLoss> losses = new Dictionary<int, CapturedLoss>();
        if (TemplateDesignerControl != null)
        {
            try
            {
                Update_Busy_Status(true, "Checking what the save would delete...");
                losses = await TemplateDesignerControl.AssessLossAsync();
            }
            finally 
            {
                Update_Busy_Status(false, "");
            }
        }
        
        var summary = Telbevex.Base.Business.TypeDesignerText.Summarise(changes, losses);

        var changeConfigWindow = new ChangeConfigWindow();
        changeConfigWindow.Init();

        // Reset before the dialog opens, so only a completed PerformSaveAsync inside the callback
        // makes this true; cancelling, closing or a thrown exception leaves it false.
        SaveConfirmed = false;
        var confirmVM = new ConfigConfirm_VM(
            eventCategory,
            Ruleset!.id,
            changeDescription,
            async (comments, fileAdditions) =>
            {
                var saved = await PerformSaveAsync(comments, fileAdditions);
                SaveConfirmed = saved;
                return SaveConfirmed;
            },
            logEventOnSave: true);
        confirmVM.UseSummary(summary, Ruleset.D);

        changeConfigWindow.csc.DataContext = confirmVM;

        changeConfigWindow.csc.OkEvent += (s, e) => changeConfigWindow.Close();
        changeConfigWindow.csc.CancelledEvent += (s, e) => changeConfigWindow.Close();

        // The result is whatever the callback has set by the time Show returns.
        ModalDialog.Show(changeConfigWindow);

        return SaveConfirmed;
    }

    private async Task<bool> PerformSaveAsync(string? userComments, List<FileAddition> fileAdditions)
    {
        try
        {
            Update_Busy_Status(true, "Updating existing Activity Type...");

            // The properties result is saved first, and the world-object update is called on the
            // left of ||, so it always runs. For example, true from properties and false from
            // world objects gives true.
            NeedsRulesetRun = await PropertiesControl!.UpdateRulesetAsync(Ruleset!);
            bool woNeedsRulesetRun = NeedsRulesetRun;

            NeedsRulesetRun = await WorldObjectOptionsControl!.UpdateRulesetAsync(Ruleset!) || woNeedsRulesetRun;

            if (TemplateDesignerControl != null)
                await TemplateDesignerControl.SaveAsync();

            // Teams are only written when their panel is visible. The sign-off comparison must run
            // before CaptureOriginalState resets the baseline, and |= keeps the flag true across
            // later saves.
            if (TeamsControl?.Visibility == Visibility.Visible)
            {
                OfferSignoffSync |= !JustCreated && _changeTracker!.SignoffTeamsChanged();
                await TeamsControl.UpdateRulesetAsync(Ruleset!);
            }

            if (EvmsControl != null)
                await EvmsControl.UpdateRulesetAsync(Ruleset!);

            // Reloads the history list after the save.
            if (Ruleset != null && Ruleset.id > 0 && HistoryListView != null)
                await HistoryListView.InitAsync(Ruleset, showImagePreview: false);

            // Re-baselines so the next save compares against what was just saved.
            _changeTracker!.CaptureOriginalState();
            return true;
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }

    #endregion
    #region Preview

    public async Task GeneratePreviewAsync()
    {
        // A request made while the flag is set returns at once, without queuing.
        if (_isPreviewCooldown)
            return;

        try
        {
            _isPreviewCooldown = true;
            Update_Busy_Status(true, "Generating PDF preview...");

            // The unsaved name in the text box wins, then the ruleset's D, then a fixed default.
            var name = PropertiesControl?.txtRulesetName?.Text
                ?? Ruleset!.D ?? "Activity Type";
            var category = WorkflowVM?.SelectedCategory ?? Ruleset!.B;

            List<Telbevex.Base.Objects.DataAtt> atts = new();
            if (TemplateDesignerControl?.vm_template != null)
            {
                // Called before TemplateAtts is read.
                TemplateDesignerControl.UpdateAllAttributes();
                atts = TemplateDesignerControl.vm_template.template.TemplateAtts 
                    ?? new();
            }

            var execTeams = TeamsControl?.vm_execTeam?.items?.ToList() ?? new();
            var signoffTeams = TeamsControl?.vm_signoffTeams?.items?.ToList() ?? new();

            // A missing ruleset is passed as id 0.
            var exporter = new RulesetPreviewExporter(name, category, atts, execTeams, signoffTeams, Ruleset?.id ?? 0);
            await exporter.GenerateAsync();

            Update_Busy_Status(true, "Opening PDF...");
            // Keeps the "Opening PDF..." status visible for three seconds after generation.
            await Task.Delay(3000);
        }
        finally
        {
            Update_Busy_Status(false, "");
            // Posted to the UI context so the flag is cleared on the thread that reads it. After a
            // successful run, the next preview is blocked for at least about six seconds in total;
            // after a failure, for about three.
            _ = Task.Delay(3000).ContinueWith(_ => _isPreviewCooldown = false, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    #endregion
}
