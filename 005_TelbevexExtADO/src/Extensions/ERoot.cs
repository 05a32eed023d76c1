/*
 * Loads the one Root object by reading vwRoot and building a Root from its first row, with its
 * system data records filled in from that same row.
 */
using System;
using System.Data;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ERoot
    {
        /// <summary>
        /// Returns the Root object for the provided database
        /// </summary>
        /// <param name="dbTelbevex"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static Root GetRoot(DbConn dbTelbevex)
        {
            string thisSql = "select * from vwRoot";
            DataTable dt = dbTelbevex.ExDt(thisSql);
            // A null table or an empty result throws rather than returning null; any rows after
            // the first are ignored.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new Exception("Root not found.");
            }
            return GetNewObj(dt.Rows[0]);
        }

        static Root GetNewObj(DataRow dr, string prefix = "")
        {
            // Passes null where other callers pass the DbConn, so the object is built from the row
            // alone.
            var thisObj = (Root)EObj.GetNewObjFromDataRow(null, dr, prefix);
            EObj.PopulateSystemDataRecs_with_idD(thisObj, dr);
            return thisObj;
        }
    }
}
