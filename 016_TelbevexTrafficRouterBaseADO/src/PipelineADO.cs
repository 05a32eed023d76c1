/*
 * Runs a sign-in pipeline. When the connection method is ADO.NET, it opens the pipe and looks up
 * the user directly against the database; for other connection methods it defers those steps to
 * the base pipeline. Step1to4_SignIn marks Windows and SQL sign-ins as signed in at once. It then
 * runs step 2, which builds the shared db connection, and runs step 4 only when user details are
 * available via this pipe. Entra ID web sign-in is handed wholly to the base. The user lookup and
 * the root loading both use db, so step 2 must run before them.
 */
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.Master;
using Telbevex.MSALInterop;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.Objects;
using System;
using System.Data;
using System.Threading.Tasks;
using DbConnInfo = Telbevex.Base.Objects.DbConnInfo;
using Root = Telbevex.Base.Objects.Root;
using User = Telbevex.Base.Objects.User;

namespace Telbevex.TrafficRouter.BaseADO {
  public abstract class PipelineADO : PipelineAPI {

    public DbConn db { get; private set; }

    public PipelineADO(AuthMethods authMethod, ConnMethods connMethod, DbConnInfo.Category dataSourceCategory, MSALInterop.Auth.AppContext appContext) : base(authMethod, connMethod, dataSourceCategory, appContext) { 
      
      }

    protected override async Task Step4_FetchUserDetailsFromTelbevexMaster() {
      // Step1to4_SignIn checks the same flag before calling this, so the throw only guards direct
      // callers.
      if (!UserDetailsAvailableViaThisPipe) throw new InvalidOperationException("Account details are unavilable via this pipe.");
      if (ConnMethod == ConnMethods.ADO_Net) {
        await ADO_FetchUserDetailsFromTelbevexMaster();
      } else {
        await base.Step4_FetchUserDetailsFromTelbevexMaster();
      }
    }

    protected override async Task Step2_OpenPipeAndVersionCheck() {
      if (ConnMethod == ConnMethods.ADO_Net) {
        await ADO_CreateDbConnIfNull();
      } else {
        await base.Step2_OpenPipeAndVersionCheck();
      }
    }

    public override async Task Step1to4_SignIn(MSALInterop.Auth auth) {
      // Resetting first means that an unsupported method, which throws below, leaves the pipeline
      // signed out.
      IsSignedIn = false;
      Step1Log = $"Sign In - Begin ({AuthMethod})";

      switch (AuthMethod) {
        case AuthMethods.Windows:
          IsSignedIn = true;
          break;
        case AuthMethods.Sql:
          IsSignedIn = true;
          break;
        case AuthMethods.EntraIDWeb:
          // Returns at once, so the base runs its own steps and "Sign In - Complete" is not
          // appended here.
          await base.Step1to4_SignIn(auth);
          return;
        default:
          throw new InvalidOperationException("Connection method unsupported for this operation.");
      }

      if (IsSignedIn) {
        Step1Log += $"{Environment.NewLine}Moving to step 2";
        await Step2_OpenPipeAndVersionCheck();
        if (UserDetailsAvailableViaThisPipe) {
          Step1Log += $"{Environment.NewLine}Moving to step 4";
          await Step4_FetchUserDetailsFromTelbevexMaster();
        }
      }
      Step1Log += $"{Environment.NewLine}Sign In - Complete";
    }

    /// <summary>
    /// Builds a new DbConn from the SQL settings each time it is called, replacing whatever db
    /// held.
    /// </summary>
    protected virtual async Task ADO_CreateDbConnIfNull() {
      db = new DbConn(DataSourceCategory) {
        Params = new DbConnParams {
          ServerName = SQLServer,
          DatabaseName = SQLDatabase,
          ApplicationName = "ActivityExchange",
          UserName = SQLUser,
          Password = SQLPass,
          UseTrusted = SQLUseTrusted
        }
      };
    }

    protected virtual async Task ADO_FetchUserDetailsFromTelbevexMaster() {
      currentUser = await ADO_FetchUserDetailsFromTelbevexMaster(db);
    }

    /// <summary>
    /// Sets currentUser and also returns it. It returns null for Entra ID without claims, and for
    /// any auth method not listed below.
    /// </summary>
    protected async Task<User> ADO_FetchUserDetailsFromTelbevexMaster(DbConn db) {
      currentUser = null;
      switch (AuthMethod) {
        case AuthMethods.EntraIDWeb:
          if (auth == null || auth.userFromClaims == null) return null;
          currentUser = UsersAndTeams.GetOrCreateAndGetUser_AzureB2CWithMSAL(db, auth.userFromClaims.oid, auth.userFromClaims.iss, auth.userFromClaims.display_name, auth.userFromClaims.email_str, auth.userFromClaims.family_name, auth.userFromClaims.given_name);
          break;
        case AuthMethods.Windows:
          var principalName = $"{Environment.UserDomainName}\\{Environment.UserName}";
          Step1Log += $"{Environment.NewLine}Fetch user details: {principalName}, {db == null}";
          try {
            Step1Log += $"{Environment.NewLine}Principal name received: {principalName}";
            currentUser = UsersAndTeams.GetOrCreateAndGetUser_ActiveDirectory(db, principalName);
          } catch (Exception ex) {
            Step1Log += $"{Environment.NewLine}Fetch user details error (2): {ex.Message}";
            // Rethrows after logging, so the failure still reaches the sign-in caller.
            throw;
          }
          break;
        case AuthMethods.Sql:
          currentUser = UsersAndTeams.GetOrCreateAndGetUser_Sql(db, SQLUser);
          break;
      }
      return currentUser;
    }





    protected virtual async Task ADO_LoadRoot() {
      Root = await ADO_LoadRoot(db);
      // Attaches the loaded root to the connection so that later work on db can reach it.
      db.Root = Root;
    }

    protected static async Task<Root> ADO_LoadRoot(DbConn db) {
      Root r = null;
      DataTable dt = db.ExDt("select * from tblObj where a = 500", 30);
      // Only the first matching row is used. If the query returns no table or no rows, the result
      // is null.
      if (dt != null && dt.Rows.Count > 0) {
        r = (Root)EObj.GetNewObjFromDataRow(db, dt.Rows[0]);
      }
      return r;
    }
    #region Timing / Overrides


    /// <summary>
    /// Log text passed here is discarded.
    /// </summary>
    override public void WriteToLog(string s) {
    }
    #endregion
  }
}
