/*
 * Runs the aging-bucket stored procedure against a temp table named by the caller and turns each
 * returned row into a spOps_AgingBucket_Row, in the order the rows come back. Database nulls
 * become 0 or an empty label, except MaxDaysOverdue, which stays null.
 */
namespace Telbevex.Ext.ADO.Pivot;

using System.Data;
using Telbevex.Base.DataResults.Operations;
using Telbevex.Ext.ADO.Connectivity;

public static class spPivot_Stage3_Ops_GetAgingBuckets
{
    public static List<spOps_AgingBucket_Row> Go(DbConn dbAE, string tempTableRef_noHashes)
    {
        // The name is placed inside a quoted SQL literal, so any single quote is doubled: o'x is
        // sent as 'o''x'.
        var sp = $"exec spPivot_Stage3_Ops_GetAgingBuckets '{tempTableRef_noHashes?.Replace("'", "''")}'";
        List<spOps_AgingBucket_Row> resultsL = new();

        var dtResult = dbAE.ExDt(sp, 30);
        // A null table leaves the list empty, so callers get an empty list, never null.
        if (dtResult != null)
        {
            foreach (DataRow r in dtResult.Rows)
            {
                resultsL.Add(new spOps_AgingBucket_Row
                {
                    BucketOrder     = ToInt(r["BucketOrder"]),
                    BucketLabel     = r["BucketLabel"] == DBNull.Value ? "" : (string)r["BucketLabel"],
                    ActivityCount   = ToInt(r["ActivityCount"]),
                    TotalDaysOverdue = ToLong(r["TotalDaysOverdue"]),
                    MaxDaysOverdue  = ToNullableInt(r["MaxDaysOverdue"])
                });
            }
        }

        return resultsL;
    }

    /// <summary>
    /// Convert.ToInt32 throws if the value is not numeric or does not fit in an int.
    /// </summary>
    private static int ToInt(object? v) =>
        v == null || v == DBNull.Value ? 0 : Convert.ToInt32(v);

    private static long ToLong(object? v) =>
        v == null || v == DBNull.Value ? 0 : Convert.ToInt64(v);

    private static int? ToNullableInt(object? v) =>
        v == null || v == DBNull.Value ? null : Convert.ToInt32(v);
}
