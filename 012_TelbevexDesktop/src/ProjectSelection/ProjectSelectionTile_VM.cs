/*
 * Backs one tile in the project selection view and opens the tile's project when it is picked. The
 * constructor fills the headers from the client, asset and project. It sets the visible, enabled
 * and demo flags from a rule on the project's state, and adds one row view model for each
 * team-user entry of that project. ProjectSelection_Selected runs a fixed sequence: show the
 * loading overlay, point the existing Telbevex pipe at the project, load the resolved team-user
 * row, build and sign in a new activity exchange pipe, and optionally sign in an external data
 * pipe with one retry. It then remembers the choice and hands the row to the main window. Each
 * step reads values that earlier steps put into the GeneralContext pipes or into captu, so the
 * order cannot change.
 */
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;


namespace Telbevex.Desktop.ProjectSelection
{
    public class ProjectSelectionTile_VM : Base_VM
    {
        /// <summary>
        /// Project given to the constructor; ProjectId and every row view model read from it.
        /// </summary>
        Project _loadedProject;

        #region Properties

        public string Header1 { get; set; }
        public string Header2 { get; set; }
        public string Header3 { get; set; }

        public bool IsDemo { get; set; }

        /// <summary>
        /// Like the other notifying flags, the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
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
        /// Both pipeline status view models are created fresh in the constructor; nothing else in
        /// this class reads or updates them.
        /// </summary>
        public PipelineStatus_VM pipeStatusAE_VM { get; private set; }
        public PipelineStatus_VM pipeStatusDAD_VM { get; private set; }


        public ObservableCollection<ProjectSelectionTileRow_VM> Rows { get; set; }
        /// <summary>
        /// Falls back to 0 when no project is held.
        /// </summary>
        public int ProjectId => _loadedProject?.id ?? 0;

        public int ClientId { get; private set; }

        /// <summary>
        /// For a project with id 42 this yields "ProjectTile.Project.42".
        /// </summary>
        public string RailAutomationId => $"ProjectTile.Project.{ProjectId}";

        bool _ShowClient = true;
        public bool ShowClient
        {
            get => _ShowClient;
            set
            {
                if (value != _ShowClient)
                {
                    _ShowClient = value;
                    RaisePropertyChanged(nameof(ShowClient));
                }
            }
        }


        bool _IsFocused;
        public bool IsFocused
        {
            get => _IsFocused;
            set
            {
                if (value != _IsFocused)
                {
                    _IsFocused = value;
                    RaisePropertyChanged(nameof(IsFocused));
                }
            }
        }

        /// <summary>
        /// MetaText depends on this flag, so a change also raises MetaText.
        /// </summary>
        bool _IsLastOpened;
        public bool IsLastOpened
        {
            get => _IsLastOpened;
            set
            {
                if (value != _IsLastOpened)
                {
                    _IsLastOpened = value;
                    RaisePropertyChanged(nameof(IsLastOpened));
                    RaisePropertyChanged(nameof(MetaText));
                }
            }
        }

        /// <summary>
        /// Setting this raises no notification. MetaText is re-announced only when IsLastOpened
        /// changes, so assign this row before flipping IsLastOpened if the caption should show it.
        /// </summary>
        public ProjectSelectionTileRow_VM LastOpenedRow { get; set; }

        /// <summary>
        /// Sum of access requests across all rows.
        /// </summary>
        public int AccessRequestsTotal => Rows?.Sum(r => r.AccessRequests) ?? 0;

        /// <summary>
        /// Derived caption text: the last-opened row's state (only when this is the last-opened project)
        /// plus pending access requests.
        /// </summary>
        public string MetaText => Base.ViewModels.ProjectSelection.ProjectSelectionRules
            .MetaText(IsLastOpened ? LastOpenedRow?.GoButtonContent : null, AccessRequestsTotal);
        #endregion


        /// <summary>
        /// client, asset, project and captus are dereferenced directly, so none may be null.
        /// </summary>
        public ProjectSelectionTile_VM(Client client, Asset asset, Project project, List<ClientAssetProjectTeamUser> captus)
        {
            pipeStatusAE_VM = new PipelineStatus_VM();
            pipeStatusDAD_VM = new PipelineStatus_VM();

            Header1 = client.D;
            Header2 = asset.D;
            Header3 = project.D;
            ClientId = client.id;
            _loadedProject = project;

            #region Set visibility

            (bool, bool, bool) e = Telbevex.Base.ViewModels.ProjectSelection.ProjectSelectionRules.ForState(project.B);
            // ForState returns an unnamed three-value tuple that is read by position: visible,
            // enabled, demo.
            bool isTileVisible = e.Item1;
            bool isTileEnabled = e.Item2;
            bool isTileDemo = e.Item3;



            // Assign values to view model properties
            this.IsVisible = isTileVisible;
            this.IsEnabled = isTileEnabled;
            this.IsDemo = isTileDemo;

            #endregion


            Rows = new ObservableCollection<ProjectSelectionTileRow_VM>();
            // Only entries whose project id matches this tile become rows; an entry with a null
            // project throws here. Each row gets a back-reference to this tile.
            foreach (var captu in captus.Where(item => item.project.id == project.id))
            {
                Rows.Add(new ProjectSelectionTileRow_VM(this, _loadedProject, captu));
            }
        }



        /// <summary>
        /// Disables the tile and shows progress for the whole run. Any failure hides the overlay
        /// and is rethrown to the caller. The finally block restores progress and the enabled state
        /// in both cases. A null team becomes id 0.
        /// </summary>
        public async Task ProjectSelection_Selected(Rel_Parent_User parent_user, ClientAssetProject cap, Team teamTelbevex)
        {
            int teamTelbevex_id = teamTelbevex?.id ?? 0;
            ProgressVisibility = Visibility.Visible;
            this.IsEnabled = false;

            ClientAssetProjectTeamUser captu;
            try
            {
                // Overlay problems are swallowed so they cannot block the load. The empty
                // InvokeAsync at Background priority yields to the dispatcher so the overlay can
                // render before the long work starts.
                try
                {
                    (Application.Current?.MainWindow as MainDesktopWindow)?.ShowProjectLoadingOverlay("Connecting to project…");
                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                }

                // Without this pipe nothing below can be pointed at the project, so the method
                // fails fast.
                var pipeTelbevex = GeneralContext.pipeTelbevexNew;
                if (pipeTelbevex == null)
                {
                    throw new InvalidOperationException("pipeTelbevexNew not constructed at project-pick time — check sign-in logs for [pipeTelbevexNew] errors.");
                }
                // Set before the Captu load runs, using the picked cap and team.
                pipeTelbevex.proj_id = cap.project.id;
                pipeTelbevex.teamTelbevex_id = teamTelbevex_id;

                // AppStartup/Captu returns the row resolved for the selected project; the VM reads captu.team.
                var result = await GeneralContext.Tools.Execute(
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.LoadCaptuTool(),
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.CaptuInput());

                // A failed tool result becomes an exception carrying its user message, or "no
                // detail" when there is none.
                if (!result.Success)
                {
                    throw new Exception(
                        $"AppStartup/Captu failed: {result.UserMessage ?? "no detail"}");
                }

                var captuResult = result.Value;

                // A null projection means no row was resolved, which is reported as its own error.
                var maybeCaptu = Telbevex.L4.Toolbox.Shims.CaptuProjections.ToLegacyCaptu(captuResult);
                if (maybeCaptu is null)
                {
                    throw new InvalidOperationException("AppStartup/Captu returned no result — the selected project may have been deleted or your access withdrawn.");
                }
                captu = maybeCaptu;

                // Replaces any previous activity exchange pipe with one built from the resolved
                // project's connection info, user, project id and team id.
                GeneralContext.pipeAENew = new Telbevex.Api.ActivityExchange.Session.PipelineActivityExchange(
                DbTarget.V6,
                    Telbevex.Api.ActivityExchange.Session.PipelineBase.AuthMethods.AzureB2CWithMSAL,
                    Telbevex.Api.ActivityExchange.Session.PipelineBase.ConnMethods.API,
                    Properties.Settings.Default.IsAdditionalLoggingEnabled,
                    captu.project.dbInfoActivityExchange,
                    captu.user,
                    captu.project?.id,
                    captu.team?.id,
                    Telbevex.MSALInterop.Auth.AppContext.DesktopClient_AE);

               // SystemAtts[3] holds the override; it is used only when it is longer than four
               // characters, so "abcd" is ignored and "abcde" is applied.
               string customer_api = captu.project.SystemAtts[3].DataRec.v.ToString();

                if (customer_api != null && customer_api.Length > 4)
                {
                    GeneralContext.pipeAENew.AuthApi = customer_api;
                    GeneralContext.pipeAENew.AuthApiCaption = $"{customer_api} (custom)";
                }
                var auth_ae = new Telbevex.WpfInterop.WpfAuth(
                    GeneralContext.pipeAENew.MSALAppContext,
                    GeneralContext.pipeAENew.MSALcache_dir,
                    GeneralContext.pipeAENew.IsAdditionalLoggingEnabled);
                // Sign-in runs on the thread pool to keep the UI thread free. A pipe that ends up
                // not signed in aborts the whole selection.
                await Task.Run(() => GeneralContext.pipeAENew.Step1to4_SignIn(auth_ae));
                if (!GeneralContext.pipeAENew.IsSignedIn)
                {
                    throw new Exception("[ProjectSelectionTile_VM] pipeAENew sign-in returned IsSignedIn=false — cannot continue without an AE pipe.");
                }
                // Keep pipeTelbevexNew's project pointer aligned with the selected project.
                if (GeneralContext.pipeTelbevexNew != null)
                {
                    // Realigned to the resolved captu values, which may differ from the cap and
                    // team passed in; a missing team gives 0.
                    GeneralContext.pipeTelbevexNew.proj_id = captu.project?.id ?? 0;
                    GeneralContext.pipeTelbevexNew.teamTelbevex_id = captu.team?.id ?? 0;
                }

                // Sign in to the external data source; the target depends on the project's data source category.
                GeneralContext.pipeWorld = null;
                // pipeWorld is cleared just above, so a skipped or failed sign-in leaves it null
                // rather than leaving the previous project's pipe.
                DbConnInfo? worldNow = captu.project.dbInfoWorld;
                // DAD_v13 or Kedge selects the V3Dad target and DAD_v14 selects V6Dad. Any other
                // category, or no connection info, skips the external sign-in entirely.
                bool dadIsV3 = worldNow?.B is DbConnInfo.Category.DAD_v13 or DbConnInfo.Category.Kedge;
                bool dadIsV6 = worldNow?.B is DbConnInfo.Category.DAD_v14;

                if (dadIsV3 | dadIsV6) {
                    string? worldSignInError = null;
                    // At most two attempts. Trace: attempt 0 fails, waits 1500 ms, then ++ makes 1
                    // < 2 so it retries; attempt 1 fails and ++ makes 2, which ends the loop. A
                    // successful sign-in breaks out early.
                    int worldAttemptMax = 2;
                    int worldAttempt = 0;
                    do {
                        try
                        {
                            GeneralContext.pipeWorld = new Telbevex.Api.ActivityExchange.Session.PipelineActivityExchange(
                                dadIsV3 ? DbTarget.V3Dad : DbTarget.V6Dad,
                                Telbevex.Api.ActivityExchange.Session.PipelineBase.AuthMethods.AzureB2CWithMSAL,
                                Telbevex.Api.ActivityExchange.Session.PipelineBase.ConnMethods.API,
                                Properties.Settings.Default.IsAdditionalLoggingEnabled,
                                captu.project.dbInfoWorld,
                                captu.user,
                                captu.project?.id,
                                captu.team?.id,
                                Telbevex.MSALInterop.Auth.AppContext.DesktopClient_AE);

                            // Customer-specific API override for the external data source (SystemAtt id=4).
                            string dad_customer_api = captu.project.SystemAtts[4].DataRec.v.ToString();
                            // Same override rule as the activity exchange pipe, read from
                            // SystemAtts[4].
                            if (dad_customer_api != null && dad_customer_api.Length > 4)
                            {
                                GeneralContext.pipeWorld.AuthApi = dad_customer_api;
                                GeneralContext.pipeWorld.AuthApiCaption = $"{dad_customer_api} (custom — unified dad)";
                            }

                            var auth_world = new Telbevex.WpfInterop.WpfAuth(
                                GeneralContext.pipeWorld.MSALAppContext,
                                GeneralContext.pipeWorld.MSALcache_dir,
                                GeneralContext.pipeWorld.IsAdditionalLoggingEnabled);
                            await Task.Run(() => GeneralContext.pipeWorld.Step1to4_SignIn(auth_world));

                            if (GeneralContext.pipeWorld.IsSignedIn)
                            {
                                worldSignInError = null;
                                break;
                            }
                            worldSignInError = "sign-in returned not-signed-in";
                            // A pipe that is not signed in is dropped, so later code sees null
                            // instead of a half-connected pipe.
                            GeneralContext.pipeWorld = null;
                        }
                        catch (Exception signInEx)
                        {
                            worldSignInError = signInEx.Message;
                            GeneralContext.pipeWorld = null;
                        }

                        if (worldAttempt == 0) {
                            // Small breather before the retry.
                            await Task.Delay(1500);
                        }
                    } while (++worldAttempt < worldAttemptMax);
                    // External failure is only reported, not thrown; the project still opens
                    // without the external source.
                    if (worldSignInError != null) {
                        Globals.Display.Notify_Error(
                                $"The external data connection could not be established — external object search, document links and World tabs will be unavailable this session. Reopen the project to retry. ({worldSignInError})",
                                new Exception(worldSignInError));
                    }
                    worldSignInError = null;
                }

                // Saved only after the connections succeed, using the picked cap ids and
                // teamTelbevex_id, not captu's values.
                ProjectSelectionMemory.Save(cap.project.id, teamTelbevex_id, cap.client.id);
                // The main window is cast without a null check, so it must be a MainDesktopWindow
                // here.
                await ((App.Current.MainWindow as MainDesktopWindow).ProjectSelection_Selected(parent_user, captu));
            }
            catch (Exception)
            {
                // Hide the overlay before rethrowing, otherwise the spinner stays on the viewport.
                try { (Application.Current?.MainWindow as MainDesktopWindow)?.HideProjectLoadingOverlay(); } catch { }
                // A bare throw keeps the original stack trace. On success the overlay is not
                // hidden in this method.
                throw;
            }

            finally
            {
                // Runs after both success and failure, re-enabling the tile that was disabled at
                // the start.
                ProgressVisibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
        }
    }
}
