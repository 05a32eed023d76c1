/*
 * Runs the KPI stored procedure for a caller-named temp table and copies the first row's counts
 * and overdue figures into one spOps_Kpis_Row. With no table or no rows, the object comes back
 * with its fields left at their initial values.
 */
namespace Telbevex.Ext.ADO.Pivot;

using Telbevex.Base.DataResults.Operations;
using Telbevex.Ext.ADO.Connectivity;

public static class spPivot_Stage3_Ops_GetKpis
{
    public static spOps_Kpis_Row Go(DbConn dbAE, string tempTableRef_noHashes)
    {
        var sp = $"exec spPivot_Stage3_Ops_GetKpis '{tempTableRef_noHashes?.Replace("'", "''")}'";
        var result = new spOps_Kpis_Row();

        var dt = dbAE.ExDt(sp, 30);
        // Only row 0 is read; any further rows are ignored.
        if (dt != null && dt.Rows.Count > 0)
        {
            var r = dt.Rows[0];
            // Each count turns a database null into 0.
            result.TotalActivities  = ToInt(r["TotalActivities"]);
            result.ActiveCount      = ToInt(r["ActiveCount"]);
            result.FlaggedCount     = ToInt(r["FlaggedCount"]);
            result.AcceptedCount    = ToInt(r["AcceptedCount"]);
            result.OverdueCount     = ToInt(r["OverdueCount"]);
            result.AtRiskCount      = ToInt(r["AtRiskCount"]);
            result.OnTrackCount     = ToInt(r["OnTrackCount"]);
            result.NoDueDateCount   = ToInt(r["NoDueDateCount"]);
            // These two keep DBNull as null, so "no value" stays distinct from a real 0.
            result.MaxDaysOverdue   = ToNullableInt(r["MaxDaysOverdue"]);
            result.AvgDaysOverdue   = ToNullableDouble(r["AvgDaysOverdue"]);
        }

        return result;
    }

    private static int ToInt(object? v) =>
        v == null || v == DBNull.Value ? 0 : Convert.ToInt32(v);

    private static int? ToNullableInt(object? v) =>
        v == null || v == DBNull.Value ? null : Convert.ToInt32(v);

    private static double? ToNullableDouble(object? v) =>
        v == null || v == DBNull.Value ? null : Convert.ToDouble(v);
}
