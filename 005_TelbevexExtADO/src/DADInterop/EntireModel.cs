/*
 * Reads whole-database values from a DAD connection and starts one recalculation. It returns the
 * licence mode from the options view and the latest object change time as DateTime ticks, and it
 * runs the scope recalculation procedure for work views or group views. Each method is independent
 * and sends one statement on the connection it is given.
 */
using Telbevex.Base.Objects;
using System;
using System.Linq;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.DADInterop
{
    public static class EntireModel
    {

        public enum enLicenceMode {
            NeedsToBeLoadedFromDatabase = -1,
            NotSpecified = 0,
            Design = 1,
            ProjectDelivery_SnapshotSIM = 2,
            Operations = 3,
            ProjectDelivery_LiveSIM = 4,
        }

        public static enLicenceMode GetLicenseType(DbConn dbDAD)
        {
                string sql = "select value from vwDADoptions where setting = 'LicenceMode'";
                var result = dbDAD.ExSc(sql, 30, true);
                // The scalar must unbox as an int. The enum cast does not check that the value is
                // one of the listed modes.
                return (enLicenceMode)(int)result;
        }

        public static long GetLastModified(DbConn dbDAD)
        {
            //fetch it from source
            string sql = "select max(DateChanged) from vwObjects";
            return ((DateTime)dbDAD.ExSc(sql, 30, true)).Ticks;
        }


        public enum enViewSubtype { WorkViews = -1, GroupViews = -2 }

        public static void UpdateScopeMemberships(DbConn dbDAD, enViewSubtype view_subtype)
        {
            // The negative enum value goes to the procedure as-is, followed by a fixed 0.
            string sql = $"exec spViewQueryAndRecalculate {(int)view_subtype}, 0";
            dbDAD.ExNq(sql, 600, true);
        }


    }
}
