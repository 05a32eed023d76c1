using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Cells;
using Telbevex.UI.Core.Features;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Windows;
using ZXing;
using ZXing.Windows.Compatibility;

namespace Telbevex.Desktop.Interop;

/// <summary>
/// Desktop composition root: constructs the platform service implementations once and
/// publishes them to the shared UI.Core cells. The contracts live in
/// UI.Core.Abstractions; these classes are the Desktop adapters.
/// </summary>
public static class CoreServices
{
    /// <summary>
    /// Static initialisers build each adapter once per process, and every consumer shares those
    /// single instances.
    /// </summary>
    public static INotificationService Notifications { get; } = new DesktopNotificationService();

    public static IDialogService Dialogs { get; } = new DesktopDialogService();

    public static IUiDispatcher Dispatcher { get; } = new DesktopUiDispatcher();

    public static IFileLauncher FileLauncher { get; } = new DesktopFileLauncher();

    public static IActivityNavigator Navigator { get; } = new DesktopActivityNavigator();

    public static ISessionContext Session { get; } = new DesktopSessionContext();

    public static IUserSettings Settings { get; } = new DesktopUserSettings();

    public static IFileCache Files { get; } = new DesktopFileCache();

    public static IAttachmentFactory Attachments { get; } = new DesktopAttachmentFactory();

    public static ISpreadsheetExporter Spreadsheets { get; } = new DesktopSpreadsheetExporter();

    /// <summary>
    /// Building the feature flags reads the user settings straight away, in the DesktopFeatureFlags
    /// constructor.
    /// </summary>
    public static IFeatureFlags Features { get; } = new DesktopFeatureFlags();

    /// <summary>
    /// Installs the effective <see cref="Features"/> implementation as the process-wide
    /// feature source for <see cref="FeatureGate"/>.
    /// </summary>
    public static void InitialiseFeatureFlags()
    {
        // FeatureGate has no source of flags until this runs, so it must be called at startup
        // before any feature checks.
        FeatureGate.Install(Features);
    }

    /// <summary>
    /// Publishes the run-time services the Cells wiring uses when running in
    /// the desktop — file cache, notifications, barcode renderer (ZXing), AE web-API tool, and
    /// the desktop's text-width measurer. Re-calling just reassigns the same instances.
    /// </summary>
    public static void InitialiseCellRuntime()
    {
        CellServices.Files        = Files;
        CellServices.Notifications = Notifications;
        // Unlike the other entries, each call creates a new renderer instance.
        CellServices.Barcodes     = new DesktopBarcodeRenderer();
        CellServices.ToolsAE      = Tools.AE;
        CellServices.MeasureTextWidth = (text, fontSize) =>
            Telbevex.WpfInterop.Helpers.MeasureString(text, new System.Windows.Media.Typeface("Arial"), (float)fontSize).Width;
    }
}

/// <summary>
/// Desktop <see cref="INotificationService"/> — forwards to the desktop Display helpers.
/// </summary>
internal sealed class DesktopNotificationService : INotificationService
{
    public void Notify(string caption, string content, NotificationCategory category)
    {
        Display.Notify(caption, content, category switch
        {
            NotificationCategory.Success => Display2.Category.Success,
            NotificationCategory.Info => Display2.Category.Info,
            NotificationCategory.Error => Display2.Category.Error,
            _ => Display2.Category.FunctionalityMissing
        });
    }

    public void NotifyError(string content, Exception exception)
    {
        Telbevex.WpfInterop.Globals.Display.Notify_Error(content, exception);
    }

    public void NotifyFunctionalityMissing()
    {
        Telbevex.WpfInterop.Globals.Display.Notify_FunctionalityMissing(string.Empty);
    }
}

/// <summary>
/// Desktop <see cref="IDialogService"/> — question/message dialogs and the rename prompt
/// shown through <see cref="ModalDialog"/>.
/// </summary>
internal sealed class DesktopDialogService : IDialogService
{
    public Task<bool> ConfirmAsync(string title, string message)
    {
        // Only a Yes answer counts as confirmed; No and closing the dialog both give false.
        return Task.FromResult(Display2.QuestionDialog(title, message) == MessageBoxResult.Yes);
    }

    public Task MessageAsync(string title, string message)
    {
        Display2.MessageDialog(title, message);

        return Task.CompletedTask;
    }

    /// <summary>
    /// This runs synchronously inside a modal dialog, and the returned task is already completed
    /// when handed back.
    /// </summary>
    public Task<string> PromptTextAsync(string title, string currentValue)
    {
        var dlg = new RenameObject();
        dlg.InitPrompt(title, currentValue);

        var result = ModalDialog.Show(dlg);

        // Null means the prompt was cancelled, while an empty string means the user confirmed an
        // empty name.
        return Task.FromResult(result == true ? dlg.txtName.Text : null);
    }
}

/// <summary>
/// Desktop barcode renderer — generates the QR bitmap with ZXing's Write() and
/// saves it into the AE temp directory under a prefixed, randomly numbered filename.
/// Returns the saved file path.
/// </summary>
internal sealed class DesktopBarcodeRenderer : Telbevex.UI.Core.Abstractions.IBarcodeRenderer
{
    public string RenderQrToFile(string content, string filenamePrefix)
    {
        // The filename gets a random five-digit number from 10000 to 99998, because the upper
        // bound of Next is exclusive. Names can still collide, and a collision overwrites the
        // existing file.
        var rand      = new Random();
        // The path is joined with a hard-coded backslash, so it is Windows-only and expects
        // dbAE_tempDir to have no trailing slash.
        var filename  = GeneralContext.dbAE_tempDir + $"\\{filenamePrefix}_{rand.Next(10000, 99999)}_QR.bmp";

        var barcodeWriter = new BarcodeWriter { Format = BarcodeFormat.QR_CODE };
        var bitmap        = barcodeWriter.Write(content);
        // With no extension-based format given, Bitmap.Save writes PNG data, even though the file
        // is named .bmp.
        bitmap.Save(filename);

        return filename;
    }
}

/// <summary>
/// Desktop implementation of the file-cache facade. The methods wrap the existing
/// <see cref="FileOperations"/> statics.
/// </summary>
internal sealed class DesktopFileCache : IFileCache
{
    public Task<string> LoadAEBlobAsync(BlobFile blobFile, bool openAfterLoad)
    {
        return FileOperations.LoadFileContents_AE_TryCache(blobFile, openAfterLoad);
    }

    public async Task LoadTelbevexBlobAsync(BlobFile blobFile, bool openAfterLoad)
    {
        await FileOperations.LoadFileContents_Telbevex_TryCache(blobFile, openAfterLoad);
    }

    public async Task LoadExternalFileAsync(XObj externalFile, bool openAfterLoad)
    {
        await FileOperations.LoadFileContents_DAD_TryCache(externalFile, openAfterLoad);
    }

    public Task<string> GetCachedFilenameByBlobIdAsync(int blobId)
    {
        return FileOperations.GetFilename_AE_UsingJustTheId(blobId);
    }

    public Task<BlobFile> GetBlobFileFromFilenameAsync(string filename)
    {
        return FileOperations.GetBlobFile_AE_JustFromFilename(filename);
    }

    public void OpenPathOnPlatform(string path)
    {
        FileOperations.OpenFileOnWindows(path);
    }
}

/// <summary>
/// Desktop implementation of the attachment factory — direct wrapper around the
/// existing classes' constructors.
/// </summary>
internal sealed class DesktopAttachmentFactory : IAttachmentFactory
{
    public Telbevex.Base.AttachmentFileObject FromBlobFile(BlobFile blobFile)
    {
        return new AttachmentFileObject_FromBlobTable(blobFile);
    }

    public Telbevex.Base.AttachmentFileObject FromExternalFile(XObj refFile)
    {
        return new AttachmentFileObject_FromWorld(refFile);
    }
}
