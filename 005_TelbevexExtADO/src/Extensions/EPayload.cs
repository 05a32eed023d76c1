/*
 * Tells whether a change-set payload was already stored under another object. The query self-joins
 * tblDat so that, for one object, attribute 1567 holds the submitted ticks and attribute 1568
 * holds the unique action id. It skips this_id and returns the first matching object id, or 0 when
 * none matches.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;

using System.Data;
using System.Data.SqlClient;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EPayload
    {
        public static int PayloadAlreadyUploaded(ADO.Connectivity.DbConn dbAE, int this_id, ChangeSetPayload payload)
        {
            string sql = @"
select d1.idO [LocalClientSubmittedTicks], d2.v [LocalClientUniqueActionId] 
    from tblDat d1 
    inner join tblDat d2 on d1.idO = d2.idO and d1.idA = 1567 and d2.idA = 1568 
where d1.idO <> @this_id and d1.v = @submitted_ticks and d2.v = @unique_action_id;
";
            System.Data.DataTable dt = new System.Data.DataTable();
            using (SqlCommand cmd = new SqlCommand(sql, dbAE.Connection))
            {
                cmd.Parameters.AddWithValue("@this_id", this_id);
                // The ticks are compared as text, so stored values must use the same ToString
                // form.
                cmd.Parameters.AddWithValue("@submitted_ticks", payload.LocalClientSubmittedTicks.ToString());
                // A null action id is sent as an empty string, so it matches rows whose stored
                // value is empty.
                cmd.Parameters.AddWithValue("@unique_action_id", (object)payload.LocalClientUniqueActionId ?? string.Empty);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            if (dt == null || dt.Rows.Count == 0)
                return 0;
            else
                return (int)dt.Rows[0][0];
        }

    }
}
