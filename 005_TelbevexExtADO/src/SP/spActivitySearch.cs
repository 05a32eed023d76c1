/*
 * Runs the spActivitySearch procedure for a project or team and turns its rows into
 * ActivityInstance objects. It returns no more than maxResultCount of them, paired with the total
 * number of rows the procedure found. Each step is logged as a timestamp when callinfo is given.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.SP
{
    public static class spActivitySearch
    {
        public static async Task<Tuple2_ListActivityInstanceInt> Go(DbConn dbAE, int Proj_or_TeamAE_id, List<int> VisibleActivityStates, string SearchText, int maxResultCount, string tempTableRef, TrafficRouterCallInfo callinfo=null)
        {
            List<Telbevex.Base.Objects.ActivityInstance> Results = new List<ActivityInstance>();
            string mySql;
            int tmpi;
            // A search text that is not a number parses to 0. "123" passes 123 together with the
            // text, while "pump" passes 0 and 'pump'.
            int.TryParse(SearchText, out tmpi);
            // The states are joined into one quoted list, so 1 and 4 become '1,4'. A null
            // tempTableRef becomes an empty string.
            mySql = $"exec spActivitySearch {tmpi}, '{Module1.ReturnSQLString(SearchText, true)}', {Proj_or_TeamAE_id}, 0, '{string.Join(",", VisibleActivityStates)}', '{tempTableRef?.Replace("'", "''")}' ";
            if(callinfo != null)
            {
                callinfo.AddTimestamp(mySql);
            }
            DataTable dt = dbAE.ExDt(mySql);
            if (dt == null || dt.Rows.Count == 0)
            {

                return new Tuple2_ListActivityInstanceInt( Results, 0);
            }

            // The limit is checked after a row is added, so a maxResultCount of 0 or less still
            // returns one row.
            int max = 0;
            foreach (DataRow dr in dt.Rows)
            {

                Results.Add(EActivityInstance.GetNewObj(dr));
                max += 1;
                if (max >= maxResultCount)
                {
                    break;
                }
            }
            if (callinfo != null)
            {
                callinfo.AddTimestamp($"{dt.Rows.Count} found (capped at {maxResultCount}.");
            }
            // The count is the full row count, not the capped number of results. For example, 50
            // rows with a cap of 20 return 20 objects and 50.
            return new Tuple2_ListActivityInstanceInt(Results, dt.Rows.Count);
            
        }
    }
}
