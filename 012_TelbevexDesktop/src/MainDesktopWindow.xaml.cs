using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.MainInterface.VersionIssues;
using Telbevex.Desktop.Features;
using Telbevex.Desktop.ProjectSelection;
using Telbevex.Desktop.Properties;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Telbevex.L4.Toolbox.Dad;
using System.Windows.Threading;
using Telbevex.Desktop.Interop;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Interaction logic for MainDesktopWindow.xaml
    /// </summary>
    public partial class MainDesktopWindow
    {
        /// <summary>
        /// Set once by the first Loaded event so that later Loaded events do not maximise the
        /// window again.
        /// </summary>
        private bool _initialised;
        private UserMenu _menu;
        /// <summary>
        /// Holds the last user id whose blocked sign-in was logged, so repeated refreshes for the
        /// same user log only once. Zero means nobody has been logged yet.
        /// </summary>
        private int _blockedSignInLoggedForUserId;

        #region ctor

        public MainDesktopWindow()
        {
            InitializeComponent();
            SetupEnvChip();
        }

        /// <summary>
        /// Show the environment chip top-right. Purely informational — no
        /// settings exposure, no editing.
        /// </summary>
        private void SetupEnvChip()
        {
            // In demo mode the chip reads DEMO and uses the demo colour. Otherwise it stays
            // collapsed, as the XAML declares it.
            if (DemoMode.IsActive)
            {
                debugEnvChipText.Text = "DEMO";
                debugEnvChip.Background = new System.Windows.Media.SolidColorBrush(DemoMode.Color);
                debugEnvChip.ToolTip = "Demo mode — only v2 demo projects are offered";
                debugEnvChip.Visibility = Visibility.Visible;
                return;
            }

        }

        /// <summary>
        /// This is async void because it overrides a framework hook. Exceptions thrown by
        /// SwitchConfig therefore escape to the dispatcher, and only the SignIn call below is
        /// guarded.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Loaded += OnMainDesktopWindow_Loaded;

            _menu = new UserMenu();
            btnMenu.Click += OnBtnMenu_Click;
            btnSignIn_ActiveDirectory.Click += OnBtnSignIn_Click;
            btnSignIn_Azure.Click += OnBtnSignIn_Click;
            btnSignIn_SQL.Click += OnBtnSignIn_Click;
            txtPass.PreviewKeyUp += OnTxtPass_PreviewKeyUp;
            txtPass.PasswordChanged += OnTxtPass_PasswordChanged;

            Globals.Display = new Display2(); 

            // AppConfig 1 selects directory login and 2 selects database login. Any other value,
            // including 0, falls back to Azure.
            var authMethod = PipelineBase.AuthMethods.AzureB2CWithMSAL;
            switch (Settings.Default.AppConfig)
            {
                case 1:
                    authMethod = PipelineBase.AuthMethods.ActiveDirectory;
                    break;
                case 2:
                    authMethod = PipelineBase.AuthMethods.SQL;
                    break;
                default:
                    authMethod = PipelineBase.AuthMethods.AzureB2CWithMSAL;
                    break;
            }
            // SwitchConfig must run before SignIn, because it replaces DataContext with a fresh
            // MainWindow_VM that SignIn then casts.
            await SwitchConfig(authMethod);


            // The startup sign-in passes true, unlike the button path, which passes false. The
            // returned task is not awaited, so only synchronous throws reach this catch.
            try
            {
                ((MainWindow_VM)DataContext).SignIn(Dispatcher, true);
            }
            catch (Exception mbException)
            {
                MessageBox.Show(mbException.Message);
            }
        }

        private void OnMainDesktopWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_initialised)
            {
                _initialised = true;

                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Refreshes the UI so it relfects the state of the globals
        /// This method is the one that knows the UI.
        /// To the rest of the app the UI should be invisible.
        /// Whenever something changes in the domain and needs a UI representation
        /// it should toggle the global EVENT triggering this method, 
        /// which reevaluates its items based on the current globals
        /// </summary>
        /// <returns></returns>
        public async Task RefreshAsync()
        {
            // initial state
            grdContent.Visibility = Visibility.Collapsed;
            // Every refresh starts from the signed-out layout and empties both overlays. A second
            // refresh therefore never stacks duplicate overlay children.
            grdSignInMenu.Visibility = Visibility.Visible;
            grdOverlay.Children.Clear();
            grdOverlay.Visibility = Visibility.Collapsed;
            grdOverlaySmall.Children.Clear();
            grdOverlaySmall.Visibility = Visibility.Collapsed;            

            // A user counts as signed in only when the id is above zero. A null user or an id of 0
            // leaves the sign-in menu showing.
            try
            {
                // Determine if we are signed in successfully
                if (GeneralContext.userTelbevex is { id: > 0 })
                {
                    // Compatibility gate: a desktop build below the required minimum
                    // must not load data — offer the update and stop.
                    var versionCheck = VersionCheck();
                    // A null check result, meaning the version could not be read, lets the user
                    // through. Only an explicit "update required" blocks.
                    if (versionCheck is { IsUpdateRequired: true })
                    {
                        grdSignInMenu.Visibility = Visibility.Hidden;
                        await OpenVersionOutOfDate(versionCheck);
                        // The dialog is shown before logging, so a slow or failing log call cannot
                        // delay the block.
                        await LogBlockedSignIn(versionCheck);
                        return;
                    }

                    // build Project UI
                    grdSignInMenu.Visibility = Visibility.Hidden;

                    // Passing true puts the selector into the small overlay on first entry.
                    await OpenProjectSelection(true);
                }
            }
            catch (Exception mbException)
            {
                Display.Notify("Error Loading Interface", mbException.Message, Display2.Category.Error);
            }
        }

        public async Task SwitchConfig(PipelineBase.AuthMethods newAuthMethod)
        {
            // The old view model is unhooked before it is dropped. Otherwise its
            // RefreshUIRequested would keep triggering RefreshAsync on this window.
            if (DataContext is MainWindow_VM vm)
            {
                // Only dump the user's account when the sign-in method actually changes;
                // the startup pass is the same method as the user's actual sign-in, so the
                // Azure login now in flight isn't cancelled.
                if (newAuthMethod != vm.SelectedAuthMethod)
                    vm.SignOut();
                // Unsubscribe happens before the new handler is attached, so at most one view
                // model drives refreshes.
                vm.RefreshUIRequested -= Vm_RefreshUIRequested;

                DataContext = null;
            }
            // reset Scope
            App.CurrentScopeContainer_set = null;

            var newVm = new MainWindow_VM(newAuthMethod);
            DataContext = newVm;
            newVm.RefreshUIRequested += Vm_RefreshUIRequested;

            // The toolbar of the new view model is rebuilt before RefreshAsync, which may
            // immediately open the project selection.
            await newVm.Toolbar.RefreshToolbar(Dispatcher, null);

            await RefreshAsync();
        }

        /// <summary>
        /// Compares MinDesktopVersion with this build's version. Returns null when
        /// nothing can be read, in which case the gate stays open.
        /// </summary>
        private VersionCheck? VersionCheck()
        {
            try
            {
                var minVersion = GeneralContext.MinDesktopVersion;
                if (string.IsNullOrWhiteSpace(minVersion))
                    return null;

                var v = Assembly.GetExecutingAssembly().GetName().Version;
                return new VersionCheck(minVersion, $"{v.Major}.{v.Minor}.{v.Build}");
            }
            catch (Exception)
            {
                // gate must fail open
            }
            return null;
        }

        /// <summary>
        /// Logs the blocked sign-in (including the machine's OS) once per user.
        /// </summary>
        private async Task LogBlockedSignIn(VersionCheck versionCheck)
        {
            try
            {
                var userId = GeneralContext.userTelbevex?.id ?? 0;
                // Logging is skipped when there is no signed-in user, when this user was already
                // logged, or when there is no pipeline to read connection details from.
                if (userId <= 0 || userId == _blockedSignInLoggedForUserId
                    || GeneralContext.pipeTelbevexNew is null)
                    return;
                // The user is marked as logged before the await. A failing log call is therefore
                // not retried for the same user.
                _blockedSignInLoggedForUserId = userId;

                var v = Assembly.GetExecutingAssembly().GetName().Version;
                var os = $"Name: {Environment.MachineName};  OSVersion: {Environment.OSVersion}; ";
                var db = $"BLOCKED, minimum {versionCheck.MinVersion?.Trim()}. App: {GeneralContext.pipeTelbevexNew.MSALAppContext}, Version: {v}; ConnMethods: {GeneralContext.pipeTelbevexNew.ConnMethod}";
                await Tools.Telbevex.LogAccessAsync(os, db, versionCheck.ResultMessage);
            }
            catch (Exception)
            {
                //let it flow; logging must never hold up the blocking dialog
            }
        }

        /// <summary>
        /// The lambda discards the task from RefreshAsync. Its own try/catch is the only error
        /// handling for view-model-triggered refreshes.
        /// </summary>
        private async void Vm_RefreshUIRequested(object? sender, EventArgs e)
        {
            // dispatch back to UI thread
            await Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() => { RefreshAsync(); }));
        }

        public async Task OpenVersionOutOfDate(VersionCheck versionCheck)
        {
            try
            {
                var u = new VersionIssuesWindow
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxHeight = 500
                };
                u.txtTitle.Text = versionCheck.ResultMessage;

                grdOverlay.Children.Add(u);
                grdOverlay.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }


        public async Task OpenProjectSelection(bool firstTime)
        {
            try
            {
                var tiles = new ProjectSelectionWindow()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(32),
                };
                // The first selection goes into the small overlay. Reopening it later uses the
                // full overlay, which ProjectSelection_Cancelled clears.
                if (firstTime)
                {
                    grdOverlaySmall.Children.Add(tiles);
                    grdOverlaySmall.Visibility = Visibility.Visible;
                }
                else
                {
                    grdOverlay.Children.Add(tiles);
                    grdOverlay.Visibility = Visibility.Visible;
                }

                // Ensure window is responsive/visible before the heavy tile init task runs
                await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Background);

                // The Background-priority yield above lets the overlay render before Init runs.
                await tiles.Init(firstTime);

            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }

        public async Task ProjectSelection_Cancelled()
        {
            // Only the full overlay is cleared, which matches the non-first-time placement in
            // OpenProjectSelection.
            grdOverlay.Children.Clear();
            grdOverlay.Visibility = Visibility.Hidden;
        }

        // Phrase shown on the full-window spinner while a project is opening.
        public void ShowProjectLoadingOverlay(string status = "Opening project…")
        {
            try
            {
                // A null status falls back to the default caption.
                txtProjectLoadingCaption.Text = status ?? "Opening project…";
                grdProjectLoading.Visibility = Visibility.Visible;
                // The animation repeats forever and is started only once per window. Hiding the
                // overlay collapses it but never stops the animation, so later shows reuse the
                // running spin.
                if (!_projectLoadingSpinnerStarted)
                {
                    var spin = new DoubleAnimation
                    {
                        From = 0,
                        To = 360,
                        Duration = new System.Windows.Duration(TimeSpan.FromSeconds(1.1)),
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    projectLoadingSpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spin);
                    _projectLoadingSpinnerStarted = true;
                }
            }
            catch { }
        }

        // Live step label from the project-open path.
        public void SetProjectLoadingStatus(string? status)
        {
            try
            {
                // Null or empty values are ignored so the current caption stays. Use
                // ShowProjectLoadingOverlay to reset it.
                if (string.IsNullOrEmpty(status))
                    return;
                txtProjectLoadingCaption.Text = status;
            }
            catch { }
        }

        private bool _projectLoadingSpinnerStarted;
        public void HideProjectLoadingOverlay()
        {
            try { grdProjectLoading.Visibility = Visibility.Collapsed; }
            catch { }
        }

        // Called when the user double-clicks an initiative in the project tile list.
        public async Task ProjectSelection_Selected(Rel_Parent_User parent_user, ClientAssetProjectTeamUser captu)
        {
            SetProjectLoadingStatus("Preparing your workspace…");
            grdContent.Visibility = Visibility.Collapsed;

            // Tear down the CURRENT scope BEFORE the new one becomes available via
            // CurrentScopeContainer_set below.
            if (App.CurrentScopeContainer is { } oldScope)
            {
                // The scope reference is cleared before disposing its host, so nothing can reach
                // the old scope while it is being torn down.
                var oldHost = oldScope.gcw;
                App.CurrentScopeContainer_set = null;
                oldHost.Visibility = Visibility.Hidden;
                oldHost.Dispose();
                grdContent.Children.Clear();
            }

            // This second pass disposes any GenericContextWindow still in grdContent that was not
            // the current scope host. Without it, those windows would be removed from the tree
            // undisposed.
            foreach (var gcwChild in grdContent.Children.OfType<GenericContextWindow>().ToList())
            {
                gcwChild.Dispose();
            }
            grdContent.Children.Clear();

            var appScope = new AppScopeContainer(parent_user, captu);
            await appScope.Init_UI();

            SetProjectLoadingStatus("Loading project data…");
            var ctrl = await appScope.SwitchToThisContainer();
            grdContent.Children.Add(ctrl);
            // When DataContext is not a MainWindow_VM this cast throws. The null branch only
            // guards a null DataContext, and the constructor below still dereferences mainVm.
            var mainVm = (MainWindow_VM)DataContext;
            if (mainVm is not null)
            {
                mainVm.RefreshUIRequested -= Vm_RefreshUIRequested;
                DataContext = null;
            }
            // The new view model keeps the sign-in method of the old one, so switching projects
            // does not change how the user signs in.
            var vm = new MainWindow_VM(mainVm.SelectedAuthMethod);
            DataContext = vm;
            vm.RefreshUIRequested += Vm_RefreshUIRequested;

            // The toolbar is re-initialised for the newly chosen project before the dashboards and
            // hierarchy initialise against it.
            await vm.Toolbar.ReInit_CAP_Has_Changed(this.Dispatcher);

            SetProjectLoadingStatus("Building dashboards…");
            await vm.Dash_VM.Init(this.Dispatcher);

            await vm.BrowseByHierarchy.Init();

            grdContent.Visibility = Visibility.Visible;
            vm.Toolbar.IsEnabled = true;

            // close the project selection overlays
            grdOverlay.Visibility = Visibility.Hidden;
            // Both overlays are hidden and emptied, because selection may have been opened in
            // either one.
            grdOverlaySmall.Visibility = Visibility.Hidden;
            grdOverlay.Children.Clear();
            grdOverlaySmall.Children.Clear();

            // Let the WPF layout / image-decode passes finish BEFORE the spinner goes
            // away, so the user sees a smooth hand-off instead of controls binding in.
            await Application.Current.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            // The ContextIdle yield above lets layout settle before the spinner is hidden.
            HideProjectLoadingOverlay();

            // any valid user gets logged
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole) || TelbevexConstants.HasTeamAccess(App.CurrentRole))
                appScope.LogAccess();

            // An ae:// link that started this copy goes to this copy's own listener now that the
            // workspace is current; its handler opens or refuses it and clears it. Sent off the UI
            // thread, because the handler's dialogs invoke onto it while the sender waits.
            if (App.startupByThisLink is { } link)
                await Task.Run(() => Telbevex.Base.NamedPipesComms.BaseLinkSender.Send("net.pipe://localhost/activityexchange", link.ToUrl()));
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// The list starts empty. PrepForPopupAsync decides whether the popup may open, and it
        /// stays closed when that returns false.
        /// </summary>
        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            var aisReadOrEditByUser = new List<ActivityInstance>();
            var prepped = await _menu.PrepForPopupAsync(aisReadOrEditByUser);

            if (prepped)
                _menu.IsOpen = true;
        }

        private async void OnBtnSignIn_Click(object sender = null, RoutedEventArgs args = null)
        {
            try
            {
                // manually log in so we can catch errors
                await ((MainWindow_VM)DataContext).SignIn(Dispatcher, false);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void OnTxtPass_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnSignIn_SQL.Focus();
                // Enter in the password box signs in as if the database-login button had been
                // pressed.
                OnBtnSignIn_Click(btnSignIn_SQL);
            }
        }

        private void OnTxtPass_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Keep the VM's SQL password in sync so toggling Sql at runtime
            // doesn't trip the empty-password guard.
            if (DataContext is MainWindow_VM vm)
            {
                // The password is copied on every change. A view model replaced by SwitchConfig
                // therefore does not see the new value until the next keystroke.
                vm.SqlPassword = ((PasswordBox)sender).Password;
            }
        }

        #endregion
    }
}
