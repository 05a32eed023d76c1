using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.MSALInterop;
using System.Linq.Expressions;

namespace Telbevex.Api.ActivityExchange.Session
{
    /// <summary>
    /// The environment.
    /// </summary>
    public abstract class PipelineBase
    {
        #region Enums
        /// <summary>
        /// Data source authentication methods.
        /// </summary>
        public enum AuthMethods
        {
            AzureB2CWithMSAL,   // Avalonia MSAL              
            ActiveDirectory,    // Active Directory
            SQL,                // SQL user/pass
            SQLite,             // SQLite
        }

        /// <summary>
        /// Client / Calling methods
        /// </summary>
        public enum ConnMethods
        {
            API,                // Web Api
            ADO,                // Ado
            SQLite,             // SQLite 
        }
        #endregion

        protected abstract Task Step4_FetchUserDetailsFromTelbevexMaster();

        protected abstract Task Step2_OpenPipeAndVersionCheck();

        public abstract Task Step1to4_SignIn(Auth auth);

        public abstract Task SignOut();
   

        public User? currentUser { get; set; }
        
        public Root Root { get; protected set; }

        /// <summary>
        /// Set only by derived pipelines, through sign-in, sign-out or simulator init.
        /// </summary>
        public bool IsSignedIn { get; protected set; }

        /// <summary>
        /// Log of the first step only
        /// </summary>
        public string Step1Log { get; set; }

        public string? SQLServer { get; set; }
        public string? SQLDatabase { get; set; }
        public string? SQLPass { get; set; }
        public string? SQLUser { get; set; }
        public bool SQLUseTrusted { get; set; }

        /// <summary>
        /// Fixed at construction; the sign-in and refresh paths branch on it.
        /// </summary>
        public AuthMethods AuthMethod { get; private set; }

        /// <summary>
        /// Only API is accepted by the step 2 and step 4 implementations; other values throw there.
        /// </summary>
        public ConnMethods ConnMethod { get; private set; }

        public DbConnInfo.Category DataSourceCategory { get; set; }

        /// <summary>
        /// When false, sign-in stops after step 2 and no user fetch is made.
        /// </summary>
        public bool UserDetailsAvailableViaThisPipe { get; set; }

        public DebugConstants debugConstants { get; set; } = new DebugConstants();

        public PipelineBase(AuthMethods authMethod, ConnMethods connMethod, DbConnInfo.Category dataSourceCategory)
        {
            // Save our data source method
            AuthMethod = authMethod;
            ConnMethod = connMethod;
            DataSourceCategory = dataSourceCategory;
        }

        /// <summary>
        /// Logging hook. Concrete pipelines that support logging override this.
        /// The base implementation is a no-op.
        /// </summary>
        public virtual void WriteToLog(string s) { }
    }
}
