using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.MSALInterop;
using Microsoft.Identity.Client;
using AppContext = Telbevex.MSALInterop.Auth.AppContext;

namespace Telbevex.Api.ActivityExchange.Session
{
    public abstract class PipelineAPI : PipelineBase, ICurrentUserContext
    {
        /// <summary>
        /// Ensure we have a valid API connection
        /// </summary>
        /// <returns></returns>
        protected abstract Task API_CreateApiIfNull();
        /// <summary>
        /// Refresh our API connection
        /// </summary>
        /// <returns></returns>
        protected abstract Task API_Refresh();
        /// <summary>
        /// Fetch user details from TelbevexMaster
        /// </summary>
        /// <returns></returns>
        protected abstract Task API_FetchUserDetailsFromTelbevexMaster();

        public string? AuthApi { get; set; }
        public string? AuthApiCaption { get; set; }

        public bool IsAdditionalLoggingEnabled { get; set; }

        public PipelineAPI(AuthMethods authMethod, ConnMethods connMethod, DbConnInfo.Category dataSourceCategory, AppContext appContext) : base(authMethod, connMethod, dataSourceCategory)
        {
            MSALAppContext = appContext;
        }

        protected override async Task Step4_FetchUserDetailsFromTelbevexMaster()
        {
            switch (ConnMethod)
            {
                case ConnMethods.API:
                    Step1Log += Environment.NewLine + "API verifying user.";
                    await API_FetchUserDetailsFromTelbevexMaster();
                    Step1Log += Environment.NewLine + "API user verified successfully.";
                    break;
                default:
                    throw new InvalidOperationException("Connection method unsupported for this operation.");
            }
        }

        protected override async Task Step2_OpenPipeAndVersionCheck()
        {
            switch (ConnMethod)
            {
                case ConnMethods.API:
                    Step1Log += Environment.NewLine + "Checking reference to API, creating if necessary.";
                    await API_CreateApiIfNull();
                    Step1Log += Environment.NewLine + "API reference check completed successfully.";
                    break;
                default:
                    throw new InvalidOperationException("Connection method unsupported for this operation.");
            }
        }

        public async Task RefreshTokenIfNeeded()
        {
            // Only MSAL sessions have tokens; the simulator and other methods return with api
            // unchanged.
            if (AuthMethod != AuthMethods.AzureB2CWithMSAL)
            {
                // No per-request token to refresh.
                return;
            }
            if (auth == null)
            {
                // Pipelines that never call Step1to4_SignIn have no auth yet, so there is
                // nothing to refresh and the API-binding step is skipped too.
                return;
            }
            // False also covers a token that is still valid, so the else branch must create a
            // missing client.
            bool tokenWasRefreshed = await TokenRefresher.RefreshTokenIfNeeded(auth);
            // Either the token was just refreshed (recycle the existing connection so it carries
            // the new bearer) or the connection may be null because sign-in just succeeded and we
            // need to bind a fresh one. Both paths hit API_CreateApiIfNull to keep .api non-null.
            if (tokenWasRefreshed)
                await API_Refresh();
            else
                await API_CreateApiIfNull();
        }

        public async Task<TrafficRouterCallInfo> RefreshTokenIfNeeded(TrafficRouterCallInfo callinfo)
        {
            if (AuthMethod != AuthMethods.AzureB2CWithMSAL)
            {
                // No per-request token to refresh.
                return callinfo;
            }
            if (auth == null)
            {
                // Pipelines that never call Step1to4_SignIn have no auth yet — nothing to refresh and
                // nothing to API-bind (parity with the non-timed RefreshTokenIfNeeded overload).
                return callinfo;
            }
            // Baseline is set before the refresh so the following timestamps measure its cost.
            callinfo.SetBaselineTimestamp("Refreshing auth token...");
            bool tokenWasRefreshed = await TokenRefresher.RefreshTokenIfNeeded(auth);
            callinfo.AddTimestamp($"Auth token refreshed, refreshed = {tokenWasRefreshed}.");
            if (tokenWasRefreshed)
            {
                // If we refreshed the auth token we need to refresh our api connection to use the new token.
                await API_Refresh();
                callinfo.AddTimestamp("API connection was refreshed.");
            }
            else
            {
                // If we didnt refresh our token, it could be because we just connected through MSAL
                // so we need to create our connection instead. We want to maintain an existing connection
                // if not refreshing our token.
                await API_CreateApiIfNull();
                callinfo.AddTimestamp("API connection checked/created.");
            }
            return callinfo;
        }

        public override async Task Step1to4_SignIn(Auth auth)
        {
            IsSignedIn = false;
            Step1Log = $"Sign In - Begin ({AuthMethod})";
            // Save the created Auth instance for later use.
            this.auth = auth;

            if (AuthMethod == AuthMethods.AzureB2CWithMSAL)
            {
                // Call into the async code to get the resource token.
                await MSAL_SignIn();
                // A failed sign-in returns quietly with IsSignedIn false; callers must check it,
                // no exception is raised.
                if (IsSignedIn)
                {
                    Step1Log += Environment.NewLine + $"Moving to step 2";
                    // Builds the API client, so api is non-null only after a successful sign-in.
                    await Step2_OpenPipeAndVersionCheck();
                    if (UserDetailsAvailableViaThisPipe)
                    {
                        Step1Log += Environment.NewLine + $"Moving to step 4";
                        await Step4_FetchUserDetailsFromTelbevexMaster();
                    }
                }
                return;
            }
            // Any auth method other than AzureB2CWithMSAL is rejected here.
            throw new InvalidOperationException("Connection method unsupported for this operation.");
        }

        public override async Task SignOut()
        {
            IsSignedIn = false;
            if (AuthMethod == AuthMethods.AzureB2CWithMSAL)
            {
                await MSAL_SignOut();
            }
        }

        public AppContext MSALAppContext { get; set; }
        public string? MSALcache_dir { get; set; }
        /// <summary>
        /// Email of the account last used to sign in, passed on as the sign-in hint.
        /// </summary>
        public string? MSALpreviousSignInName { get; set; }
        /// <summary>
        /// If true, when the silent attempt fails we abort sign-in instead of falling back to
        /// interactive. Used when the caller is in a non-interactive context. Default false
        /// keeps the interactive fallback.
        /// </summary>
        public bool MSALsilentOnly { get; set; }
        public Auth? auth { get; set; }

#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
        #region MSAL
        private async Task MSAL_SignIn()
        {
            // Ensure
            if (MSALAppContext == default(AppContext))
            {
                var message = "Application context has not been set, unable to sign-in.";
                Step1Log += Environment.NewLine + message;
                throw new InvalidOperationException(message);
            }

            #region BEGIN SILENT SIGN IN
            // Exceptions are swallowed; success is judged only by IsSignedIn afterwards.
            try
            {
                await MSAL_SignIn(isSilent: true);
            }
            catch (Exception)
            {
                // MSAL_SignIn handles MsalException scenarios for silent sign-in.
            }
            #endregion END SILENT SIGN IN

            #region IF SILENT NOT SUCCESSFUL, BEGIN INTERACTIVE HERE ...
            // Silent sign-in was unsuccessful, do an interactive one.
            if (!IsSignedIn && !MSALsilentOnly)
            {
                try
                {
                    await MSAL_SignIn(isSilent: false);
                }
                catch (Exception)
                {
                    // MSAL_SignIn handles MsalException scenarios for interactive sign-in.
                }
            }
            #endregion END INTERACTIVE IF SILENT FAILED
        }

        private async Task MSAL_SignIn(bool isSilent)
        {
            bool isSignedIn;
            try
            {
                Step1Log += $"{Environment.NewLine}{MSALcache_dir}" + $"Silent={isSilent}";
                Step1Log += $"{Environment.NewLine}" + $"Connecting to Azure B2C";
                // auth must be set by Step1to4_SignIn before this runs.
                isSignedIn = await auth.ConnectToAzure(isSilent, MSALpreviousSignInName);
                Step1Log += $"{Environment.NewLine}" + $"Connected to Azure B2C ({isSignedIn})";

                // Claims without an email are rejected and signed out; missing claims still count
                // as signed in.
                if (auth.userFromClaims != null )
                {
                    if (auth.userFromClaims.email_str == null)
                    {
                        Step1Log += Environment.NewLine + "Error, Invalid Claim: (email_str was null)";
                        await SignOut();
                        IsSignedIn = false;
                        // Returns before the final assignment so IsSignedIn stays false.
                        return;
                    }
                    Step1Log += Environment.NewLine + "Claim: (" + auth.userFromClaims.email_str + ")";
                }

                // Set true even when ConnectToAzure returned false; the final assignment below
                // applies that result.
                IsSignedIn = true;
            }
            catch (MsalException msalException)
            {
                isSignedIn = false;
                Step1Log += Environment.NewLine + $"MsalException: " + msalException.Message;

                // This is (an) MSAL's way of saying the user explicitly hit cancel.
                if (msalException.Message.Contains("AADB2C90080"))
                {
                    await SignOut(); // User cancelled, sign out for a fresh start next time.
                }

                // Password reset requested.
                else if (msalException.Message.Contains("AADB2C90118"))
                {
                    await auth.ResetPassword();                    
                }

                // Anything else besides "User clicked cancel button" is probably something to handle in the client.
                else if (msalException.ErrorCode != "authentication_canceled")
                {
                    string message = msalException.Message;
                    if (msalException.InnerException != null)
                    {
                        // The built message is not logged or returned; only the outer message was
                        // logged above.
                        message += $"Inner Exception : {msalException.InnerException.Message}";
                    }
                }
            }
            catch (Exception ex)
            {
                isSignedIn = false;
                Step1Log += Environment.NewLine + $"Exception: " + ex.Message;
            }
            // Overwrites the earlier true with the connect result, so a false connect ends signed
            // out.
            IsSignedIn = isSignedIn;
            return;
        }

        private async Task MSAL_SignOut()
        {
            // Ensure
            if (auth != null)
            {
                try
                {
                    await auth.SignOut();
                }
                finally
                {
                    // Hard-clear our token cache so the next login does not silently reuse
                    // stale account state.
                    auth.DeleteTokenCacheFile();
                }
            }
            if (currentUser != null)
                currentUser = null;
        }

        #endregion MSAL
#pragma warning restore CS8600 // Converting null literal or possible null value to non-nullable type.
    }
}
