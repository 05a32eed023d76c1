/*
 * Builds the About window's label strings in the constructor: assembly version and file details,
 * runtime, OS, processor, three folder settings and a one-line description of each connection
 * pipeline. These are plain properties that raise no change notifications, so only
 * UpdateStatusText and IsUpdateAvailable update the view later. Two commands check for and apply a
 * ClickOnce update through ClickOnceHelper and report their results through those two properties.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.WpfInterop;
using Prism.Commands;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Telbevex.Desktop.MainInterface.About;

public class About_VM : Base_VM
{
    public About_VM()
    {
        Title = "About";

        AssemblyVersion = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        // The build date is the file-system creation time of the executing assembly's file,
        // formatted as a long date in the current culture.
        BuildDate = "Build Date: " + File.GetCreationTime(System.Reflection.Assembly.GetExecutingAssembly().Location).ToLongDateString();
        BuildLocation = "Build Location: " + System.Reflection.Assembly.GetExecutingAssembly().Location;
        NETVersion = "NET Version: " + Environment.Version.ToString();
        OSVersion = "OS Version: " + Environment.OSVersion.ToString();
        // If the variable is unset, GetEnvironmentVariable returns null and the label ends right
        // after the colon.
        ProcessorDetails = "Processor Architecture: " + Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

        D1 = "Default: " + AppPaths.MyDocumentsRoot();
        D2 = "Custom Output: " + Properties.Settings.Default.CustomOutputDir;
        D3 = "Custom Working: " + Properties.Settings.Default.CustomWorkingDir;

        if (GeneralContext.pipeTelbevexNew == null)
            C1 = "None";
        else
        {
            C1 = GeneralContext.pipeTelbevexNew.ConnMethod.ToString();
            // Only the API connection method appends the auth caption, so a non-API pipeline shows
            // just its method name.
            if (GeneralContext.pipeTelbevexNew.ConnMethod == PipelineBase.ConnMethods.API)
                C1 += ": " + GeneralContext.pipeTelbevexNew.AuthApiCaption;
        }

        if (GeneralContext.pipeAENew == null)
            C2 = "None";
        else
        {            
            C2 = GeneralContext.pipeAENew.ConnMethod.ToString();
            // Unlike C1, the AE pipeline's caption is appended whatever its connection method is.
            C2 += ": " + GeneralContext.pipeAENew.AuthApiCaption;
        }

        // The world pipeline is always labelled API, with an empty name when AuthApi is null.
        if (GeneralContext.pipeWorld == null)
            C3 = "None";
        else
            C3 = "API: " + (GeneralContext.pipeWorld.AuthApi ?? string.Empty);

        IsClickOnceDeployed = ClickOnceHelper.IsClickOnceDeployed;
        // Outside a ClickOnce deployment the update section is collapsed and its status text is
        // left empty.
        UpdateVisibility = IsClickOnceDeployed ? Visibility.Visible : Visibility.Collapsed;
        UpdateStatusText = IsClickOnceDeployed ? "Click 'Check for Updates' to check for a newer version." : string.Empty;
    }

    public string AssemblyVersion { get; set; }
    public string BuildDate { get; set; }
    public string BuildLocation { get; set; }
    public string NETVersion { get; set; }
    public string OSVersion { get; set; }
    public string ProcessorDetails { get; set; }
    public string C1 { get; set; }
    public string C2 { get; set; }
    public string C3 { get; set; }
    public string D1 { get; set; }
    public string D2 { get; set; }
    public string D3 { get; set; }

    public bool IsClickOnceDeployed { get; private set; }

    public Visibility UpdateVisibility { get; private set; }

    private string _UpdateStatusText;
    public string UpdateStatusText
    {
        get => _UpdateStatusText;
        set { _UpdateStatusText = value; RaisePropertyChanged("UpdateStatusText"); }
    }

    private bool _IsUpdateAvailable;
    public bool IsUpdateAvailable
    {
        get => _IsUpdateAvailable;
        set { _IsUpdateAvailable = value; RaisePropertyChanged("IsUpdateAvailable"); }
    }

    private ICommand _checkForUpdatesCommand;
    /// <summary>
    /// Both commands are created lazily on first access, and ObservesProperty re-queries CanExecute
    /// whenever IsBusy changes, so neither command can run while busy.
    /// </summary>
    public ICommand CheckForUpdatesCommand => _checkForUpdatesCommand ?? (_checkForUpdatesCommand = new DelegateCommand(OnCheckForUpdates, () => !IsBusy).ObservesProperty(() => IsBusy));

    private ICommand _applyUpdateCommand;
    public ICommand ApplyUpdateCommand => _applyUpdateCommand ?? (_applyUpdateCommand = new DelegateCommand(OnApplyUpdate, () => !IsBusy).ObservesProperty(() => IsBusy));

    private void OnCheckForUpdates()
    {
        Update_Busy_Status(true, "Checking for updates…");
        // Cleared first so a result from an earlier check does not linger if this one fails.
        IsUpdateAvailable = false;

        try
        {
            // A false return means the check itself could not be made, which is reported
            // differently from finding no update.
            if (!ClickOnceHelper.TryCheckForUpdate(out var available, out var latestVersion))
            {
                UpdateStatusText = "Update check failed. Please visit product.example to check manually.";
                return;
            }

            if (available)
            {
                // When latestVersion is null, the message simply leaves out the parenthesised
                // version.
                var versionLabel = latestVersion != null ? $" (version {latestVersion})" : string.Empty;

                UpdateStatusText = $"An update is available{versionLabel}. Click 'Apply Update' to install it and restart.";
                IsUpdateAvailable = true;
            }
            else
            {
                UpdateStatusText = "You are running the latest version.";
            }
        }
        catch (Exception ex)
        {
            UpdateStatusText = "Update check error: " + ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return and exceptions, so the busy state is
            // always cleared.
            Update_Busy_Status(false, "");
        }
    }

    private void OnApplyUpdate()
    {
        Update_Busy_Status(true, "Applying update…");

        try
        {
            if (ClickOnceHelper.TryApplyUpdate())
            {
                UpdateStatusText = "Update applied. Please restart the application to use the new version.";
                IsUpdateAvailable = false;
            }
            else
            {
                UpdateStatusText = "Update could not be applied automatically. Please reinstall from product.example.";
            }
        }
        catch (Exception ex)
        {
            UpdateStatusText = "Update error: " + ex.Message;
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }
}
