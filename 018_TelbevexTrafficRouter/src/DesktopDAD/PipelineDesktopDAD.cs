using System;
using System.Threading.Tasks;
using Telbevex.TrafficRouter.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base;
using Telbevex.Ext.ADO;
using Telbevex.MSALInterop.Auth;
using Telbevex.TrafficRouter.BaseADO;
using Microsoft.Rest;
using Newtonsoft.Json;


namespace Telbevex.TrafficRouter.DesktopDAD
{
    /// <summary>
    /// Adapts the base ADO pipeline to a desktop context. The constructor copies connection details
    /// and identifiers. Step 2 probes the connection by fetching layers and records the outcome in
    /// isValidConnection instead of throwing.
    /// </summary>
    public class PipelineDesktopDAD : PipelineADO
    {

        private const string api_caption = "DAD Desktop AU 350 (Production)";
        private const string api_uri = "https://routerapi.example/";
        private static Log log = null;

        /// <summary>
        /// Writes only when a Log has been assigned; otherwise the message is dropped.
        /// </summary>
        public static void WriteLog(string s)
        {
            if (log != null) log.Write(s, true, true);
        }

        /// <summary>
        /// Set by Step2_OpenPipeAndVersionCheck and stays false until that step succeeds.
        /// </summary>
        public bool isValidConnection { get; private set; }

        /// <summary>
        /// Empty after a successful check; otherwise holds the lowercased server name followed by
        /// the exception message.
        /// </summary>
        public string isValidConnection_ErrorMsg { get; private set; }

        public DesktopDADApiClient api { get; set; }

        public int teamTelbevex_id { get; set; }

        public int proj_id { get; set; }

        /// <summary>
        /// The base receives Category.Empty; the real category comes from Loaded_dbConnInfo when it
        /// is supplied.
        /// </summary>
        public PipelineDesktopDAD(PipelineBase.AuthMethods authMethod,
            PipelineBase.ConnMethods connMethod,
            bool IsAdditionalLoggingEnabled,
            DbConnInfo Loaded_dbConnInfo,
            Telbevex.Base.Objects.User currentUser,
            int teamTelbevex_id,
            int proj_id
            ) : base(authMethod, connMethod, DbConnInfo.Category.Empty, Telbevex.MSALInterop.Auth.AppContext.DesktopDAD)
        {
            // With null info, the SQL fields keep whatever values the base constructor left them.
            if (Loaded_dbConnInfo != null)
            {
                DataSourceCategory = Loaded_dbConnInfo.B;//The Enum
                // The ?. operator leaves each field null when its source value is missing, instead
                // of throwing.
                SQLServer = Loaded_dbConnInfo.ServerInternet?.vString();
                SQLDatabase = Loaded_dbConnInfo.Database?.vString();
                SQLUser = Loaded_dbConnInfo.User?.vString();
                SQLPass = Loaded_dbConnInfo.Pass?.vString();
            }

            this.currentUser = currentUser;
            this.teamTelbevex_id = teamTelbevex_id;
            this.proj_id = proj_id;

            AuthApi = api_uri;
            AuthApiCaption = api_caption;

            this.IsAdditionalLoggingEnabled = IsAdditionalLoggingEnabled;
            // The trailing backslash lets callers append file names directly.
            MSALcache_dir = Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\";
            UserDetailsAvailableViaThisPipe = false;
        }

        protected override async Task Step2_OpenPipeAndVersionCheck()
        {
            // The base step runs first so the pipe is open before the layer query.
            await base.Step2_OpenPipeAndVersionCheck();

            try
            {
                // Serves as a connectivity probe: any exception marks the connection invalid and
                // returns early, so the success flags below are set only when the call completes.
                await GeneralCalls.GetLayers_v130(this);
            }
            catch (Exception e)
            {
                isValidConnection = false;
                isValidConnection_ErrorMsg = $"Error connecting to '{SQLServer?.ToLower()}'.{Environment.NewLine}{e.Message}";
                return;
            }

            isValidConnection = true;
            isValidConnection_ErrorMsg = "";
        }

        protected override async Task ADO_CreateDbConnIfNull()
        {
            await base.ADO_CreateDbConnIfNull();

            // Guards the assignments below against dereferencing a null connection.
            if (db == null) throw new Exception("Creation of connection to the database failed.");

            if (currentUser != null)
                db.User = currentUser;
            else
                db.User = new Telbevex.Base.Objects.User() { D = "Empty default placeholder user" };

            db.TempDirectory = Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\Temp";
        }

        protected override async Task API_CreateApiIfNull()
        {
            // Reuses an existing client; API_Refresh clears api to force a rebuild.
            if (api != null) return;
            // Depends on auth.authResult having been filled by an earlier authentication step.
            var credentials = new TokenCredentials(auth.authResult.AccessToken);
            if (credentials == null) return;

            var baseUri = AuthApi;
            // The timeout TimeSpan(0, 10, 0) equals 600 seconds.
            var httpClient = new System.Net.Http.HttpClient()
            {
                BaseAddress = new Uri(baseUri),
                Timeout = new TimeSpan(0, 10, 0),
            };

            api = new DesktopDADApiClient(baseUri, httpClient, credentials, this.IsAdditionalLoggingEnabled, Telbevex.Ext.ADO.Module1.MyDocumentsRoot() + @"\");
        }

        protected override Task API_FetchUserDetailsFromTelbevexMaster()
        {
            return null;
        }

        protected override async Task API_Refresh()
        {
            // Clearing api first makes API_CreateApiIfNull build a new client with the current
            // access token.
            api = null;
            await API_CreateApiIfNull();

        }
    }
}
