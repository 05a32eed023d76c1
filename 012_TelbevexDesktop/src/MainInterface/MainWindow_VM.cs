/*
 * Drives the main window's sign-in state. The constructor derives the auth and connection modes
 * from the chosen method and stored settings, and leaves the window disabled. SignIn builds the
 * ActivityExchange pipeline, performs the MSAL sign-in and a server handshake that resolves the
 * user row; RefreshAuthStatusBindingsAsync then re-enables the UI and notifies listeners. The
 * signed-in pipelines live in GeneralContext statics, which SignIn sets and SignOut clears, while
 * AuthLog accumulates per-step timings and failures. Each SignIn that gets past its early return
 * ends by rewriting LoginResult.txt.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;
using Telbevex.Desktop.Utilities;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.MainInterface;
using SettingsDesktop = Desktop.Properties.Settings;


  public class MainWindow_VM : PipelineStatus_VM
  {
    private bool _IsAzureVisible;
    private bool _IsSqlVisible;
    private bool _IsWindowsVisible;
    private string _RemoteHost;
    private string _SqlUsername;

    /// <summary>
    /// Raised with null event args at the end of RefreshAuthStatusBindingsAsync, after the toolbar
    /// has been refreshed.
    /// </summary>
    public event EventHandler RefreshUIRequested;

    public BrowseByHierarchy_VM BrowseByHierarchy { get; set; }

    public Dashboard.AllDashboards_VM Dash_VM { get; set; }

    public ScopesAndReports.ScopesAndReports_VM ScopesAndReports_VM { get; set; }

    public MainDesktopToolbar3_VM Toolbar { get; set; }

    public bool IsAzureVisible
    {
      get => this._IsAzureVisible;
      set
      {
        this._IsAzureVisible = value;
        this.RaisePropertyChanged(nameof (IsAzureVisible));
      }
    }

    public bool IsSqlVisible
    {
      get => this._IsSqlVisible;
      set
      {
        this._IsSqlVisible = value;
        this.RaisePropertyChanged(nameof (IsSqlVisible));
      }
    }

    public bool IsWindowsVisible
    {
      get => this._IsWindowsVisible;
      set
      {
        this._IsWindowsVisible = value;
        this.RaisePropertyChanged(nameof (IsWindowsVisible));
      }
    }

    public string RemoteHost
    {
      get
      {
        return this._RemoteHost;
      }
      set
      {
        this._RemoteHost = value;
        this.RaisePropertyChanged(nameof (RemoteHost));
      }
    }

    /// <summary>
    /// The getter is private, so other classes can set the password but cannot read it back.
    /// </summary>
    public string SqlPassword { private get; set; }

    /// <summary>
    /// Fixed at false, so anything bound to it stays hidden.
    /// </summary>
    public bool IsDiagnosticsVisible => false;

    public string SqlUsername
    {
      get => this._SqlUsername;
      set
      {
        this._SqlUsername = value;
        this.RaisePropertyChanged(nameof (SqlUsername));
      }
    }

    public PipelineBase.AuthMethods SelectedAuthMethod { get; private set; }

    public PipelineBase.ConnMethods SelectedConnMethod_Telbevex { get; private set; }

    public PipelineBase.ConnMethods SelectedConnMethod_AE_DAD { get; private set; }

    public MainWindow_VM(PipelineBase.AuthMethods authMethod)
    {
      this.BrowseByHierarchy = new BrowseByHierarchy_VM();
      this.Dash_VM = new Dashboard.AllDashboards_VM();
      this.ScopesAndReports_VM = new ScopesAndReports.ScopesAndReports_VM();
      this.Toolbar = new MainDesktopToolbar3_VM() { IsEnabled = true };
      this.SelectedAuthMethod = authMethod;
      // The Telbevex connection mode is set to ADO only for ActiveDirectory and SQL; for any other
      // method it keeps the enum's default value.
      if (this.SelectedAuthMethod == PipelineBase.AuthMethods.ActiveDirectory || this.SelectedAuthMethod == PipelineBase.AuthMethods.SQL)
        this.SelectedConnMethod_Telbevex = PipelineBase.ConnMethods.ADO;
      // The ActivityExchange connection mode follows the stored direct-connection setting: ADO
      // when enabled, API otherwise.
      if (SettingsDesktop.Default.IsDirectConnectionEnabled)
        this.SelectedConnMethod_AE_DAD = PipelineBase.ConnMethods.ADO;
      else
        this.SelectedConnMethod_AE_DAD = PipelineBase.ConnMethods.API;
      this.RemoteHost = SettingsDesktop.Default.TelbevexHost;
      this.SqlUsername = SettingsDesktop.Default.Username;
      this.ProgressHeader = "Initialising...";
      this.ProgressCaption = "Initialising the application...";
      // Exactly one of the three visibility flags is set, and any method other than
      // ActiveDirectory or SQL shows the Azure controls.
      switch (authMethod)
      {
        case PipelineBase.AuthMethods.ActiveDirectory:
          this.IsWindowsVisible = true;
          break;
        case PipelineBase.AuthMethods.SQL:
          this.IsSqlVisible = true;
          break;
        default:
          this.IsAzureVisible = true;
          break;
      }

      // The window starts disabled and is re-enabled by RefreshAuthStatusBindingsAsync or at the
      // end of SignIn.
      this.IsEnabled = false;
    }

    public override async Task RefreshAuthStatusBindingsAsync(PipelineBase pipeline)
    {
      this.IsEnabled = true;
      this.ProgressVisibility = Visibility.Collapsed;
      await base.RefreshAuthStatusBindingsAsync(pipeline);
      // The toolbar is refreshed on the main window's dispatcher with no error, and only after
      // that is RefreshUIRequested raised.
      await Toolbar.RefreshToolbar(Application.Current.MainWindow.Dispatcher, null);
      if (this.RefreshUIRequested != null)
        this.RefreshUIRequested(this, null);
    }

    public async void SignOut()
    {
      // The base sign-out receives the live pipeline before the static references are cleared;
      // reversing the order would pass it null.
      base.SignOut(GeneralContext.pipeTelbevexNew);
      GeneralContext.pipeTelbevexNew = null;
      GeneralContext.pipeAENew = null;
      GeneralContext.pipeWorld = null;
      App.CurrentScopeContainer_set = null;
      await this.Toolbar.RefreshToolbar(Application.Current.MainWindow.Dispatcher, null);
    }

    public async Task SignIn(Dispatcher dispatcher, bool isFirstTimeStartup)
    {
      Exception authError = null;
      // First-time startup with SQL returns at once, before any progress display, toolbar refresh
      // or log file write.
      if (isFirstTimeStartup && this.SelectedAuthMethod == PipelineBase.AuthMethods.SQL)
        return;
      try
      {
        System.Diagnostics.Stopwatch swStep = new System.Diagnostics.Stopwatch();
        var swTotal = System.Diagnostics.Stopwatch.StartNew();
        try
        {
          this.IsEnabled = false;
          this.IsAuthenticating = true;
          this.ProgressVisibility = Visibility.Visible;
          this.ProgressHeader = "Authenticating...";
          this.ProgressCaption = isFirstTimeStartup
              ? "Checking for a saved Microsoft sign-in..."
              : "Signing in with your Microsoft account...";
          // AuthLog is reset here, so each attempt's log starts with the environment caption.
          this.AuthLog = "Sign-in started (" + Telbevex.Api.ActivityExchange.Session.ApiEnvironment.Caption + ")";

          // ActiveDirectory + raw SQL auth methods are no longer supported;
          // surface them as an explicit failure.
          if (this.SelectedAuthMethod != PipelineBase.AuthMethods.AzureB2CWithMSAL)
          {
            // Every method except AzureB2CWithMSAL fails here, and the catch below turns the
            // failure into authError, so the toolbar still refreshes with that error.
            throw new InvalidOperationException(
              $"Auth method {this.SelectedAuthMethod} is no longer supported (only {nameof(PipelineBase.AuthMethods.AzureB2CWithMSAL)} is). The ActiveDirectory + SQL paths went with the legacy DesktopTelbevex projects.");
          }

          // The pipeline is stored in GeneralContext before sign-in completes, and it uses the API
          // connection regardless of SelectedConnMethod_AE_DAD.
          GeneralContext.pipeTelbevexNew = new PipelineActivityExchange(
              targetDb: DbTarget.ActivityExchange,
              authMethod: this.SelectedAuthMethod,
              connMethod: PipelineBase.ConnMethods.API,
              isAdditionalLoggingEnabled: SettingsDesktop.Default.IsAdditionalLoggingEnabled,
              loadedDbConnInfo: null,
              currentUser: null,
              projId: null,
              teamTelbevexId: null,
              Telbevex.MSALInterop.Auth.AppContext.DesktopClient_AE);

          swStep.Restart();
          await this.Step1to4_SignIn(GeneralContext.pipeTelbevexNew);
          swStep.Stop();
          this.AuthLog += $"{Environment.NewLine}Microsoft (MSAL) sign-in: {swStep.ElapsedMilliseconds}ms";

          // A sign-in that ends without IsSignedIn is not treated as an error: the pipeline is
          // dropped, authError stays null, and the log file records a null pipeline.
          if (!GeneralContext.pipeTelbevexNew.IsSignedIn)
          {
            GeneralContext.pipeTelbevexNew = null;
          }
          else
          {
            this.IsAuthenticating = true;
            this.IsEnabled = false;
            this.ProgressVisibility = Visibility.Visible;
            this.ProgressCaption = "Contacting the ActivityExchange server...\r\n" +
                                   "(the first call after the server has been idle can take up to ~30 seconds while it wakes)";

            // Surface the pre-warm outcome in the diagnostic banner.
            if (Desktop.Interop.ApiWarmup.Summary != null)
              this.AuthLog += Environment.NewLine + Desktop.Interop.ApiWarmup.Summary;

            // The MSAL claims are the only input to the handshake, and each missing claim is sent
            // as an empty string rather than null.
            var e = GeneralContext.pipeTelbevexNew.auth?.userFromClaims;
            if (e == null) throw new InvalidOperationException("MSAL claims unavailable after sign-in — cannot resolve User row.");

            swStep.Restart();
            var aeResult = await GeneralContext.Tools.Execute(
                new Telbevex.L4.Toolbox.Telbevex.Tools.Auth.AuthenticatedUserTool(),
                new Telbevex.L4.Toolbox.Telbevex.Tools.Auth.AuthenticatedUserInput(e.oid ?? string.Empty, e.iss ?? string.Empty, e.display_name ?? string.Empty, e.email_str ?? string.Empty, e.family_name ?? string.Empty, e.given_name ?? string.Empty));
            swStep.Stop();
            this.AuthLog += $"{Environment.NewLine}Server handshake (AuthenticatedUser): {swStep.ElapsedMilliseconds}ms";
            // The user is accepted only if the tool call succeeded, it returned a value, and the
            // user id is positive. Failing any check throws into the catch below, which leaves
            // GeneralContext.pipeTelbevexNew set.
            if (!aeResult.Success) throw new Exception("AppStartup/AuthenticatedUser failed: " + (aeResult.UserMessage ?? "no detail"));
            var result = aeResult.Value;
            if (result == null || result.UserObjId <= 0) throw new InvalidOperationException("AppStartup/AuthenticatedUser returned no User row.");

            // Cache the server-derived minimum desktop version.
            GeneralContext.MinDesktopVersion = result.MinDesktopVersion;

            // Only the id and display name from the handshake populate currentUser, and a null
            // display name becomes an empty string.
            GeneralContext.pipeTelbevexNew.currentUser = new Telbevex.Base.Objects.User { id = result.UserObjId, D = result.DisplayName ?? string.Empty };
            this.ProgressCaption = "Loading your projects...";
            this.AuthLog += $"{Environment.NewLine}Total sign-in: {swTotal.ElapsedMilliseconds}ms";
            // This re-enables the window and raises RefreshUIRequested; the finally block then
            // refreshes the toolbar a second time, passing authError.
            await this.RefreshAuthStatusBindingsAsync(GeneralContext.pipeTelbevexNew);
          }
        }
        catch (Exception ex)
        {
          // Every failure from the steps above lands here and is recorded rather than rethrown, so
          // callers of SignIn never see it.
          authError = ex;
          this.AuthLog += $"{Environment.NewLine}FAILED after {swTotal.ElapsedMilliseconds}ms: {ex.Message}";
        }
      }
      finally
      {
        // Runs after success, failure and an unsigned result alike. It passes the captured error,
        // or null, to the toolbar and restores the enabled, non-authenticating state.
        await Toolbar.RefreshToolbar(dispatcher, authError);
        this.IsEnabled = true;
        this.IsAuthenticating = false;
        this.ProgressVisibility = Visibility.Collapsed;
      }
      try
      {
        // The file in the documents root is overwritten on each call: the date is written with
        // append false, then the time is appended, and on failure so are AuthLog, the message and
        // the stack trace. Any error while writing is swallowed, so it cannot affect the sign-in
        // result.
        FileLog fileLog = new FileLog(AppPaths.MyDocumentsRoot() + "\\LoginResult.txt");
        fileLog.Write(DateTime.Now.ToLongDateString(), append: false);
        fileLog.Write(DateTime.Now.ToLongTimeString(), append: true);
        if (GeneralContext.pipeTelbevexNew == null)
          fileLog.Write("desktop pipeline is null", append: true);
        if (authError != null)
        {
          fileLog.Write(this.AuthLog, append: true);
          fileLog.Write(authError.Message, append: true);
          fileLog.Write(authError.StackTrace, append: true);
        }
      }
      catch (Exception)
      {
      }
    }
  }
