/*
 * Connects the desktop app to project data, either directly through a SQL database or through the
 * web API, on top of PipelineADO. The constructor copies connection details, the current user, the
 * project id, the optional team id and the API address. The version-check step validates the link
 * by asking for the project count, which must be exactly 1. It records the outcome in
 * isValidConnection and its message instead of throwing. PreCallChecks confirms the active
 * connection before a call, and the API client is created from the access token and rebuilt by
 * API_Refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Rest;
using System.Security.Cryptography;

using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base;
using Telbevex.Ext.ADO;
using Telbevex.Base.Enums;
using Telbevex.MSALInterop.Auth;

using Telbevex.TrafficRouter.BaseADO;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.TrafficRouter.Base.A2B_Core;

using static Telbevex.Ext.ADO.Module1;

namespace Telbevex.TrafficRouter.DesktopAE
{
	public class PipelineDesktopAE : PipelineADO
	{
		// ------------------------------------------------------------------
		// Wire-up
		// ------------------------------------------------------------------

		private static Telbevex.Ext.ADO.Connectivity.Log log;

		/// <summary>
		/// Writes are dropped when no log has been assigned to the static field.
		/// </summary>
		public static void WriteLog(string s) { if (log != null) log.Write(s, true, true); }

		public List<User> CachedAEUsers { get; private set; } = new List<User>();

		public bool isValidConnection                { get; private set; }
		public string isValidConnection_ErrorMsg     { get; private set; }

		/// <summary>
		/// Routes register the temp tables they create here, along with a label and filter text.
		/// </summary>
		public TempTableDescriptors active_temp_tables {get;set;} = new TempTableDescriptors();

		const string api_caption = "AE Desktop AU 360 (Production)";
		const string api_uri = "https://api-service-360.example/";

		public DesktopAEApiClient api { get; set; } = null;

		public int teamTelbevex_id {get;set;}
		public int proj_id {get;set;}

		public PipelineDesktopAE(AuthMethods authMethod, ConnMethods connMethod, bool IsAdditionalLoggingEnabled, Telbevex.Base.Objects.DbConnInfo Loaded_dbConnInfo, User currentUser, int? proj_id, int? teamTelbevex_id) : base(authMethod, connMethod, DbConnInfo.Category.projectplus,  Telbevex.MSALInterop.Auth.AppContext.desktopae)
		{
			
			// Without loaded connection info the SQL fields keep their base values. Each part is
			// read null-safely, so a missing part becomes null, which the connection error message
			// later checks for SQLServer.
			if (Loaded_dbConnInfo != null)
            {
                SQLServer   = Loaded_dbConnInfo.ServerInternet?.vString();
                SQLDatabase = Loaded_dbConnInfo.Database?.vString();
                SQLUser     = Loaded_dbConnInfo.User?.vString();
                SQLPass     = Loaded_dbConnInfo.Pass?.vString();
            }
			
			this.currentUser = currentUser;
			// proj_id is required, because calling Value on a null argument throws
			// InvalidOperationException.
			this.proj_id = proj_id.Value;

			// teamTelbevex_id is optional and stays 0 when it is not given.
			if (teamTelbevex_id != null) this.teamTelbevex_id = teamTelbevex_id.Value;

			base.AuthApi = api_uri;
			base.AuthApiCaption = api_caption;

			base.IsAdditionalLoggingEnabled = IsAdditionalLoggingEnabled;

			// The MSAL token cache lives under the documents root, with a trailing backslash
			// added.
			MSALcache_dir = MyDocumentsRoot() + @"\";

            UserDetailsAvailableViaThisPipe = false;
		}
	    // ------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------

        public async Task PreCallChecks()
        {
            // Only the API and DB methods are checked; any other method passes without a check.
            switch (ConnMethod)
            {
                case ConnMethods.API:
                    // The token is refreshed before the client null check, so a refresh that
                    // leaves api unset still throws.
                    await RefreshTokenIfNeeded();
                    if (api == null)
                        throw new NetworkConnectivityException("API connection is null.");
                    break;

                case ConnMethods.DB:
                    if (db == null)
                        throw new NetworkConnectivityException("Database connection is null.");
                    // Only an Open state passes; for example, Connecting or Broken throws and
                    // includes the state in the message.
                    var state = db.ConnectionStatus();
                    if (state != System.Data.ConnectionState.Open)
                        throw new NetworkConnectivityException($"Database connection is not open. {state}");
                    break;
            }
        }

		protected override async Task Step2_OpenPipeAndVersionCheck()
        {
			await base.Step2_OpenPipeAndVersionCheck();

			try
			{
				// The project count is the live test of the link; a reply of 0 or 2 ends with
				// "Invalid project count."
				var converted = await AppStartupCalls.GetProjectCount(this);
				if (converted == null)
				{
					isValidConnection = false;
					isValidConnection_ErrorMsg = $"Error connecting to project via API (unknown).";
					return;
				}

				if (converted.exceptionEncountered)
				{
					isValidConnection = false;
					isValidConnection_ErrorMsg = $"Error connecting to project via API.";
					return;
				}

				if (converted.result_int != 1)
				{
					isValidConnection = false;
					isValidConnection_ErrorMsg = @"Invalid project count.";
					return;
				}
			}
			catch (Exception ex)
			{
				// Any exception becomes a message rather than propagating. API failures append the
				// exception text, and DB failures say whether server details were missing.
				isValidConnection = false;
				isValidConnection_ErrorMsg = $"Error connecting to project via {ConnMethod}.";
				switch (ConnMethod)
				{
					case ConnMethods.API:
						isValidConnection_ErrorMsg += Environment.NewLine + ex.Message;
						break;
					case ConnMethods.DB:
						if (SQLServer == null)
						{
							isValidConnection_ErrorMsg += Environment.NewLine + $"This project's ADO properties were unavailable and is probably not configured to allow this type of connection.";
						}
						else
							isValidConnection_ErrorMsg += $"{Environment.NewLine}Error connecting to '{SQLServer?.ToLower()}'.{Environment.NewLine}{ex.Message}";
						break;
					default: break;
				}
				return;
			}

			// Reached only when the count call succeeded and returned exactly 1.
			isValidConnection = true;
			isValidConnection_ErrorMsg = @"";
		}

		protected override async Task ADO_CreateDbConnIfNull()
        {
			await base.ADO_CreateDbConnIfNull();

			if (db == null)
				throw new Exception("Creation of connection to the database failed.");

			// A placeholder user is set when none was given, so db.User is not left null.
			if (currentUser != null)
				db.User = currentUser;
			else
				db.User = new User { D = "Empty default placeholder user" };

			// The database temp directory sits under the documents root.
			db.TempDirectory = MyDocumentsRoot() + @"\" + @"Temp";
        }

		protected override async Task API_CreateApiIfNull()
        {
			// An existing client is kept, so a new token takes effect only after API_Refresh
			// clears it.
			if (api != null)
				return;

			var tokenCredentials = new TokenCredentials(auth.authResult.AccessToken);
			if (tokenCredentials == null)
				return;

			var ServiceUrl = AuthApi;
			// The client's BaseAddress equals the service URL, and its 10-minute timeout applies
			// to every call made through it.
			var httpClient = new System.Net.Http.HttpClient() { BaseAddress = new Uri(ServiceUrl), Timeout = TimeSpan.FromMinutes(10) };
			api = new DesktopAEApiClient(ServiceUrl, httpClient, tokenCredentials, IsAdditionalLoggingEnabled, MyDocumentsRoot() + @"\");
        }

        protected override Task API_FetchUserDetailsFromTelbevexMaster()
        {
			// We dont even need this in this project, so all his functionality has been deleted.
			return null;
        }

        protected override async Task API_Refresh()
        {
			// Clearing api forces the next line to build a new client from the current token.
			api = null;

			await API_CreateApiIfNull();
        }
    }
}
