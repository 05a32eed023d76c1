/*
 * Holds the settings for reaching the master database and, on request, builds the global
 * connection to it. The constructor sets which authentication mode is allowed from the Configs
 * value. For SQL and Azure it also fills in server, database and login. WindowsActiveDirectory
 * leaves those fields null unless a caller sets them through the public setters before connecting.
 * Each Connect_ method replaces Globals.dbTelbevex, so the last one called wins.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using static Telbevex.Base.Objects.DbConnInfo;

namespace Telbevex.Ext.ADO.Master
{
    public class MasterConfiguration
    {
        /// <summary>
        /// The numeric values are fixed explicitly. An integer cast to Configs that is not 3, 6 or
        /// 7 matches no constructor case, which leaves all three auth flags false and every
        /// connection field null.
        /// </summary>
        public enum Configs
        {
            WindowsActiveDirectory = 6,
            SQL = 7,
            Azure = 3
        }

        public Configs Config { get; private set; }
        public bool canAuth_via_ActiveDirectory { get; private set; }
        public bool canAuth_via_Azure { get; private set; }
        public bool canAuth_via_Sql { get; private set; } // deprecated?
        public string masterAPI { get; set; }
        public string masterServer { get; set; }
        public string masterDatabase { get; set; }
        public string masterPass { get; set; }
        public string masterUser { get; set; }

        public const string DefaultTelbevexMasterDatabase = "AEMaster1";

        public MasterConfiguration(Configs config)
        {
            this.Config = config;
            switch (config)
            {
                // Only the flags are set here. masterServer, masterDatabase, masterUser and
                // masterPass stay null.
                case Configs.WindowsActiveDirectory:
                    this.canAuth_via_ActiveDirectory = true;
                    this.canAuth_via_Azure = false;
                    this.canAuth_via_Sql = false;

                    break;
                case Configs.SQL:
                    this.canAuth_via_ActiveDirectory = false;
                    this.canAuth_via_Azure = false;
                    this.canAuth_via_Sql = true;

                    // SQL login infomation
                    this.masterServer = @"master-sql.example";
                    this.masterDatabase = DefaultTelbevexMasterDatabase;
                    this.masterUser = "<master-user>";
                    this.masterPass = "<master-password>";
                    break;

                case Configs.Azure:
                    this.canAuth_via_ActiveDirectory = false;
                    this.canAuth_via_Azure = true;
                    this.canAuth_via_Sql = false;

                    // SQL login infomation
                    this.masterServer = @"master-sql.example";
                    this.masterDatabase = DefaultTelbevexMasterDatabase;
                    this.masterUser = "<master-user>";
                    this.masterPass = "<master-password>";
                    break;
            }
        }

        public void Connect_dbTelbevex_ActiveDirectory()
        {
            // This is the only connect method that sets UseTrusted to true. Like the SQL variant,
            // it does not load the Root object.
            Globals.dbTelbevex = new DbConn(Category.TelbevexMaster)
            {
                Params = new DbConnParams()
                {
                    ServerName = this.masterServer,
                    DatabaseName = this.masterDatabase,
                    ApplicationName = "ActivityExchange",
                    UserName = this.masterUser,
                    Password = this.masterPass,
                    UseTrusted = true
                }
            };
        }

        public void Connect_dbTelbevex_AzureCloud()
        {
            Globals.dbTelbevex = new DbConn(Category.TelbevexMaster)
            {
                Params = new DbConnParams()
                {
                    DatabaseName = this.masterDatabase,
                    ServerName = this.masterServer,
                    ApplicationName = "ActivityExchange",
                    UserName = this.masterUser,
                    Password = this.masterPass,
                    UseTrusted = false
                }
            };

            // Loads Root right after the connection is created by selecting tblObj rows of type
            // Root and using the first one. An empty result throws on Rows[0]. Of the three
            // connect methods, only this one sets Globals.dbTelbevex.Root.
            var dtROOT = Globals.dbTelbevex.ExDt($"select * from tblObj where a = {(int)ObjTypes.Root}", 30);
            Globals.dbTelbevex.Root = (Root)EObj.GetNewObjFromDataRow(Globals.dbTelbevex, dtROOT.Rows[0]);
        }

        /// <summary>
        /// Uses the same parameters as the Azure variant but leaves Root unset.
        /// </summary>
        public void Connect_dbTelbevex_Sql()
        {
            Globals.dbTelbevex = new DbConn(Category.TelbevexMaster)
            {
                Params = new DbConnParams()
                {
                    DatabaseName = this.masterDatabase,
                    ServerName = this.masterServer,
                    ApplicationName = "ActivityExchange",
                    UserName = this.masterUser,
                    Password = this.masterPass,
                    UseTrusted = false
                }
            };
        }


    }
}
