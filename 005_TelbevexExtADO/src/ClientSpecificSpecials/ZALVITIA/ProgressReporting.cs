/*
 * Runs the stored procedure spAPI_PowerBiProgress through DbConn.ExDt with the 300-second
 * TIMEOUT_Long, then turns each returned row into a PowerBIProgressModel and collects the results
 * in row order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.ClientSpecificSpecials.ZALVITIA
{
    public static class ProgressReporting
    {

        public static async Task<List<PowerBIProgressModel>> FetchPowerBIResults(DbConn dbDAD)
        {
            List<PowerBIProgressModel> modelData = new List<PowerBIProgressModel>();
            var dt = dbDAD.ExDt($"exec spAPI_PowerBiProgress", DbConn.TIMEOUT_Long);
            foreach (System.Data.DataRow row in dt.Rows)
            {
                var item = new PowerBIProgressModel();
                // Each of the eight columns is cast directly to string, so every column must exist
                // and hold non-null text, because a DBNull value fails this cast.
                item.Name = (string)row["Name"];
                item.Tested_By = (string)row["Tested_By"];
                item.Test_Date = (string)row["Test_Date"];
                item.Tested = (string)row["Tested"];
                item.Test_Comments = (string)row["Test_Comments"];
                item.Interface_Test_Sheet = (string)row["Interface_Test_Sheet"];
                item.Hierarchy_PCS_Team = (string)row["Hierarchy_PCS_Team"];
                item.SubSystem = (string)row["SubSystem"];
                modelData.Add(item);
            }
            return modelData;
        }
    }
}
