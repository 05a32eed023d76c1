using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Objects;
using System.Net.Http.Headers;
using AppContext = Telbevex.MSALInterop.Auth.AppContext;

namespace Telbevex.Api.ActivityExchange.Session
{
    /// <summary>
    /// Standalone network unreachable exception.
    /// </summary>
    public class NetworkConnectivityException : Exception
    {
        public NetworkConnectivityException(string message) : base(message) { }
    }

    public class PipelineActivityExchange : PipelineAPI
    {
        public override void WriteToLog(string s)
        {

        }

        /// <summary>
        /// Evaluated when read, so the caption follows Target at the time the pipeline is built.
        /// </summary>
        private static string ApiCaption => $"Telbevex.Api.ActivityExchange ({ApiEnvironment.Caption})";
        private static string ApiUri => ApiEnvironment.AE;

        public DbTarget TargetDb { get; }

        public ActivityExchangeApiClient? api { get; private set; }

        /// <summary>
        /// Creates an AE api client if it does not already exist. 
        /// </summary>
        /// <returns></returns>
        public async Task<ActivityExchangeApiClient> ApiAsync()
        {
            // Refresh also creates the client when missing, which is why api is expected non-null
            // afterwards.
            await RefreshTokenIfNeeded();
            // Stays null when no sign-in or simulator init ran, because refresh returns early
            // without auth.
            return api ?? throw new InvalidOperationException(
                "PipelineActivityExchange.api is still null after RefreshTokenIfNeeded — " +
                "Step1to4_SignIn must complete before any API call.");
        }

        public int teamTelbevex_id { get; set; }

        public int proj_id { get; set; }

        /// <summary>
        /// Simulator headless path: when set, every request goes out as
        /// <c>X-Simulator-Key: &lt;this&gt;</c> instead of the MSAL bearer token. Set BEFORE
        /// <see cref="InitialiseForSimulatorKeyAsync"/>. Null = interactive behaviour unchanged.
        /// </summary>
        public string? SimulatorApiKey { get; set; }

        public List<User> CachedAEUsers { get; } = new();

        public PipelineActivityExchange(DbTarget targetDb, AuthMethods authMethod, ConnMethods connMethod, bool isAdditionalLoggingEnabled, DbConnInfo? loadedDbConnInfo, User? currentUser, int? projId, int? teamTelbevexId, AppContext appContext = AppContext.DesktopClient_AE)
            : base(authMethod, connMethod, DbConnInfo.Category.ActivityExchange, appContext)
        {
            TargetDb = targetDb;
            // Fields absent from the stored connection info stay null rather than keeping
            // defaults.
            if (loadedDbConnInfo != null)
            {
                SQLServer = loadedDbConnInfo.ServerInternet?.vString();
                SQLDatabase = loadedDbConnInfo.Database?.vString();
                SQLUser = loadedDbConnInfo.User?.vString();
                SQLPass = loadedDbConnInfo.Pass?.vString();
            }
            this.currentUser = currentUser;
            if (projId.HasValue) proj_id = (int)projId;
            if (teamTelbevexId.HasValue) teamTelbevex_id = (int)teamTelbevexId;

            // Endpoint is captured once here; changing Target later does not move an existing
            // pipeline.
            AuthApi = ApiUri;
            AuthApiCaption = ApiCaption;
            this.IsAdditionalLoggingEnabled = isAdditionalLoggingEnabled;
            MSALcache_dir = $"{AppPaths.MyDocumentsRoot()}{Path.DirectorySeparatorChar}";
            // The server identifies the user, so sign-in skips the step 4 user fetch.
            UserDetailsAvailableViaThisPipe = false;
        }

        protected override Task API_CreateApiIfNull()
        {
            // Reuses the existing client; API_Refresh clears api first to force a rebuild.
            if (api != null)
            {
                return Task.CompletedTask;
            }

            // Diagnostic wrapper sits closest to the network; the DbTarget wrapper sits above it.
            var diagnosticsHandler = new ApiDiagnosticsHandler(new HttpClientHandler());
            var targetHandler = new DbTargetHandler(TargetDb, diagnosticsHandler);

            // Primary auth scheme is the MSAL bearer. The simulator sets SimulatorApiKey
            // ONLY in this headless process, so every request swaps the Authorization bearer for
            // X-Simulator-Key — the interactive caller never sets it and is untouched.
            var authHandler = !string.IsNullOrEmpty(SimulatorApiKey)
                ? (DelegatingHandler)new SimulatorKeyHandler(SimulatorApiKey)
                : new BearerTokenHandler(this);
            // Order on the wire: auth handler, then DbTarget stamping, then diagnostics, then the
            // socket.
            authHandler.InnerHandler = targetHandler;

            // Bump the hard cap from the 100 s default to 10 min so a slow gateway doesn't abort mid-stream.
            var httpClient = new HttpClient(authHandler)
            {
                BaseAddress = new Uri(AuthApi),
                Timeout = TimeSpan.FromMinutes(10)
            };

            // Every request identifies the calling executable via the User-Agent header.
            // Additive: the real user stays in the Authorization bearer token. Omitted (not faked)
            // when the caller is unknown, so an anonymous request is visibly anonymous.
            var product = ClientProductHeader();
            if (product != null)
                httpClient.DefaultRequestHeaders.UserAgent.Add(product);

            api = new ActivityExchangeApiClient(AuthApi, httpClient);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the <c>User-Agent</c> product token identifying this executable to the gateway from
        /// the entry assembly (name + version). Returns <c>null</c> when there is nothing meaningful
        /// to identify. Name is sanitised to RFC 9110 token chars because
        /// <see cref="ProductInfoHeaderValue"/> throws on a space inside the name. Never throws.
        /// </summary>
        internal static ProductInfoHeaderValue? ClientProductHeader()
        {
            try
            {
                var asm  = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
                var raw  = asm?.Name;
                if (string.IsNullOrEmpty(raw)) return null;                       // unidentifiable -> omit
                // Keeps only ASCII letters, digits, '-', '.', '_': "My App" becomes "MyApp".
                var name = new string(raw.Where(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.' || c == '_').ToArray());
                if (name.Length == 0) return null;                                 // nothing RFC-valid -> omit
                // A missing assembly version is sent as "0" instead of omitting the token.
                return new ProductInfoHeaderValue(name, asm?.Version?.ToString() ?? "0");
            }
            catch { return null; }
        }

        protected override async Task API_Refresh()
        {
            // Dropping the client forces a new HttpClient so later requests carry the refreshed
            // token.
            api = null;
            await API_CreateApiIfNull();
        }

        protected override Task API_FetchUserDetailsFromTelbevexMaster()
        {
            //server knows current user, no need
            return Task.CompletedTask;
        }

        /// <summary>
        /// Simulator-headless connect: bring the client up using the shared <see cref="SimulatorApiKey"/>
        /// X-Simulator-Key header instead of the interactive MSAL sign-in. Deliberately does NOT call
        /// <see cref="PipelineBase.Step1to4_SignIn"/> (no MSAL token, no missing-config sign-in prompt).
        /// </summary>
        public async Task InitialiseForSimulatorKeyAsync()
        {
            // Guards the headless path from ever falling back to a bearer handler.
            if (string.IsNullOrEmpty(SimulatorApiKey))
                throw new InvalidOperationException(
                    "InitialiseForSimulatorKeyAsync requires SimulatorApiKey to be set first — the headless path must use the X-Simulator-Key scheme, never the MSAL bearer.");
            await API_CreateApiIfNull().ConfigureAwait(false);
            // No user lookup: the server validates the key, so the client simply trusts the shared key.
            IsSignedIn = true;   // no user; treated as an authenticated session
        }
    }

    /// <summary>AE scheme (default): <c>Authorization: Bearer &lt;MSAL token&gt;</c>. Refreshes first.</summary>
    internal sealed class BearerTokenHandler : DelegatingHandler
    {
        private readonly PipelineActivityExchange _pipeline;
        public BearerTokenHandler(PipelineActivityExchange pipeline) => _pipeline = pipeline;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // May rebuild the pipeline's client, but this request continues through the current
            // handler chain.
            await _pipeline.RefreshTokenIfNeeded();
            string? token = _pipeline.auth?.authResult?.AccessToken;
            // With no token the request goes out without Authorization rather than failing here.
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>Headless-sim scheme: <c>X-Simulator-Key: &lt;shared&gt;</c> in place of the MSAL bearer.</summary>
    internal sealed class SimulatorKeyHandler : DelegatingHandler
    {
        private const string HeaderName = "X-Simulator-Key";
        private readonly string _key;
        public SimulatorKeyHandler(string key) => _key = key;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // TryAddWithoutValidation skips header format checks on the key.
            if (!string.IsNullOrEmpty(_key)) request.Headers.TryAddWithoutValidation(HeaderName, _key);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
