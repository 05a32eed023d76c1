/*
 * Loads every user qualification type from tblObj, ordered by column D. It returns null when no
 * connection is given. Rows that GetNewObjFromDataRow turns into null are skipped.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Azure.NotificationHubs;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Admin;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO._ApiSecured
{
    public static class QualificationTypes
    {
        public static List<UserQualificationType> GetAll(DbConn dbTelbevex)
        {
            if (dbTelbevex == null)
            {
                return null;
            }

            // Selects the rows whose type column A holds the UserQualificationType value.
            string sql = $"select * from tblObj where A = {(int)Telbevex.Base.Objects.ObjTypes.UserQualificationType} order by D";
            DataTable dt = dbTelbevex.ExDt(sql);

            List<UserQualificationType> quals = new List<UserQualificationType>();
            foreach (DataRow dr in dt.Rows)
            {
                // The cast throws InvalidCastException if a row maps to an object of another type.
                UserQualificationType tyq = (UserQualificationType)EObj.GetNewObjFromDataRow(null, dr);
                if (tyq != null)
                {
                    quals.Add(tyq);
                }
            }
            return quals;
        }
    }
}
