/*
 * View-model for the main toolbar: it turns the signed-in user, the current client, asset and
 * project scope, the role and the live session pipelines into bindable captions, visibilities and
 * connection flags. ReInit_CAP_Has_Changed is the entry point when the scope changes; it sets the
 * caption, awaits RefreshToolbar, then starts the switch-team list load without awaiting it.
 * RefreshToolbar first resets every visibility and indicator to off and then turns on only what
 * the auth state and role allow. The working-pill properties are computed from the shared
 * change-set job monitor and are re-raised through a weak event subscription whenever it changes.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ProjectSelection;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Features;
using Telbevex.Desktop.Interop;
using Telbevex.Desktop.ProjectSelection;
using Telbevex.Desktop.RaiseActivityTab;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Telbevex.Desktop.MainInterface
{
    public class MainDesktopToolbar3_VM : Base_VM
    {
        private string _AuthenticatedText;
        private string _AuthenticatedTooltip;
        private string _ClientAssetProjectText;
        private Visibility _ClientAssetProjectVisible;
        private string _RoleText;
        private Visibility _LeftComboVisibility;
        private Visibility _ShowingActivitiesComboVisibility;
        private bool _SignOutEnabled;
        private Visibility _SignOutVisibility;
        private Visibility _ShowingDeletedVisibility;
        private Visibility _ConfigureVisibility;
        private string _ProjectTeamCaption;            // Application Scope : My Project: / My Team
        /// <summary>
        /// Starts as "Not connected", and RefreshToolbar resets it to the same text before
        /// recomputing it.
        /// </summary>
        private string _ConnectionSummary = "Not connected";
        private bool _indicator_Telbevex_ADO;
        private bool _indicator_Telbevex_API;
        private bool _indicator_AE_ADO;
        private bool _indicator_AE_API;
        private bool _indicator_DAD_ADO;
        private bool _indicator_DAD_API;
        private bool _IsOpsAndMaintMode;
        private Visibility _IsVisible;
        private bool _IsWorkingFlyoutOpen;
        private Visibility _RaiseButtonVisibility = Visibility.Collapsed;

        /// <summary>
        /// Everything that depends on scope starts collapsed; only RefreshToolbar later makes parts
        /// visible.
        /// </summary>
        public MainDesktopToolbar3_VM()
        {
            ClientAssetProjectVisible = Visibility.Collapsed;
            ConfigureVisibility = Visibility.Collapsed;
            LeftComboVisibility = Visibility.Collapsed;
            ShowingActivitiesComboVisibility = Visibility.Collapsed;
            RaiseButtonVisibility = Visibility.Collapsed;
            // Computed once here; the auto-property raises no change notification, so bindings see
            // only this value.
            DesktopVersion = GetPublishedVersion();
            OpenRaiseDialogCommand = new DelegateCommand(OnOpenRaiseDialog);
            // A weak subscription lets this view-model be collected while the application-wide
            // monitor lives on; a plain += would keep it reachable from App.ChangeSetJobs.
            WeakEventManager<ChangeSetJobMonitor, EventArgs>.AddHandler(App.ChangeSetJobs, nameof(ChangeSetJobMonitor.Changed), OnChangeSetJobsChanged);
        }

        /// <summary>
        /// Most setters here raise PropertyChanged on every assignment, even an unchanged value;
        /// only IsOpsAndMaintMode, IsVisible, SwitchTeamVisibility and IsWorkingFlyoutOpen compare
        /// first.
        /// </summary>
        public string AuthenticatedText
        {
            get { return _AuthenticatedText; }
            set
            {
                _AuthenticatedText = value;
                RaisePropertyChanged(nameof(AuthenticatedText));
            }
        }

        public string AuthenticatedTooltip
        {
            get { return _AuthenticatedTooltip; }
            set
            {
                _AuthenticatedTooltip = value;
                RaisePropertyChanged(nameof(AuthenticatedTooltip));
            }
        }

        public string DesktopVersion { get; set; }
        public string ClientAssetProjectText
        {
            get { return _ClientAssetProjectText; }
            set
            {
                _ClientAssetProjectText = value;
                RaisePropertyChanged(nameof(ClientAssetProjectText));
            }
        } 
        public Visibility ClientAssetProjectVisible
        {
            get { return _ClientAssetProjectVisible; }
            set
            {
                _ClientAssetProjectVisible = value;
                RaisePropertyChanged(nameof(ClientAssetProjectVisible));
            }
        }

        public string RoleText
        {
            get { return _RoleText; }
            set
            {
                _RoleText = value;
                RaisePropertyChanged(nameof(RoleText));
            }
        }
        public Visibility LeftComboVisibility
        {
            get { return _LeftComboVisibility; }
            set {
                _LeftComboVisibility = value;
                RaisePropertyChanged(nameof(LeftComboVisibility));
            }
        } 
        public Visibility ShowingActivitiesComboVisibility
        {
            get { return _ShowingActivitiesComboVisibility; }
            set {
                _ShowingActivitiesComboVisibility = value;
                RaisePropertyChanged(nameof(ShowingActivitiesComboVisibility));
            }
        } 
        public bool SignOutEnabled
        {
            get { return _SignOutEnabled; }
            set {
                _SignOutEnabled = value;
                RaisePropertyChanged(nameof(SignOutEnabled));
            }
        } 
        public Visibility SignOutVisibility
        {
            get { return _SignOutVisibility; }
            set {
                _SignOutVisibility = value;
                RaisePropertyChanged(nameof(SignOutVisibility));
            }
        } 
        public Visibility ShowingDeletedVisibility
        {
            get { return _ShowingDeletedVisibility; }
            set {
                _ShowingDeletedVisibility = value;
                RaisePropertyChanged(nameof(ShowingDeletedVisibility));
            }
        } 
        /// <summary>
        /// Plain auto-property with no change notification, unlike its neighbours; RefreshToolbar
        /// assigns it per access branch.
        /// </summary>
        public string ConfigureToolTip { get; set; }
        public Visibility ConfigureVisibility
        {
            get { return _ConfigureVisibility; }
            set {
                _ConfigureVisibility = value;
                RaisePropertyChanged(nameof(ConfigureVisibility));
            }
        }

        private string GetPublishedVersion()
        {
            string result;
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            result = $"Build {v.Build}";
            return result;
        }

        public string ProjectTeamCaption
        {
            get { return _ProjectTeamCaption; }
            set {
                _ProjectTeamCaption = value;
                RaisePropertyChanged(nameof(ProjectTeamCaption));
            }
        }

        public bool Indicator_Telbevex_ADO
        {
            get { return _indicator_Telbevex_ADO; }
            set
            {
                _indicator_Telbevex_ADO = value;
                RaisePropertyChanged(nameof(Indicator_Telbevex_ADO));
            }
        }
        public bool Indicator_Telbevex_API
        {
            get { return _indicator_Telbevex_API; }
            set
            {
                _indicator_Telbevex_API = value;
                RaisePropertyChanged(nameof(Indicator_Telbevex_API));
            }
        }
        public bool Indicator_AE_ADO
        {
            get { return _indicator_AE_ADO; }
            set
            {
                _indicator_AE_ADO = value;
                RaisePropertyChanged(nameof(Indicator_AE_ADO));
            }
        }
        public bool Indicator_AE_API
        {
            get { return _indicator_AE_API; }
            set
            {
                _indicator_AE_API = value;
                RaisePropertyChanged(nameof(Indicator_AE_API));
            }
        }
        public bool Indicator_DAD_ADO
        {
            get { return _indicator_DAD_ADO; }
            set
            {
                _indicator_DAD_ADO = value;
                RaisePropertyChanged(nameof(Indicator_DAD_ADO));
            }
        }

        public bool Indicator_DAD_API
        {
            get { return _indicator_DAD_API; }
            set
            {
                _indicator_DAD_API = value;
                RaisePropertyChanged(nameof(Indicator_DAD_API));
            }
        }

        /// <summary>Plain-text summary of what is connected.</summary>
        public string ConnectionSummary
        {
            get { return _ConnectionSummary; }
            set
            {
                _ConnectionSummary = value;
                RaisePropertyChanged(nameof(ConnectionSummary));
            }
        }

        public bool IsOpsAndMaintMode
        {
            get { return _IsOpsAndMaintMode; }
            set
            {
                // Raises PropertyChanged only on an actual change; RefreshToolbar sets it from the
                // project's special flags.
                if (value != _IsOpsAndMaintMode)
                {
                    _IsOpsAndMaintMode = value;
                    RaisePropertyChanged(nameof(IsOpsAndMaintMode));
                }
            }
        }

        public Visibility IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (value != _IsVisible)
                {
                    _IsVisible = value;
                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// One entry in the front-page switch-team list: the partner team
        /// for the current project. Clicking it opens that team's activity
        /// view without going through the project picker.
        /// </summary>
        public sealed class SwitchTeamChoice_VM
        {
            /// <summary>
            /// Init-only members are fixed once the choice is created; the strings default to empty
            /// and Command stays null unless the initializer sets it.
            /// </summary>
            public string Text { get; init; } = "";
            public string ToolTip { get; init; } = "";
            public string AutomationId { get; init; } = "";
            public ICommand Command { get; init; }
        }

        /// <summary>
        /// Stays collapsed until a load produces at least one choice.
        /// </summary>
        private Visibility _SwitchTeamVisibility = Visibility.Collapsed;

        /// <summary>
        /// Teams you can switch to on the current project.
        /// Rebuilt by LoadSwitchTeamChoicesAsync() whenever the current
        /// project or team changes.
        /// </summary>
        public ObservableCollection<SwitchTeamChoice_VM> SwitchTeamChoices { get; } = new();

        public Visibility SwitchTeamVisibility
        {
            get { return _SwitchTeamVisibility; }
            set
            {
                if (value != _SwitchTeamVisibility)
                {
                    _SwitchTeamVisibility = value;
                    RaisePropertyChanged(nameof(SwitchTeamVisibility));
                }
            }
        }

        /// <summary>
        /// Rebuilds the front-page switch-team list for the current project,
        /// called whenever the current project/team changes
        /// (ReInit_CAP_Has_Changed). It reuses the project-selection
        /// rules (ProjectSelectionRules.SwitchTeamChoices) so it agrees with
        /// the project-selection window for the same project.
        /// Failures degrade to hidden, not a crash.
        /// </summary>
        private async Task LoadSwitchTeamChoicesAsync()
        {
            // Clearing and hiding first means any early return below leaves no entries from the
            // previous project on show.
            this.SwitchTeamChoices.Clear();
            this.SwitchTeamVisibility = Visibility.Collapsed;
            try
            {
                AppScopeContainer scope = App.CurrentScopeContainer;
                // With no current project the list stays empty and hidden.
                if (scope?.captu?.project == null)
                    return;
                int projectId = scope.captu.project.id;
                // A scope without a team passes 0 as the current team id.
                int currentTeamId = scope.captu.team?.id ?? 0;

                var load = await GeneralContext.Tools.Execute(new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.ProjectSelectionTool(), new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.ProjectSelectionInput());
                // The scope is captured before the await. If the user moved to another scope while
                // the tool ran, the result belongs to the old scope and is dropped, as is a failed
                // load.
                if (!load.Success || App.CurrentScopeContainer != scope)
                    return;
                var list = TelbevexCompositeShim.ToLegacyProjectSelection(load.Value);

                // In demo mode only projects that DemoMode.ShouldList accepts take part.
                if (DemoMode.IsActive)
                    list = list.Where(x => DemoMode.ShouldList(x.project)).ToList();

                var memberships = list.Select(ProjectSelectionWindow.ToMembership);
                // The rules are built from every membership with no last selection, then narrowed
                // by this project id and the current team id.
                var choices = ProjectSelectionRules.SwitchTeamChoices(
                    ProjectSelectionRules.Build(memberships, LastSelection.None, true), projectId, currentTeamId);
                if (choices.Count == 0)
                    return;

                // Reuse the project-selection tile's own row view-models so
                // the outcome matches choosing the team in that window.
                var sample = list.First(x => x.project?.id == projectId);
                var tile = new Desktop.ProjectSelection.ProjectSelectionTile_VM(sample.client, sample.asset, sample.project, list);
                foreach (var choice in choices)
                {
                    // A choice with no matching tile row is skipped, so every added entry has a
                    // command.
                    var row = tile.Rows.FirstOrDefault(x => x.TeamId == choice.TeamId);
                    if (row == null)
                        continue;
                    this.SwitchTeamChoices.Add(new SwitchTeamChoice_VM
                    {
                        Text = choice.NameWithRole,
                        ToolTip = $"Open {choice.Name} on this project",
                        AutomationId = $"Toolbar.SwitchTeam.{projectId}.{choice.TeamId}",
                        Command = new DelegateCommand(() => OpenSwitchTeamChoiceAsync(row)),
                    });
                }
                // Can still end collapsed when every choice was skipped for lack of a row.
                this.SwitchTeamVisibility = SwitchTeamChoices.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                // Non-critical UI sugar — if we can't look it up, just hide it.
                this.SwitchTeamChoices.Clear();
                this.SwitchTeamVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Any exception from the row's go action becomes an error notification instead of escaping
        /// the unawaited command.
        /// </summary>
        private static async Task OpenSwitchTeamChoiceAsync(Desktop.ProjectSelection.ProjectSelectionTileRow_VM row)
        {
            try
            {
                await row.GoClicked();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }

        public async Task ReInit_CAP_Has_Changed(Dispatcher dispatcher)
        {
            // The A value of the returned object picks the caption: 601 gives "Project" and 607
            // gives "Team". Null gives "System", and any other value leaves the caption as it was.
            Obj proj_or_teamae = App.Proj_or_TeamAE(); // project or team
            if (proj_or_teamae == null)
            {
                this.ProjectTeamCaption = "System";
            }
            else if ((int)proj_or_teamae.A == 601)
            {
                this.ProjectTeamCaption = "Project";
            }
            else if ((int)proj_or_teamae.A == 607)
            {
                this.ProjectTeamCaption = "Team";
            }

            // Awaited before the switch-team load starts; RefreshToolbar's switch-team visibility
            // therefore uses the previous list until the load below replaces it.
            await RefreshToolbar(dispatcher, null);

            // Started without awaiting so the caller does not wait on the lookup; the method
            // catches its own exceptions and hides the list on failure.
            _ = LoadSwitchTeamChoicesAsync();
        }

        public virtual async Task RefreshToolbar(Dispatcher dispatcher, Exception authError)
        {
            // Everything is reset to hidden or off first, so each branch below only turns on what
            // applies. A path that returns early leaves the toolbar in this reset state.
            this.ConfigureVisibility = Visibility.Collapsed;
            this.LeftComboVisibility = Visibility.Collapsed;
            this.ShowingActivitiesComboVisibility = Visibility.Collapsed;
            this.ClientAssetProjectVisible = Visibility.Collapsed;
            this.SwitchTeamVisibility = Visibility.Collapsed;

            this.IsVisible = Visibility.Collapsed;
            this.RaiseButtonVisibility = Visibility.Collapsed;
            this.Indicator_Telbevex_ADO = false;
            this.Indicator_Telbevex_API = false;
            this.Indicator_AE_ADO = false;
            this.Indicator_AE_API = false;
            this.Indicator_DAD_ADO = false;
            this.Indicator_DAD_API = false;
            this.ConnectionSummary = "Not connected";
            // An auth error takes precedence over sign-in state: even with a signed-in user the
            // text reports the error and sign-out is hidden.
            if (authError != null)
            {
                this.AuthenticatedText = "Error connecting to ActivityExchange.";
                // Short messages are appended to the visible text, so "Timeout" gives "Error
                // connecting to ActivityExchange. Timeout". A message of 50 or more characters
                // appears only in the tooltip, which carries the full exception text.
                if (authError.Message.Length < 50)
                {
                    this.AuthenticatedText += " " + authError.Message;
                }
                this.AuthenticatedTooltip = authError.ToString();
                this.SignOutVisibility = Visibility.Collapsed;
            }
            else if (GeneralContext.userTelbevex == null)
            {
                this.AuthenticatedText = "Signed out.";
                this.AuthenticatedTooltip = "";
                this.SignOutVisibility = Visibility.Collapsed;
            }
            else
            {
                this.AuthenticatedText = "Signed in as " + GeneralContext.userTelbevex.D;
                this.AuthenticatedTooltip = "Connected to ActivityExchange.";
                // SignOutEnabled is set only here; the other branches hide the button but leave
                // this flag as it was.
                this.SignOutEnabled = true;
                this.SignOutVisibility = Visibility.Visible;

                RefreshConnectionIndicators();

                AppScopeContainer sapp = App.CurrentScopeContainer;
                if (sapp == null)
                    return; // happens on signout when this proc is called from EventClosed

                this.LeftComboVisibility = Visibility.Visible;
                this.ShowingDeletedVisibility = Visibility.Collapsed;
                this.ShowingActivitiesComboVisibility = Visibility.Visible;
                this.ClientAssetProjectVisible = Visibility.Visible;
                // The reset above hid the switch-team list, so its visibility is restored from
                // whatever list is loaded at this moment.
                this.SwitchTeamVisibility = SwitchTeamChoices.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                // Project access is checked before team access, so a role with both takes the
                // project branch. For a role with neither, both branches are skipped and the scope
                // and role texts keep their previous values.
                if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
                {
                    this.ClientAssetProjectText = $"{sapp.cap.client.D} - {sapp.cap.asset.D} - {sapp.cap.project.D}";
                    this.RoleText = sapp.parent_user.GetRoleDesc() ?? "";

                    this.ShowingDeletedVisibility = Visibility.Visible;
                    this.ConfigureToolTip = "Configure Project";
                    // Within project access, only PCA gets the configure button; other roles get
                    // the tooltip but the button stays collapsed.
                    if (sapp.role == TelbevexConstants.TelbevexRoles.PCA)
                    {
                        this.ConfigureVisibility = Visibility.Visible;
                    }
                    this.ShowingActivitiesComboVisibility = Visibility.Visible;
                }
                else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
                {
                    this.ClientAssetProjectText = $"{sapp.cap.client.D} - {sapp.cap.asset.D} - {sapp.cap.project.D}";
                    // The team name comes before the role description; for example, team "Alpha"
                    // and role "Lead" give "Alpha - Lead".
                    this.RoleText = sapp.teamAE.D + " - " + sapp.parent_user.GetRoleDesc();

                    this.ConfigureToolTip = "Configure Team";
                    if (sapp.role == TelbevexConstants.TelbevexRoles.TLA)
                    {
                        this.ConfigureVisibility = Visibility.Visible;
                    }
                    this.ShowingActivitiesComboVisibility = Visibility.Visible;
                }
                // special states such as OpsAndMaint add more stuff to be visible
                Project.SpecialProjectFlags flags = (Project.SpecialProjectFlags)App.CurrentScopeContainer.cap.project.C;
                IsOpsAndMaintMode = flags.HasFlag(Project.SpecialProjectFlags.IsOpsAndMaintenanceProject);
                RefreshConnectionIndicators();
                // The raise button shows only when the scope allows raising an activity; a null
                // scope counts as not allowed.
                RaiseButtonVisibility = (App.CurrentScopeContainer?.CanRaiseActivity ?? false) ? Visibility.Visible : Visibility.Collapsed;
                base.IsEnabled = true;   // this is a toolbar (never disabled) as opposed to a DataGrid
            }
        }

        /// <summary>
        /// Sets the connection indicators from the current session pipelines
        /// and updates the summary text.
        /// </summary>
        private void RefreshConnectionIndicators()
        {
            // Each pipeline is read once into a local, so the flags and the summary below come
            // from the same snapshot.
            var pipeTelbevex = GeneralContext.pipeTelbevexNew;
            var pipeAE = GeneralContext.pipeAENew;
            var pipeWorld = GeneralContext.pipeWorld;

            this.Indicator_Telbevex_API = pipeTelbevex != null;
            // With no pipeline the null-conditional yields null, which compares unequal to ADO, so
            // the flag is false.
            this.Indicator_Telbevex_ADO = pipeTelbevex?.ConnMethod == Api.ActivityExchange.Session.PipelineBase.ConnMethods.ADO;
            this.Indicator_AE_API = pipeAE != null;
            // The ADO indicators for AE and DAD are always false; only the Telbevex pipeline can
            // report ADO.
            this.Indicator_AE_ADO = false;
            this.Indicator_DAD_API = pipeWorld != null;
            this.Indicator_DAD_ADO = false;

            // The AE pipeline does not count toward the summary; only the Telbevex and world
            // pipelines do.
            bool anyConnected = pipeTelbevex != null || pipeWorld != null;
            // A Telbevex pipeline on ADO with no AE or world pipeline sets the Telbevex API and
            // ADO flags and reads "Connected". An AE pipeline alone sets only the AE API flag and
            // still reads "Not connected".
            this.ConnectionSummary = anyConnected ? "Connected" : "Not connected";
        }

        /// <summary>
        /// Re-raises the working-pill properties after a change-set job has
        /// started or finished, and closes the flyout once no job remains.
        /// </summary>
        private void OnChangeSetJobsChanged(object sender, EventArgs e)
        {
            // These properties are computed from the monitor and have no backing fields, so
            // bindings only refresh when they are raised here.
            RaisePropertyChanged(nameof(WorkingPillVisibility));
            RaisePropertyChanged(nameof(WorkingPillText));
            RaisePropertyChanged(nameof(WorkingPillSpinning));
            RaisePropertyChanged(nameof(WorkingPillFailed));
            // Going through the property also raises IsWorkingPillClickable, so the pill becomes
            // clickable again.
            if (App.ChangeSetJobs.Jobs.Count == 0)
                IsWorkingFlyoutOpen = false;
        }

        private void OnOpenRaiseDialog()
        {
            var win = new RaiseActivityWindow();
            ModalDialog.Show(win, null);
        }

        public Visibility RaiseButtonVisibility
        {
            get => _RaiseButtonVisibility;
            set
            {
                _RaiseButtonVisibility = value;
                RaisePropertyChanged(nameof(RaiseButtonVisibility));
            }
        }

        /// <summary>
        /// Created once in the constructor; the private setter keeps the bound command from being
        /// replaced.
        /// </summary>
        public ICommand OpenRaiseDialogCommand { get; private set; }

        /// <summary>The global in-flight change-set-job monitor
        /// (App.ChangeSetJobs) surfaced for binding.</summary>
        public Desktop.AppWorkflows.ChangeSetJobMonitor JobMonitor => App.ChangeSetJobs;

        /// <summary>Pill visibility.</summary>
        public Visibility WorkingPillVisibility
            => App.ChangeSetJobs.Jobs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>Pill label built from the running and failed job counts.</summary>
        public string WorkingPillText
            => Telbevex.Base.DataResults.SpreadsheetQuery.ChangeSetJobRules.PillText(
                App.ChangeSetJobs.RunningCount, App.ChangeSetJobs.FailedCount);

        /// <summary>Rotating spinner glyph visibility — only while a job is in flight.</summary>
        public bool WorkingPillSpinning => App.ChangeSetJobs.RunningCount > 0;

        /// <summary>A just-failed (nothing still in flight): visibly red, not green.</summary>
        public bool WorkingPillFailed
            => App.ChangeSetJobs.RunningCount == 0 && App.ChangeSetJobs.FailedCount > 0;

        /// <summary>
        /// Whether the working flyout is open.
        /// </summary>
        public bool IsWorkingFlyoutOpen
        {
            get => _IsWorkingFlyoutOpen;
            set
            {
                // Assigning the current value is ignored, so no notifications fire.
                if (_IsWorkingFlyoutOpen == value)
                    return;
                _IsWorkingFlyoutOpen = value;
                RaisePropertyChanged(nameof(IsWorkingFlyoutOpen));
                // IsWorkingPillClickable is derived from this field, so it must be raised here too
                // or the pill's enabled state would go stale.
                RaisePropertyChanged(nameof(IsWorkingPillClickable));
            }
        }

        /// <summary>The pill can only be toggled while its flyout is closed.</summary>
        public bool IsWorkingPillClickable => !_IsWorkingFlyoutOpen;
    }
}
