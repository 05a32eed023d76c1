using System;
using System.Data;
using System.Linq;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EUserQualificationType
    {
        /// <summary>
        /// Retrieves an AE UserQualificationType matching the given Telbevex ID. If no AE copy exists, creates one using the provided display name.
        /// </summary>
        /// <param name="dbAE">AE database connection</param>
        /// <param name="telbevexId">The Telbevex UserQualificationType ID</param>
        /// <param name="displayName">Display name to use if creating a new AE copy</param>
        /// <returns>AE copy of UserQualificationType.</returns>
        public static UserQualificationType GetAECopyFromTelbevex(DbConn dbAE, int telbevexId, string displayName)
        {
            // Ids of zero or less are rejected so that no placeholder copy can be created.
            if (telbevexId <= 0) {
                throw new ArgumentException("Invalid Telbevex UserQualificationType id.");
            }

            string q = $"select * from tblObj where A = {(int)ObjTypes.UserQualificationType} and C = {telbevexId}";
            DataTable dt = dbAE.ExDt(q);

            int objId;
            // Get-or-create: the first call inserts an AE copy keyed by C, and later calls reuse
            // it. With duplicate rows, the first row is used.
            if (dt.Rows.Count == 0) {
                objId = EObj.AddAndReturnIdAndSystemData_backendOnly(new UserQualificationType() { C = telbevexId, D = displayName }, dbAE).Item1;
            }
            else {
                objId = (int)EDataTable.Item(dt.Rows[0], "id");
            }

            return (UserQualificationType)EObj.GetNewObj(dbAE, objId);
        }
    }
}
