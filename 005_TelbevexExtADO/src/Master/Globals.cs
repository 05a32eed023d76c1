using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Master
{
    public static class Globals
    {
        //lets declare it so that when loaded at server runtime, it can use it globally and not reload again.
        public static DbConn dbTelbevex;

        //Cached connections per entry: xid, project_id, team_id, last accessed, AE connection, DAD connection and connection info.
        public static List<Tuple<int/*xid*/, int, int, DateTime, DbConn/*dbAE01*/, DbConn/*dbDAD*/, DbConnInfo>> dbAEs;
    }
}
