/*
 * Signs users in to an Azure AD B2C tenant through MSAL for several client apps. The Auth
 * constructor picks a client id, scopes and cache file name from the AppContext, then calls the
 * subclass's CreatePCA to build the public client application. For every context from AdminClient
 * to AdminClient_AE it also hooks TokenCacheHelper onto the token cache, which keeps the cache in
 * an encrypted file. ConnectToAzure reads the cached accounts and gets a token either silently or
 * through the subclass's interactive flow, then keeps the access token and its claims. EditProfile
 * and ResetPassword run the other B2C user flows on the same pca. AuthB2C holds the tenant, policy
 * and scope data, and Helpers matches accounts to a policy and decodes token payloads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using Telbevex.Base;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Telbevex.MSALInterop
{
    /// <summary>
    /// Base class for signing in through MSAL for the different client apps.
    /// </summary>
    public abstract class Auth
    {
        /// <summary>
        /// Drives the clientId switch, the scope choice, the cache file name and whether the file
        /// cache is used.
        /// </summary>
        public AppContext appContext;
        public string authority;
        /// <summary>
        /// Set by the silent branch of ConnectToAzure and reset to null by SignOut. ConnectToAzure
        /// reads AccessToken from it after either branch, so the interactive path relies on
        /// FetchInteractiveAuthResult to assign it first.
        /// </summary>
        public AuthenticationResult authResult;
        public bool loggingEnabled;
        /// <summary>
        /// Assigned by the subclass inside CreatePCA. Every method here dereferences it, and the
        /// constructor needs its UserTokenCache right after CreatePCA returns.
        /// </summary>
        public IPublicClientApplication pca;
        public UserFromClaims userFromClaims;
        public string[] scopes;
        public string userDir;
        /// <summary>
        /// Passed to WithParentActivityOrWindow by both interactive flows. The three-argument
        /// constructor leaves it null.
        /// </summary>
        public object parentActivity;

        /// <summary>
        /// Called from the base constructor, so the subclass constructor body has not run yet and
        /// its own fields still hold their initial values. clientId, scopes and userDir are already
        /// set at that point.
        /// </summary>
        protected abstract void CreatePCA(string RedirectUri);
        /// <summary>
        /// ConnectToAzure calls this only after SignOut has emptied the cache. The override must
        /// leave the result in authResult.
        /// </summary>
        protected abstract Task FetchInteractiveAuthResult(string previousSignInName);

        /// <summary>
        /// True only when the constructor attached the file serialization. DeleteTokenCacheFile
        /// uses it to skip file deletion entirely.
        /// </summary>
        public bool UsesFileCache { get; private set; }

        /// <summary>
        /// Holds a copy of authResult.AccessToken, stored after each successful ConnectToAzure.
        /// </summary>
        public string token { get; set; }

        public string clientId
        {
            get
            {
                // Every desktop context shares one app registration, and so do both admin
                // contexts. Any context without a case reaches the default and throws.
                switch (appContext)
                {
                    case AppContext.DesktopClient_Telbevex:
                    case AppContext.DesktopClient_AE:
                    case AppContext.DesktopClient_DAD:
                    case AppContext.DesktopClient_Intelligence:
                        return AuthB2C.clientId_desktopapp;
                    case AppContext.MobileClient:
                        return AuthB2C.clientId_mobileapp;
                    case AppContext.AdminClient:
                    case AppContext.AdminClient_AE:
                        return AuthB2C.clientId_adminapp;
                    default:
                        throw new Exception("Undefined application context.");
                }
            }
        }

        /// <summary>
        /// Extension point for the edit-profile flow only, since EditProfile is the one caller. The
        /// default returns the builder unchanged.
        /// </summary>
        protected virtual AcquireTokenInteractiveParameterBuilder ConfigureInteractive(AcquireTokenInteractiveParameterBuilder builder)
        {
            return builder;
        }

        /// <summary>
        /// Only the file name: the folder comes from SignInCacheRules.CacheFilePath in the
        /// constructor. Admin contexts switch it to the admin name; other contexts keep this
        /// default.
        /// </summary>
        protected string cacheFile = "msalcache2.bin3";

        /// <summary>Without a parent window (the desktop sign-in embeds its own view).</summary>
        public Auth(AppContext appContext, string userDir, bool loggingEnabled) : this(appContext, userDir, loggingEnabled, null) { }

        public Auth(AppContext appContext, string userDir, bool loggingEnabled, object parentActivity)
        {
            this.appContext = appContext;
            this.loggingEnabled = loggingEnabled;
            this.parentActivity = parentActivity;

            // The one-argument GetScopes only recognises the mobile and admin app ids. Contexts
            // that need a specific API therefore pass one, for example DesktopClient_DAD gives
            // GetScopes(desktop app id, DAD api id), which is read and write scopes under the
            // tenant for that API.
            switch (appContext)
            {
                case AppContext.AdminClient:
                case AppContext.AutoMaintenance:
                    cacheFile = "admincache.bin3";
                    scopes = AuthB2C.GetScopes(clientId);
                    break;
                case AppContext.AdminClient_AE:
                    cacheFile = "admincache.bin3";
                    scopes = AuthB2C.GetScopes(clientId, AuthB2C.clientId_api_desktopAE1);
                    break;
                case AppContext.DesktopClient_Telbevex:
                    scopes = AuthB2C.GetScopes(clientId, AuthB2C.clientId_api_desktopTelbevex1);
                    break;
                case AppContext.DesktopClient_AE:
                    scopes = AuthB2C.GetScopes(clientId, AuthB2C.clientId_api_desktopAE1);
                    break;
                case AppContext.DesktopClient_DAD:
                    scopes = AuthB2C.GetScopes(clientId, AuthB2C.clientId_api_desktopDAD1);
                    break;
                case AppContext.DesktopClient_Intelligence:
                    scopes = AuthB2C.GetScopes(clientId, AuthB2C.clientId_api_intelligence1);
                    break;
                default:
                    scopes = AuthB2C.GetScopes(clientId);
                    break;
            }

            this.userDir = userDir;
            string redirectUri = "msal" + clientId + "://auth";

            // This timestamp header is written whenever userDir is non-empty, even with logging
            // disabled, unlike CustomLoggingWriteMessage.
            if (userDir != null && userDir.Length > 0)
            {
                var log = new Log(Path.Combine(userDir, "LoginResultExtended.txt"));
                log.Write(DateTime.Now.ToLongDateString() + " - " + DateTime.Now.ToLongTimeString(), false, true);
                log.Write($"Logging enabled? {loggingEnabled} to {userDir}", true, true);
            }

            CreatePCA(redirectUri);

            CustomLoggingWriteMessage($"Creating auth context with:\r\n            B2C authority: {AuthB2C.Authority}\r\n            Client id: {clientId}\r\n            Redirect uri: {redirectUri}");
            // scopes is null when GetScopes met a client id outside its switch.
            if (scopes == null)
            {
                CustomLoggingWriteMessage("** Scopes are NULL **");
            }
            else
            {
                foreach (var scope in scopes)
                {
                    CustomLoggingWriteMessage(scope);
                }
            }

            // The test compares enum numbers, so it covers 4 through 10. That is both admin
            // contexts, AutoMaintenance and all four desktop contexts; only MobileClient (3) keeps
            // MSAL's in-memory cache.
            if (appContext >= AppContext.AdminClient && appContext <= AppContext.AdminClient_AE)
            {
                // CacheFilePath is static and is read on every cache access, so the most recently
                // constructed Auth decides which file all instances use. It must be set before the
                // hooks fire.
                TokenCacheHelper.CacheFilePath = Telbevex.Base.Business.SignInCacheRules.CacheFilePath(userDir, cacheFile);
                TokenCacheHelper.EnableSerialization(pca.UserTokenCache);
                UsesFileCache = true;
            }
        }

        /// <summary>
        /// Has the shape of an MSAL logging callback. It always writes to the console but writes to
        /// the file only when CustomLoggingWriteMessage's checks pass.
        /// </summary>
        protected void CustomLoggingMethod(LogLevel level, string message, bool containsPii)
        {
            Console.WriteLine($"MSAL {level} {containsPii} {message}");
            CustomLoggingWriteMessage($"MSAL {level} {containsPii} {message} {Environment.NewLine}");
        }

        protected void CustomLoggingWriteMessage(string message)
        {
            // Logging needs both the flag and a non-empty userDir; otherwise messages are silently
            // dropped.
            if (!loggingEnabled || userDir == null || userDir.Length == 0)
            {
                return;
            }
            new Log(Path.Combine(userDir, "LoginResultExtended.txt")).Write(message + " " + Environment.NewLine, true, true);
        }

        /// <summary>
        /// Returns true once a token is stored, and false when silent sign-in has nothing to use,
        /// when the user cancels or forgot their password, or on client-side MSAL errors.
        /// UI-required, other service and unexpected exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> ConnectToAzure(bool isSilent, string previousSignInName)
        {
            IEnumerable<IAccount> accounts;
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            CustomLoggingWriteMessage("MSALInteropConnect.Start :) ");

            try
            {
                // Reading accounts triggers TokenCacheHelper's before-access hook, which loads the
                // cache file.
                accounts = await pca.GetAccountsAsync();
            }
            catch (Exception ex)
            {
                CustomLoggingWriteMessage("MSALInteropConnect.Unhandled exception encountered getting accounts.");
                CustomLoggingWriteMessage("It might be a roaming profile issue, set a custom working directory and/or contact support.");
                CustomLoggingWriteMessage(ex.Message);
                if (ex.InnerException != null)
                {
                    CustomLoggingWriteMessage(ex.InnerException.Message);
                }
                CustomLoggingWriteMessage(ex.StackTrace);

                // Deletes the cache file only when the file cache is on, then retries once so an
                // unreadable file does not block sign-in.
                if (UsesFileCache)
                {
                    CustomLoggingWriteMessage("MSALInteropConnect. Attempting to delete cache file.");
                    CustomLoggingWriteMessage(DeleteTokenCacheFile() ? "MSALInteropConnect. Cache file deleted successfully." : "MSALInteropConnect. Cache file deletion failed.");
                }

                try
                {
                    accounts = await pca.GetAccountsAsync();
                }
                catch (Exception ex2)
                {
                    CustomLoggingWriteMessage("MSALInteropConnect. Getting accounts failed again. " + ex2.Message);
                    // An empty list lets the flow go on. A silent attempt then returns false
                    // unless a previous sign-in name was given.
                    accounts = Enumerable.Empty<IAccount>();
                }
            }

            // Set by the before-access hook during the account reads above. It stays null when the
            // file loaded or did not exist.
            string loadProblem = TokenCacheHelper.LastLoadProblem;
            if (loadProblem != null)
            {
                CustomLoggingWriteMessage("MSALInteropConnect. The saved sign-in could not be read: " + loadProblem);
            }

            // More than one cached account is treated as ambiguous, and SignOut removes all of
            // them from the cache.
            if (accounts != null && accounts.Count() > 1)
            {
                CustomLoggingWriteMessage("Multiple cached accounts discovered: ");
                foreach (var cachedAccount in accounts)
                {
                    CustomLoggingWriteMessage(" - " + cachedAccount.ToString());
                }
                await SignOut();
            }

            CustomLoggingWriteMessage($"MSALInteropConnect.FirstAccount? @ {stopWatch.ElapsedMilliseconds / 1000L}");
            // Null when the list is empty, which sends a silent attempt to the sign-in-name path.
            IAccount firstAccount = accounts.FirstOrDefault();

            try
            {
                try
                {
                    if (isSilent)
                    {
                        CustomLoggingWriteMessage($"MSALInteropConnect.AcquireTokenSilent @ {stopWatch.ElapsedMilliseconds / 1000L}");
                        // With no cached account, the overload taking a login hint is used. With
                        // neither an account nor a name, it returns false without calling MSAL.
                        if (firstAccount == null)
                        {
                            if (previousSignInName == null)
                            {
                                return false;
                            }
                            authResult = await pca.AcquireTokenSilent(scopes, previousSignInName).ExecuteAsync();
                        }
                        else
                        {
                            authResult = await pca.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();
                        }
                    }
                    else
                    {
                        CustomLoggingWriteMessage($"MSALInteropConnect.SignOut @ {stopWatch.ElapsedMilliseconds / 1000L}");
                        // Clearing the cache first leaves only the newly signed-in account in it.
                        await SignOut();
                        CustomLoggingWriteMessage($"MSALInteropConnect.AcquireTokenInteractive @ {stopWatch.ElapsedMilliseconds / 1000L}");
                        await FetchInteractiveAuthResult(previousSignInName);
                        CustomLoggingWriteMessage($"MSALInteropConnect.AcquireTokenInteractive Success @ {stopWatch.ElapsedMilliseconds / 1000L}");
                    }
                }
                catch (MsalUiRequiredException exMsal)
                {
                    CustomLoggingWriteMessage($"MSALInteropConnect.exMsal @ {stopWatch.ElapsedMilliseconds / 1000L} {exMsal.StackTrace} ");
                    // Rethrown so the caller can fall back to an interactive sign-in.
                    throw;
                }
                catch (MsalServiceException exMsal2)
                {
                    CustomLoggingWriteMessage($"MSALInteropConnect.exMsal2 @ {stopWatch.ElapsedMilliseconds / 1000L}");
                    // B2C reports the user flow outcome only inside the message text, so it is
                    // matched by error code. After the reset flow it returns false, so the caller
                    // must start sign-in again.
                    if (exMsal2.Message.Contains("AADB2C90118"))
                    {
                        CustomLoggingWriteMessage("The user has forgotten their password.");
                        await ResetPassword();
                        return false;
                    }
                    if (exMsal2.Message.Contains("AADB2C90091"))
                    {
                        CustomLoggingWriteMessage("The user has cancelled entering self-asserted information.");
                        return false;
                    }
                    throw;
                }
                catch (MsalClientException exMsal3)
                {
                    CustomLoggingWriteMessage($"MSALInteropConnect.exMsal3 @ {stopWatch.ElapsedMilliseconds / 1000L}");
                    CustomLoggingWriteMessage(exMsal3.ToString());
                    // Client-side MSAL failures are logged in full and reported only as a false
                    // result.
                    return false;
                }
                catch (Exception ex)
                {
                    CustomLoggingWriteMessage("MSALInteropConnect.Unhandled exception encountered.");
                    CustomLoggingWriteMessage(ex.Message);
                    if (ex.InnerException != null)
                    {
                        CustomLoggingWriteMessage(ex.InnerException.Message);
                    }
                    CustomLoggingWriteMessage(ex.StackTrace);
                    throw;
                }
            }
            finally
            {
                // Runs on every return and throw, so each attempt logs its duration in whole
                // seconds.
                CustomLoggingWriteMessage($"MSALInteropConnect took {stopWatch.ElapsedMilliseconds / 1000L} seconds");
            }

            token = authResult.AccessToken;
            // The token is parsed again for its claims. A new object here is never null, so its
            // summary is always logged.
            userFromClaims = new UserFromClaims(authResult.AccessToken);
            if (userFromClaims != null)
            {
                CustomLoggingWriteMessage("MSALInteropConnect userFromClaims = " + userFromClaims.ToString());
            }
            return true;
        }

        public async Task EditProfile()
        {
            try
            {
                IEnumerable<IAccount> accounts = await pca.GetAccountsAsync();
                // Null when no cached account's id carries the edit-profile policy; the flow then
                // runs without a preselected account.
                IAccount account = Helpers.GetAccountByPolicy(accounts, AuthB2C.PolicyEditProfile);
                var builder = pca.AcquireTokenInteractive(scopes)
                    .WithAccount(account)
                    .WithB2CAuthority(AuthB2C.AuthorityEditProfile)
                    .WithParentActivityOrWindow(parentActivity)
                    .WithPrompt(Prompt.NoPrompt);
                await ConfigureInteractive(builder).ExecuteAsync();
            }
            catch (MsalException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                // The user closed the profile editor.
            }
        }

        public async Task ResetPassword()
        {
            try
            {
                CustomLoggingWriteMessage("ResetPassword.Start");
                IEnumerable<IAccount> accounts = await pca.GetAccountsAsync();
                IAccount account = Helpers.GetAccountByPolicy(accounts, AuthB2C.PolicyResetPassword);
                await pca.AcquireTokenInteractive(scopes)
                    .WithAccount(account)
                    .WithB2CAuthority(AuthB2C.AuthorityResetPassword)
                    .WithParentActivityOrWindow(parentActivity)
                    .ExecuteAsync();
                CustomLoggingWriteMessage("ResetPassword.Success");
            }
            catch (Exception ex)
            {
                // Non-MSAL exceptions give null here and are rethrown. Because of this, a failing
                // reset started from ConnectToAzure surfaces as an exception rather than as false.
                if ((ex as MsalException)?.ErrorCode == "authentication_canceled")
                {
                    CustomLoggingWriteMessage("ResetPassword.Cancelled");
                }
                else
                {
                    CustomLoggingWriteMessage("ResetPassword.Error " + ex.Message);
                    throw;
                }
            }
        }

        public bool DeleteTokenCacheFile()
        {
            // Returns true without touching the disk when no file cache is in use.
            return !UsesFileCache || TokenCacheHelper.DeleteCacheFile();
        }

        public static (List<string>, List<string>) ClearTokenCacheFiles(string cacheDir)
        {
            // Returns the cleared and failed file names. Both lists are empty when the folder is
            // missing or blank.
            return TokenCacheHelper.DeleteCacheFilesIn(cacheDir);
        }

        public async Task SignOut()
        {
            IEnumerable<IAccount> accounts = await pca.GetAccountsAsync();
            CustomLoggingWriteMessage("Signing out...");
            if (accounts != null && accounts.Count() > 1)
            {
                CustomLoggingWriteMessage("Multiple cached accounts discovered: ");
            }
            foreach (var account in accounts)
            {
                CustomLoggingWriteMessage(" - Signing out account: " + account.ToString());
                // Removes each cached account one at a time, then clears authResult so no stale
                // result remains.
                await pca.RemoveAsync(account);
            }
            authResult = null;
        }

        /// <summary>
        /// The numbers matter: the constructor tests a numeric range, so renumbering or inserting a
        /// value changes which contexts get the file cache.
        /// </summary>
        public enum AppContext : int
        {
            MobileClient = 3,
            AdminClient = 4,
            AutoMaintenance = 5,
            DesktopClient_Telbevex = 6,
            DesktopClient_AE = 7,
            DesktopClient_DAD = 8,
            DesktopClient_Intelligence = 9,
            AdminClient_AE = 10,
        }
    }

    /// <summary>
    /// Static fields initialise in textual order, so AuthorityBase must stay below
    /// AzureADB2CHostname and tenant, and the Authority strings below AuthorityBase.
    /// </summary>
    public static class AuthB2C
    {
        //errors https://learn.microsoft.com/en-us/azure/active-directory-b2c/troubleshoot-with-app-insights#sign-up-errors

        public const string clientId_api_desktopDAD1 = "<dad-api-client-id>";

        public const string clientId_api_intelligence1 = "<intelligence-api-client-id>";

        private const string clientId_api_admincore = "<admin-api-client-id>";

        private const string clientId_api_mobile1 = "<mobile-api-client-id>";
        public const string clientId_api_desktopTelbevex1 = "<desktop-api-client-id>";
        public const string clientId_api_desktopAE1 = "<desktop-ae-api-client-id>";
        public const string clientId_mobileapp = "<mobile-app-client-id>";
        public const string clientId_desktopapp = "<desktop-app-client-id>";
        public const string clientId_web = "<web-app-client-id>";
        public const string clientId_adminapp = "<admin-app-client-id>";


        public static string AzureADB2CHostname = "sampletenant.b2clogin.example";
        public static string tenant = "sampletenant.onmicrosoft.example";  

        public static string PolicyEditProfile = "B2C_1_edit_profile2";
        public static string PolicyResetPassword = "B2C_1_Reset";
        public static string PolicySignUpSignIn = "B2C_1_SignUpOrIn";

        public static string AuthorityBase = $"https://{AzureADB2CHostname}/tfp/{tenant}/";

        public static string Authority = AuthorityBase + PolicySignUpSignIn;
        public static string AuthorityEditProfile = AuthorityBase + PolicyEditProfile;
        public static string AuthorityResetPassword = AuthorityBase + PolicyResetPassword;

        public static string[] GetScopes(string clientId_app)
        {
            // What scopes do we request?
            var scopes = new List<String>();
            // The case labels must be constants, which is why the client ids are const rather than
            // static fields. Any other id returns null instead of an empty array.
            switch(clientId_app)
            {
                case clientId_mobileapp:
                    // Mobile (and web) clients may request scopes on any of their registered APIs thru 4 different interfaces
                    scopes.Add($"https://{tenant}/{clientId_api_mobile1}/read");
                    scopes.Add($"https://{tenant}/{clientId_api_mobile1}/write");
                    break;
                case clientId_adminapp:
                    scopes.Add($"https://{tenant}/{clientId_api_admincore}/read");
                    scopes.Add($"https://{tenant}/{clientId_api_admincore}/write");
                    break;
                default:
                    return null;
            }

            return scopes.ToArray();
        }
        public static string[] GetScopes(string clientId_app, string clientId_api)
        {
            // Desktop apps CANNOT request scopes on any of their registered APIs
            // except via the default interface (which doesn't appear to be working anyway).
            // Instead, the specific Telbevex or AE (or DAD) API clientId must be hard-coded
            // for the Desktop apps.  Due to this protocol, the LorvoTec APIs are
            // unable to know if a user or admin is logging in from the desktop or web based
            // client app, since all of them request the same LorvoTec API clientId.
            var scopes = new List<string>();
            // Both the desktop and admin app ids get read and write scopes on whichever API is
            // passed in. Any other app id returns null.
            switch(clientId_app)
            {
                case clientId_desktopapp:
                case clientId_adminapp:
                    scopes.Add($"https://{tenant}/{clientId_api}/read");
                    scopes.Add($"https://{tenant}/{clientId_api}/write");
                    break;  
                default:    // Web not yet tested.
                    return null;
            }

            return scopes.ToArray();
        }
      }
    /// <summary>
    /// Exposes utility methods to work with MSAL.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Searches a list of accounts for a specific B2C user flow.
        /// </summary>
        /// <param name="accounts">List of <see cref="IAccount"/>s to search.</param>
        /// <param name="policy">B2C user flow to search for.</param>
        /// <returns><see cref="IAccount"/> that matches the policy.</returns>
        public static IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            // Assumes an ObjectId whose part before the first dot ends with the policy name. For
            // "abc-b2c_1_reset.xyz" the part is "abc-b2c_1_reset", which matches "B2C_1_Reset"
            // lowercased. Only the policy is lowercased, so the identifier must already be
            // lowercase to match.
            foreach (var account in accounts)
            {
                string userIdentifier = account.HomeAccountId.ObjectId.Split('.')[0];
                if (userIdentifier.EndsWith(policy.ToLower())) return account;
            }

            // Null also for an empty list; callers pass it straight to WithAccount.
            return null;
        }

        /// <summary>
        /// Parses the idToken for debugging purposes.
        /// </summary>
        /// <param name="idToken">ID token to parse.</param>
        /// <returns>Parsed JObject.</returns>
        public static JObject ParseIdToken(string idToken)
        {

            // Get the piece with actual user info
            idToken = idToken.Split('.')[1];
            // The second dot-separated segment of a JWT is the payload, which is base64url without
            // padding.
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        /// <summary>
        /// Decode a base64 encoded string.
        /// </summary>
        /// <param name="s">Base64 encoded string to decode.</param>
        /// <returns>Decoded string.</returns>
        public static string Base64UrlDecode(string s)
        {
            // Converts the URL-safe alphabet back to standard base64 and pads to a multiple of
            // four. A 10-character input gets (4 - 2) % 4 = 2 '=' characters. An 8-character input
            // gets (4 - 0) % 4 = 0.
            s = s.Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            // Count() over a byte array equals its Length, so the whole buffer is decoded as
            // UTF-8.
            return System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
        }
    }
}
