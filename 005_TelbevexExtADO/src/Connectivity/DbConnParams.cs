/*
 * Connection settings that DbConn reads; UseTrusted switches its connection string to integrated
 * security.
 */
using Telbevex.Base;

namespace Telbevex.Ext.ADO.Connectivity
{
    public class DbConnParams : GenericParams
    {
        public string ApplicationName { get; set; }
        
        public bool BypassVersionCheck { get; set; }
        
        public bool UseTrusted { get; set; }
    }
}
