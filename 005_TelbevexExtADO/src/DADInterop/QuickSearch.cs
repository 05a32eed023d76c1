/*
 * Runs a quick-find stored procedure against a DAD database and turns the second returned table
 * into a list of XObj results. The list has no duplicates, is capped at maxResultCount and is
 * sorted by D. Go picks the procedure call from the connection's data source category, and
 * GetResult maps each row. Go keeps only rows whose B is Component or
 * ProcessPlant_ProductionObject, or whose C is the ProcessPlant portal subtype. An optional
 * TrafficRouterCallInfo receives timestamps for the SQL text and the row count.
 */
using System;
using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.External;
using System.Data;
using Telbevex.Base.Objects;
using System.Linq;
using Telbevex.Ext.ADO.Connectivity;
using static Telbevex.Base.External.XObj;
using static Telbevex.Ext.ADO.Module1;
using static Telbevex.Ext.ADO.DADInterop.DadIds;

namespace Telbevex.Ext.ADO.DADInterop
{
    public static class QuickSearch
    {
        public static async System.Threading.Tasks.Task<List<XObj>> Go(DbConn dbDAD, string searchString, int maxResultCount, TrafficRouterCallInfo callinfo = null)
        {
            // Adds the two category values to form the type argument. Only the v13 call uses it;
            // the v14 call takes the search text alone.
            int qsrs_tagType = (int) (objTypes_CAT.ProcessPlant) + (int) objTypes_CAT.TagPlantObject;

            string sql = "";
            if (dbDAD.DataSourceCategory == Base.Objects.DbConnInfo.Category.DAD_v13)
            {
                // The key includes the current user's id, so each user sends a different key.
                string stringKey = "AE_QQF_" + dbDAD.User.id.ToString();
                sql = "exec spQueryQuickFind '" + stringKey + "', '" + ReturnSQLString(searchString, true) + "', " + qsrs_tagType.ToString() + ", " + 9500.ToString() + ", 0, 1";
            }
            else if (dbDAD.DataSourceCategory == Base.Objects.DbConnInfo.Category.DAD_v14)
            {
                sql = "exec spQueryQuickFindAE '" + ReturnSQLString(searchString, true) + "'";
            }
            else
            {
                // Any category other than v13 or v14 throws before any SQL is sent.
                throw new Exception("Unsupported DAD version");
            }

            if (callinfo != null) { callinfo.AddTimestamp(sql); }

            DataSet ds = dbDAD.ExDs(sql, 30, true);

            int resultCount = 0;
            // Results are read only from the second table. If the procedure returns fewer than two
            // tables, this index throws.
            DataTable dt = ds.Tables[1];

            List<XObj> filteredResults = new List<XObj>();
            foreach (DataRow dr in dt.Rows)
            {
                var tempItem = GetResult(dt, dr);
                if (tempItem.B == (int)ObjectTypes.Component || tempItem.B == (int)ObjectTypes.ProcessPlant_ProductionObject
                    || tempItem.C == (int)objectSubTypes_Portal.ProcessPlant)
                {
                    //double check that it doesn't already exist.
                    var t_descrptiononly = filteredResults.FirstOrDefault(x => x.id == tempItem.id);
                    // The linear search keeps the first row seen for each id. Later duplicates
                    // neither get added nor count toward the cap.
                    if (t_descrptiononly == null)
                    {
                        filteredResults.Add(tempItem);
                        resultCount++;
                        // The cap is applied in row order, before sorting. With a cap of 0, the
                        // first match is added and then the loop breaks, so one item comes back.
                        if (resultCount >= maxResultCount) { break; }
                    }
                }
            }

            // Reports the number of rows in the table, not the number kept after filtering.
            if (callinfo != null) { callinfo.AddTimestamp($"{dt.Rows.Count} found (capped at {maxResultCount}."); }

            return filteredResults.OrderBy(x => x.D).ToList();
        }


        private static XObj GetResult(DataTable dt, DataRow dr)
        {
            XObj qsr = new XObj();
            qsr.id = (int)dr["id"];
            qsr.B = (int)dr["idType"];
            qsr.C = (int)dr["idSubType"];
            qsr.D = (string)dr["Description"];
            qsr.E = (int)dr["idLayer"];
            // SearchType is stored as its decimal text.
            qsr.OtherString = ((int)dr["SearchType"]).ToString();
            

            // Location, Type and Layer are optional: a missing column or a DBNull gives "". The
            // required columns above are cast directly and throw on DBNull.
            if (!dt.Columns.Contains("Location") || dr["Location"] == DBNull.Value)
            {
                qsr.LocationString = "";
            }
            else
            {
                qsr.LocationString = (string)dr["Location"];
            }

            if (!dt.Columns.Contains("Type") || dr["Type"] == DBNull.Value)
            {
                qsr.TypeString = "";
            }
            else
            {
                qsr.TypeString = (string)dr["Type"];
            }

            if (!dt.Columns.Contains("Layer") || dr["Layer"] == DBNull.Value)
            {
                qsr.LayerString = "";
            }
            else
            {
                qsr.LayerString = (string)dr["Layer"];
            }
            

            return qsr;
        }


    }
}
