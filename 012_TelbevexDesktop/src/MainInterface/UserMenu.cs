/*
 * Builds the user menu and its four commands. UserMenu adds AppSettings, UserSettings, a
 * separator, SignOut and ClearSignInCache in that order, each wrapped in a BaseMenuItem with ci.
 * Every command sets caption and Icon in its constructor, reports through IsValidAsync whether it
 * applies to the current sign-in state, and does its work in GoAsync. SignOut and UserSettings
 * apply only when GeneralContext.userTelbevex is set, ClearSignInCache only when it is not and no
 * sign-in is in progress, and AppSettings always. Several commands reach the main window's
 * MainWindow_VM by casting Application.Current.MainWindow and its DataContext.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Desktop;
using Telbevex.Desktop.ContextFunctions;
using CustomChromeLibrary;
using Material.Icons;
using System.Windows.Controls;

namespace Telbevex.Desktop.MainInterface
{
    public class UserMenu:BaseMenu
    {

        public UserMenu():base()
        {

            Items.Add(new BaseMenuItem(new AppSettings(this), ci));

            Items.Add(new BaseMenuItem(new UserSettings(this), ci));

            Items.Add(new Separator());

            Items.Add(new BaseMenuItem(new SignOut(this), ci));

            Items.Add(new BaseMenuItem(new ClearSignInCache(this), ci));
        }
    }

    public class ClearSignInCache : BaseFunction
    {
        public ClearSignInCache(BaseMenu cm):base(cm)
        {
            caption = "Clear Sign-in Cache...";
            Icon = AppIcon.User;
        }

        public async override Task<bool> IsValidAsync()
        {
            // Clearing the cache is offered only while nobody is signed in.
            if (GeneralContext.userTelbevex != null) return false;
            var mainWindow = System.Windows.Application.Current.MainWindow;
            // The pattern checks let this pass when the main window is not a MainDesktopWindow or
            // has another DataContext; only an authentication that is under way hides the command.
            if (mainWindow is MainDesktopWindow mdw &&
                mdw.DataContext is MainWindow_VM mainVm &&
                mainVm.IsAuthenticating)
                return false;
            return true;
        }

        public async override Task GoAsync()
        {
            var icon = (MaterialIconKind)78;
            // Nothing is deleted unless the user confirms; cancelling returns at once.
            if (!Telbevex.Desktop.ProjectControl.Attributes.AttributeSetMessageWindow.Confirm(
                    "Clear Sign-in Cache",
                    "Clear the saved sign-in on this computer?\n\n" +
                    "Use this when the sign-in window opens empty or will not let you in, for " +
                    "example after this computer has been reimaged. You will then sign in again " +
                    "with your email address and password.",
                    "Clear",
                    icon))
                return;

            // The result holds the files that were deleted and those that were not; the deleted
            // count and the leftovers together build the message shown next.
            var (deleted, notDeleted) = Telbevex.MSALInterop.Auth.ClearTokenCacheFiles(AppPaths.MyDocumentsRoot());

            Telbevex.Desktop.ProjectControl.Attributes.AttributeSetMessageWindow.Notice(
                "Clear Sign-in Cache",
                Telbevex.Base.Business.SignInCacheRules.ClearedMessage(deleted.Count, notDeleted),
                icon);
        }
    }

    public class SignOut : BaseFunction
    {
        public SignOut(BaseMenu cm):base(cm)
        {
            caption = "Sign Out";
            Icon = AppIcon.Logout;
        }

        public async override Task<bool> IsValidAsync()
        {
            if (GeneralContext.userTelbevex == null) return false;
            return true;
        }

        public async override Task GoAsync()
        {
            // The sign-out is done by the main window's view model, reached through direct casts
            // of the window and its DataContext.
            MainDesktopWindow mainWindow = (MainDesktopWindow)System.Windows.Application.Current.MainWindow;
            ((MainWindow_VM)(mainWindow.DataContext)).SignOut();
        }

    }

    public class AppSettings:BaseFunction
    {
        public AppSettings(BaseMenu cm):base(cm)
        {
            caption = "Application Settings...";
            Icon = AppIcon.Cog;
        }

        public async override Task<bool> IsValidAsync()
        {
            return true;
        }

        public async override Task GoAsync()
        {
            MainDesktopWindow mainWindow = (MainDesktopWindow)System.Windows.Application.Current.MainWindow;
            MainWindow_VM mainModel = (MainWindow_VM)mainWindow.DataContext;

            var wind = new SettingsWindow();
            // The settings window is set up with the auth method currently selected in the main
            // view model before it is shown modally.
            await wind.Init(mainModel.SelectedAuthMethod);

            ModalDialog.Show(wind);
        }
    }

    public class UserSettings : BaseFunction
    {
        public UserSettings(BaseMenu cm) : base(cm)
        {
            caption = "My Account Settings...";
            Icon = AppIcon.AccountSettings;
        }

        public async override Task<bool> IsValidAsync()
        {
            if (GeneralContext.userTelbevex == null) return false;
            return true;
        }

        public async override Task GoAsync()
        {
            var wind = new MainInterface.Settings.UserSettingsWindow();
            // Init is awaited first, so the window is shown only after its setup finishes.
            await wind.Init();

            ModalDialog.Show(wind);
        }
    }

}
