/*
 * Signs users in with MSAL against a B2C authority, using the Windows embedded browser. CreatePCA
 * builds the public client application, optionally with MSAL logging, and
 * FetchInteractiveAuthResult uses that client to acquire a token interactively.
 */
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Desktop;
using System;
using System.Threading.Tasks;

namespace Telbevex.WpfInterop
{
    public class WpfAuth : Telbevex.MSALInterop.Auth
    {
        public WpfAuth(Telbevex.MSALInterop.Auth.AppContext appContext, string userDir, bool loggingEnabled)
            : base(appContext, userDir, loggingEnabled)
        {
            
        }

        protected override void CreatePCA(string RedirectUri)
        {
            // Logging is written at Info level to CustomLoggingMethod with PII enabled, and
            // platform logging is enabled too.
            if (loggingEnabled)
            {
                pca = PublicClientApplicationBuilder.Create(clientId)
                    .WithB2CAuthority(Telbevex.MSALInterop.AuthB2C.Authority)
                    .WithWindowsEmbeddedBrowserSupport()
                    .WithLogging(CustomLoggingMethod, LogLevel.Info, enablePiiLogging: true, enableDefaultPlatformLogging: true)
                    .WithRedirectUri(RedirectUri)
                    .Build();
                CustomLoggingWriteMessage("MSAL PublicClientApplication created " + Environment.NewLine);
            }
            else
            {
                pca = PublicClientApplicationBuilder.Create(clientId)
                    .WithB2CAuthority(Telbevex.MSALInterop.AuthB2C.Authority)
                    .WithWindowsEmbeddedBrowserSupport()
                    .WithRedirectUri(RedirectUri)
                    .Build();
            }
        }

        protected override async Task FetchInteractiveAuthResult(string previousSignInName)
        {
            // The embedded web view is prefilled with the previous sign-in name, and SelectAccount
            // makes the user pick an account.
            authResult = await pca.AcquireTokenInteractive(scopes)
               .WithUseEmbeddedWebView(true)
               .WithLoginHint(previousSignInName)
               .WithB2CAuthority(Telbevex.MSALInterop.AuthB2C.Authority)
               .WithPrompt(Prompt.SelectAccount)
               .ExecuteAsync();
        }
    }
}
