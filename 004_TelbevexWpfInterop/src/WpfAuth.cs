/*
 * Desktop WPF form of MSALInterop.Auth. It builds the MSAL public client for the B2C authority
 * with desktop features and the given redirect URI. When logging is enabled, Info-level MSAL
 * messages go to CustomLoggingMethod. Interactive sign-in uses an embedded web view, passes the
 * previous sign-in name as a login hint and asks the user to select an account.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;

namespace Telbevex.WpfInterop
{
  public class WpfAuth : MSALInterop.Auth
  {
    public WpfAuth(AppContext appContext, string userDir, bool loggingEnabled) : base(appContext, userDir, loggingEnabled) { }

    protected override void CreatePCA(string RedirectUri)
    {
      // The two builder chains differ only in the WithLogging call and the "created" log line that
      // follows it.
      if (loggingEnabled)
      {
        pca = PublicClientApplicationBuilder.Create(clientId)
          .WithB2CAuthority(MSALInterop.AuthB2C.Authority)
          .WithDesktopFeatures()
          .WithLogging(CustomLoggingMethod, LogLevel.Info, true, true)
          .WithRedirectUri(RedirectUri)
          .Build();

        CustomLoggingWriteMessage("MSAL PublicClientApplication created " + Environment.NewLine);
      }
      else
      {
        pca = PublicClientApplicationBuilder.Create(clientId)
          .WithB2CAuthority(MSALInterop.AuthB2C.Authority)
          .WithDesktopFeatures()
          .WithRedirectUri(RedirectUri)
          .Build();
      }
    }

    // Embedded webview: provider login happens inside the app window.
    protected override AcquireTokenInteractiveParameterBuilder ConfigureInteractive(AcquireTokenInteractiveParameterBuilder builder) => builder.WithUseEmbeddedWebView(true);

    protected override async Task FetchInteractiveAuthResult(string previousSignInName)
    {
      // Prompt.SelectAccount shows the account picker even when a hint is given. The result is
      // stored in the authResult field, not returned.
      authResult = await pca
          .AcquireTokenInteractive(scopes)
          .WithUseEmbeddedWebView(true)
          .WithLoginHint(previousSignInName)
          .WithB2CAuthority(MSALInterop.AuthB2C.Authority)
          .WithPrompt(Prompt.SelectAccount)
          .ExecuteAsync();
    }
  }
}
