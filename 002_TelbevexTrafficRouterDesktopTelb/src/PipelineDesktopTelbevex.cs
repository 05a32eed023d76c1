/*
 * Sets up a pipeline for a desktop backend that is reached either over Tcp, through an HTTP API
 * client authorised with a Microsoft interactive token, or over ADO, through a SQL connection.
 * Each constructor accepts only certain pairs of auth method and connection method and throws on
 * any other pair. Init sets the API address, caption, logging flag and token cache folder;
 * Init_ADO adds the SQL settings. The overridden steps each run the base step and then add to it:
 * connection outcome flags, qualification types, a placeholder or fetched database user, and a
 * lazily built API client. API_Refresh drops that client so the next build uses a fresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using TrafficTest = Telbevex.Ext.ADO.Connectivity.TrafficTest;
using Telbevex.TrafficRouter.Base;
using AuthMethods = Telbevex.TrafficRouter.Base.PipelineBase.AuthMethods;
using ConnMethods = Telbevex.TrafficRouter.Base.PipelineBase.ConnMethods;
using System.Net.Http;
using System.Threading;

using Microsoft.Identity.Client;
using static Telbevex.MSALInterop.Module1;
using Microsoft.Rest;
using Controller;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public class PipelineDesktopTelbevex : BaseADO.PipelineADO
    {
        #region logging variables/functions
        private static Log log;
        /// <summary>
        /// Writes only while log is non-null; otherwise the message is silently dropped.
        /// </summary>
        public static void WriteLog(string s)
        {
            if (log != null)
            {
                log.Write(s, true, true);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set by Step2_OpenPipeAndVersionCheck: true with an empty message on success, false with
        /// a built-up message on failure.
        /// </summary>
        public bool isValidConnection { get; private set; }
        public string isValidConnection_ErrorMsg { get; private set; }
        public List<User> LoadedTelbevexUsers { get; private set; } = new();
        public List<UserQualificationType> LoadedTelbevexQualificationTypes { get; private set; } = new();

        /// <summary>
        /// Built lazily by API_CreateApiIfNull and cleared by API_Refresh; the public setter lets a
        /// caller supply a client, which then stops API_CreateApiIfNull from building one.
        /// </summary>
        public DesktopTelbevexApiClient api { get; set; }
        #endregion

        #region Api Parameters
        private const string api_caption = "B2 Desktop AU 350 (Production)";
        private const string api_uri = "https://api-desktop.example/";
        #endregion

        #region Instantiations
        /// <summary>
        /// Accepts only MicrosoftInteractive, with Tcp or ADO; ADO uses trusted SQL with empty user
        /// and password. Init first sets AuthApi to the fixed address, then the last line replaces
        /// it with server, so here server is both the SQL server (for ADO) and the API base address
        /// that API_CreateApiIfNull uses.
        /// </summary>
        public PipelineDesktopTelbevex(AuthMethods authMethod, ConnMethods connMethod, string server) : base(authMethod, connMethod, Telbevex.Base.Objects.DbConnInfo.Category.TelbevexDesk, Telbevex.MSALInterop.Auth.AppContext.B2D) 
        {
            if (authMethod != AuthMethods.MicrosoftInteractive)
                throw new ArgumentException("Undefined connection parameters.");

            switch (connMethod)
            {
                case ConnMethods.Tcp:
                    Init(base.IsAdditionalLoggingEnabled);
                    break;
                case ConnMethods.ADO:
                    Init(base.IsAdditionalLoggingEnabled);
                    Init_ADO(server, "", "", useTrusted: true);
                    break;
                default:
                    throw new ArgumentException("Undefined connection parameters.");
            }

            AuthApi = server;
        }

        public PipelineDesktopTelbevex(AuthMethods authMethod, ConnMethods connMethod, string server, string user, string pass) : base(authMethod, connMethod, Telbevex.Base.Objects.DbConnInfo.Category.TelbevexDesk, Telbevex.MSALInterop.Auth.AppContext.B2D) 
        {
            // The connection method is checked before the auth method, so a non-ADO call throws a
            // plain Exception even when the auth method is also wrong.
            if (connMethod != ConnMethods.ADO)
                throw new Exception("ADO is the only connection method compatible with SQL authentication.");

            if (authMethod != AuthMethods.SQL)
                throw new ArgumentException("Undefined connection parameters.");
            
            // Additional logging is always off for SQL authentication.
            Init(false);
            Init_ADO(server, user, pass, false);
        }

        public PipelineDesktopTelbevex(AuthMethods authMethod, ConnMethods connMethod, bool IsAdditionalLoggingEnabled) : base(authMethod, connMethod, Telbevex.Base.Objects.DbConnInfo.Category.TelbevexDesk, Telbevex.MSALInterop.Auth.AppContext.B2D) 
        {
            // Tcp only, so no SQL fields are set and AuthApi keeps the fixed address from Init.
            if (connMethod != ConnMethods.Tcp)
                throw new ArgumentException("Undefined connection parameters.");

            Init(IsAdditionalLoggingEnabled);
        }

        public PipelineDesktopTelbevex(AuthMethods authMethod, ConnMethods connMethod, bool IsAdditionalLoggingEnabled, string telbevexServer, string telbevexUser, string telbevexPass, bool useTrusted) : base(authMethod, connMethod, Telbevex.Base.Objects.DbConnInfo.Category.TelbevexDesk, Telbevex.MSALInterop.Auth.AppContext.B2D) 
        {
            if (connMethod != ConnMethods.ADO)
                throw new ArgumentException("Undefined connection parameters.");

            Init(IsAdditionalLoggingEnabled);
            Init_ADO(telbevexServer, telbevexUser, telbevexPass, useTrusted);
        }

        /// <summary>
        /// Documents root plus a trailing backslash becomes the token cache folder.
        /// </summary>
        private void Init(bool IsAdditionalLoggingEnabled)
        {
            AuthApi = api_uri;
            AuthApiCaption = api_caption;
            this.IsAdditionalLoggingEnabled = IsAdditionalLoggingEnabled;

            MSALcache_dir = Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\";
            UserDetailsAvailableViaThisPipe = true;
        }

        private void Init_ADO(string telbevexServer, string telbevexUser, string telbevexPass, bool useTrusted)
        {
            // Reads ConnMethod as stored by the base constructor, so for a non-ADO pipeline the
            // SQL arguments are ignored without error.
            if (ConnMethod == ConnMethods.ADO)
            {
                // Null or empty server throws; the database name is fixed rather than taken from
                // arguments.
                if (telbevexServer == null || telbevexServer.Length == 0)
                    throw new ArgumentException("Undefined connection parameters. Server needs to be specified.");

                SQLServer = telbevexServer;
                SQLDatabase = "AEMaster1";
                SQLUser = telbevexUser;
                SQLPass = telbevexPass;
                SQLUseTrusted = useTrusted;
            }
        }
        #endregion
        
        #region step overrides

        /// <summary>
        /// Any failure after the base step, including a null root, is caught, so callers must check
        /// isValidConnection rather than expect an exception.
        /// </summary>
        protected override async Task Step2_OpenPipeAndVersionCheck()
        {
            await base.Step2_OpenPipeAndVersionCheck();

            try
            {
                var root = await AppStartupCalls.ConnectivityTestAndLoadRoot(this);
                if (root == null)
                    throw new Exception("Unable to load root.");
                Root = root;
            }
            catch(Exception x)
            {
                isValidConnection = false;
                isValidConnection_ErrorMsg = $"Error connecting to project via {ConnMethod}.";
                // Example: ADO with SQLServer "DB01" gives the header line, then "Error connecting
                // to 'db01'." and the exception message on separate lines.
                switch (ConnMethod)
                {
                    case ConnMethods.Tcp:
                        isValidConnection_ErrorMsg += $"{System.Environment.NewLine}{x.Message}";
                        break;
                    case ConnMethods.ADO:
                        if (SQLServer == null)
                            isValidConnection_ErrorMsg += $"{System.Environment.NewLine}This project's ADO properties were unavailable and is probably not configured to allow this type of connection.";
                        else
                            isValidConnection_ErrorMsg += $"{System.Environment.NewLine}Error connecting to '{SQLServer?.ToLower()}'.{System.Environment.NewLine}{x.Message}";
                        break;
                }
                // Returning here keeps the failure flag and message from being overwritten below.
                return;
            }

            isValidConnection = true;
            isValidConnection_ErrorMsg = "";
        }

        protected override async Task Step4_FetchUserDetailsFromTelbevexMaster()
        { 
            // The base step runs first; qualification types are loaded afterwards.
            await base.Step4_FetchUserDetailsFromTelbevexMaster();

            // A null result becomes an empty list, so callers can enumerate
            // LoadedTelbevexQualificationTypes without a null check.
            var qtypes = await UserCalls.GetQualificationTypes(this);
            LoadedTelbevexQualificationTypes = qtypes ?? new List<UserQualificationType>();
        }

        protected override async Task ADO_CreateDbConnIfNull()
        {
            await base.ADO_CreateDbConnIfNull();

            // Gives the connection a placeholder user until ADO_FetchUserDetailsFromTelbevexMaster
            // replaces it.
            if (db != null)
                db.User = new User() { D = "Empty default placeholder user" };

            // Temporary files go to a Temp folder under the documents root.
            db.TempDirectory = Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\Temp";
        }

        protected override async Task ADO_FetchUserDetailsFromTelbevexMaster()
        {
            // When no user comes back, the placeholder is restored, so db.User is non-null after
            // this step.
            currentUser = await base.ADO_FetchUserDetailsFromTelbevexMaster(db);
            if (currentUser != null)
            {
                db.User = currentUser;
            }
            else 
            { 
                db.User = new User() { D = "Empty default placeholder user" } ; 
            }
        }

        protected override async Task API_CreateApiIfNull()
        {
            // Reuses an existing client; only a null api triggers a build.
            if (api == null)
            {
                // Uses the access token from the current auth result, so auth must already hold a
                // result.
                TokenCredentials tcred = new TokenCredentials(auth.authResult.AccessToken);
                if (tcred == null)
                    return;

                string b2iapiurl = AuthApi;
                // TimeSpan(0, 10, 0) is ten minutes, which allows long-running API calls.
                var newClient = new HttpClient
                {
                    BaseAddress = new Uri(b2iapiurl),
                    Timeout = new TimeSpan(0, 10, 0)
                };

                // Passes the logging flag and the documents root folder on to the client.
                api = new DesktopTelbevexApiClient(b2iapiurl, newClient, tcred, IsAdditionalLoggingEnabled, Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\");
            }
        }

        protected override async Task API_FetchUserDetailsFromTelbevexMaster()
        {
            // Needs api already built; the user is identified by the oid, issuer, names and email
            // taken from the token claims, and the response is passed through A2B_Core.A2B_Obj.Go
            // before being stored as currentUser.
            currentUser = A2B_Core.A2B_Obj.Go(await api.UserCallsAuthenticatedUser_GETAsync(
                auth.userFromClaims.oid,
                auth.userFromClaims.iss,
                auth.userFromClaims.display_name,
                auth.userFromClaims.email_str,
                auth.userFromClaims.family_name,
                auth.userFromClaims.given_name));
        }

        protected override async Task API_Refresh()
        {
            // Clearing api first makes API_CreateApiIfNull build a new client with the current
            // access token instead of keeping the old one.
            this.api = null;
            await API_CreateApiIfNull();
        }
        #endregion
    }
}
