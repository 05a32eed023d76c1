/*
 * Property holder pairing a project id with server and database names for dbAE and dbDAD.
 */
namespace Telbevex.Ext.ADO.Connectivity
{
    public class OnPremServerConfig
    {
        public int Proj_id { get; set; }
        public string dbAE_Database { get; set; }
        public string dbAE_Server { get; set; }
        public string dbDAD_Database { get; set; }
        public string dbDAD_Server { get; set; }
    }
}
