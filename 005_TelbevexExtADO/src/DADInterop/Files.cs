/*
 * Saves raw bytes as a blob and lists an object's attached documents, building one XObj per result
 * row, each tagged with project_id.
 */
using Telbevex.Base.External;
using System.Collections.Generic;
using System.Data;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class Files
    {
        public static async Task<int> InsertFileAsync(DbConn dadConn, byte[] bytes)
        {
            return await dadConn.InsertBlob(bytes, 1);
        }

        public static List<XObj> GetRefFiles(int parent_id, DbConn dadConn, int project_id)
        {
            // parent_id is an int, so the concatenated call text holds only digits and a fixed
            // trailing 0.
            string sql = "exec spObjectDocuments " + parent_id.ToString() + ",0";
            DataTable dt = dadConn.ExDt(sql, 30);
            List<XObj> retVal = new List<XObj>();
            // A result with no rows gives an empty list.
            foreach (DataRow dr in dt.Rows)
                retVal.Add(Obj.GetNewObjFromDataRow(dr, project_id));

            return retVal;
        }
    }
}
