/*
 * Reads and writes tblDat records and vwAttributes rows through a DbConn, turning each returned
 * DataRow into a DataRec or DataAtt. Reads build SQL text, run it with ExDt or ExSc, and map rows
 * through LoadFromDataRow_backendOnly or GetNewObj. Single-value writes run an update with ExNq.
 * Unless the shared static SKIP_WRITING_CHANGES is set, they then run a second statement from
 * Change.GetSql to log the edit. Signoff updates instead go as one stored procedure call that
 * carries a table-valued parameter.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System.Data;
using System.Data.SqlClient;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Ext.ADO.Extensions;

public static class EDat
{
    /// <summary>
    /// This flag is static and shared by every caller. When true, the value updates still run, but
    /// no change-log statement follows them.
    /// </summary>
    public static bool SKIP_WRITING_CHANGES = false;

    /// <summary>
    /// Passes user_id, idA, idO, the numeric value of dt and rec.ToString() to spCreateDat. The
    /// scalar result is unboxed to int, stored in rec.idD and returned, so rec is changed in place;
    /// a non-int result such as DBNull makes the cast throw.
    /// </summary>
    public static int Add_backendOnly(this DataRec rec, DbConn conn, int user_id)
    {
        string sql = "exec spCreateDat " + user_id.ToString() + ", " + rec.idA.ToString() + ", " +
                        rec.idO.ToString() + ", " + Convert.ToInt32(rec.dt).ToString() + ", '" + Module1.ReturnSQLString(rec.ToString()) + "'";

        rec.idD = (int)conn.ExSc(sql);

        return rec.idD;
    }

    /// <summary>
    /// The idD, idA, idO and dt columns must hold int values or the unboxing casts throw. v takes
    /// the raw column object as it is, including DBNull.
    /// </summary>
    public static void LoadFromDataRow_backendOnly(this DataRec rec, DataRow dr)
    {
        rec.idD = (int)dr["idD"];
        rec.idA = (int)dr["idA"];
        rec.idO = (int)dr["idO"];
        rec.dt = (DataAtt.DataTypes)((int)dr["dt"]);
        rec.v = dr["v"];
    }

    /// <summary>
    /// Matches on idA, dt and the string form of v, and does not exclude rec's own idD, so rec's
    /// stored row comes back too if it exists. Returns an empty list when nothing matches.
    /// </summary>
    public static List<DataRec> LoadMatchesForAdtV_backendOnly(this DataRec rec, DbConn conn)
    {
        string sql = "select * from tblDat where idA=" + rec.idA.ToString() + " and dt=" + Convert.ToInt32(rec.dt).ToString() + " and v='" + Module1.ReturnSQLString(rec.vString()) + "'";
        DataTable dt = conn.ExDt(sql);

        List<DataRec> list = new List<DataRec>();
        DataRec new_rec;
        foreach (DataRow dr in dt.Rows)
        {
            new_rec = new DataRec();
            LoadFromDataRow_backendOnly(new_rec, dr);
            list.Add(new_rec);
        }

        return list;
    }

    public static DataAtt GetNewObj(DataRow dr)
    {
        // The cast requires that the row yields a DataAtt.
        DataAtt att = (DataAtt)EObj.GetNewObjFromDataRow(null, dr);

        if (att.E == DataAtt.Category.System) // if this is a system attribute, we load the _idD fields too. This uses more memory but it's needed for speedy posting and should probably speed reads too.
        {
            EObj.PopulateSystemDataRecs_with_idD(att, dr); // makes sure that iffy calls like folder subtotals don't error out
        }

        return att;
    }

    /// <summary>
    /// Both null and the literal "null" mean every category, while "Uncategorised" becomes "" and
    /// matches rows with an empty category column. For example, "Uncategorised" produces "and
    /// att_N_v = ''" with "order by seq, d".
    /// </summary>
    public static List<Tuple4_DataAttIntIntInt> GetAttributes(DbConn dbAE, string optional_category = null) // only returns fields in the category
    {
        if (optional_category == "null")
            optional_category = null;
        else if (optional_category == "Uncategorised")
            optional_category = "";

        // The column name comes from the numeric value of the CategoryTag enum entry.
        string category_field = $"att_{(int)DataAtt.SysAttId.CategoryTag}_v";
        string where_clause = " where c not in (15,14,16,13,11) ";

        // This clause is always built and is then discarded below when no category is given.
        string category_where_clause = $" and {category_field} = '{Module1.ReturnSQLString(optional_category ?? "")}'";

        string order_by_terminator;

        if (optional_category == null)
        {
            category_where_clause = "";
            // With no category filter, rows are sorted by category first, so each category's
            // attributes come out grouped.
            order_by_terminator = " order by " + category_field + ", seq, d";
        }
        else
        {
            order_by_terminator = " order by seq, d";
        }

        string sql = $"select * from vwAttributes {where_clause} {category_where_clause} {order_by_terminator}";

        DataTable dt = dbAE.ExDt(sql);

        List<Tuple4_DataAttIntIntInt> AttributeList = new List<Tuple4_DataAttIntIntInt>();

        int seq;
        foreach (DataRow dr in dt.Rows)
        {
            // A missing Seq becomes -1 so it fits the tuple's int. UsageCount and ExternalCount
            // have no such guard and must be non-null.
            if (dr["Seq"] == null || dr["Seq"] is DBNull) seq = -1; else seq = (int)dr["Seq"];
            AttributeList.Add(new Tuple4_DataAttIntIntInt(GetNewObj(dr), (int)dr["UsageCount"], (int)dr["ExternalCount"], seq));
        }

        return AttributeList;
    }

    public static List<DataAtt> GetAttributeMatchingD(DbConn dbAE, string d)
    {
        // The match on d is exact, and several attributes may share it.
        string sql = "select * from vwAttributes where d = '" + Module1.ReturnSQLString(d) + "'";
        DataTable dt = dbAE.ExDt(sql);

        List<DataAtt> AttributeList = new List<DataAtt>();

        foreach (DataRow dr in dt.Rows)
        {
            AttributeList.Add(GetNewObj(dr));
        }

        return AttributeList;
    }

    public static List<string> GetDistinctCategoryValues(DbConn dbAE)
    {
        List<string> list = new List<string>();

        string category_field = $"att_{(int)DataAtt.SysAttId.CategoryTag}_v";
        // In SQL, a NULL compared with <> '' is not true, so both NULL and empty values are
        // dropped and the string cast never sees DBNull.
        string sql = $"select distinct {category_field} from vwAttributes where {category_field} <> '' order by {category_field}";
        DataTable dt = dbAE.ExDt(sql);
        foreach (DataRow dr in dt.Rows)
        {
            list.Add((string)dr[0]);
        }

        return list;
    }

    public static void PopulateBlobIds(DbConn dbAE, List<DataAtt> atts)
    {
        // Keeps each id once, so the relation query gets no duplicate ids.
        List<int> att_ids = new List<int>();

        foreach (DataAtt att in atts)
        {
            if (att.C == DataAtt.DataTypes.ImageBlock || att.C == DataAtt.DataTypes.AttachmentBlock)
            {
                if (!att_ids.Contains(att.id))
                    att_ids.Add(att.id);
            }
        }

        // When no attribute is an image or attachment block, the relation query is skipped.
        if (att_ids.Count > 0)
        {
            List<Rel> rels = ERel.GetChildRels(dbAE, (int)RelTypes.Attribute_BlobFile, att_ids);
            foreach (Rel rel in rels)
            {
                // Every attribute whose id equals the relation's idP gets a new Numeric DataRec
                // holding idC. If one parent has several relations, the last one returned wins.
                foreach (DataAtt att in atts)
                {
                    if (att.id == rel.idP)
                        att.DataRec = new DataRec { dt = DataAtt.DataTypes.Numeric, v = rel.idC };
                }
            }
        }
    }

    public static void UpdateString(DbConn conn, int rec_id, string newValue, int user_id)
    {
        // An id of 0 writes nothing at all, not even a change-log entry.
        if (rec_id == 0) return;

        string val = Module1.ReturnSQLString(newValue);
        string sql = $"Update tblDat set v = N'{val}' where idD = {rec_id}";
        conn.ExNq(sql);

        if (!SKIP_WRITING_CHANGES)
        {
            // The log text uses the value after ReturnSQLString, not the raw newValue.
            string chg_comment = "Edit Dat to " + val;
            sql = Change.GetSql(rec_id, Change.enSourceTables.Dat, user_id, Change.enChangeType.Edit, chg_comment);
            conn.ExNq(sql);
        }
    }

    public static void Update_backendOnly(this DataRec rec, DbConn conn, string newValue, int user_id)
    {
        if (rec == null) return;
        // The two values are compared after ReturnSQLString processing. rec.v is not updated here,
        // unlike in UpdateBool_backendOnly.
        if (Module1.ReturnSQLString(newValue) == Module1.ReturnSQLString(rec.vString())) return;

        UpdateString(conn, rec.idD, newValue, user_id);
    }

    /// <summary>
    /// Writes rec's current string value without comparing it to anything.
    /// </summary>
    public static void Update_backendOnly(this DataRec rec, DbConn conn, int user_id) // only for .v.string
    {
        if (rec == null) return;
        UpdateString(conn, rec.idD, rec.vString(), user_id);
    }

    /// <summary>
    /// Stores the bool as the text '0' or '1'. Unlike UpdateString, this method has no check for an
    /// id of 0.
    /// </summary>
    public static void UpdateBool(DbConn conn, int rec_id, bool newValue, int user_id)
    {
        string val = "0";
        if (newValue) val = "1";

        string sql = "Update tblDat set v = N'" + val + "' where idD = " + rec_id.ToString();
        conn.ExNq(sql);

        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(rec_id, Change.enSourceTables.Dat, user_id, Change.enChangeType.Edit, "Edit Dat to " + val);
            conn.ExNq(sql);
        }
    }

    public static void UpdateBool_backendOnly(this DataRec rec, DbConn conn, bool newValue, int user_id)
    {
        // The database is touched only when the value really changes.
        if (newValue == rec.vBoolean()) return;

        string val = "0";
        if (newValue) val = "1";

        string sql = "Update tblDat set v = N'" + val + "' where idD = " + rec.idD.ToString();
        conn.ExNq(sql);

        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(rec.idD, Change.enSourceTables.Dat, user_id, Change.enChangeType.Edit, "Edit Dat to " + val);
            conn.ExNq(sql);
        }

        // The in-memory value is set only after both statements have run, so a failing statement
        // leaves rec unchanged.
        rec.v = newValue;
    }

    /// <summary>
    /// Null, zero and negative ticks all store an empty string. The input is returned as given, so
    /// -5 writes '' and returns -5.
    /// </summary>
    public static long? UpdateDateTicks(DbConn conn, int rec_idD, long? ticks, int user_id)
    {
        string newValue = "";
        if (ticks != null && ticks > 0)
        {
            newValue = ticks.ToString();
        }

        string sql = $"Update tblDat set v = N'{newValue}' where idD = {rec_idD}";
        conn.ExNq(sql);

        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(rec_idD, Change.enSourceTables.Dat, user_id, Change.enChangeType.Edit, "Edit Dat to " + newValue);
            conn.ExNq(sql);
        }

        return ticks;
    }

    /// <summary>
    /// Ticks are 100-nanosecond intervals counted from 0001-01-01. A null date clears the stored
    /// value.
    /// </summary>
    public static long? UpdateDate_backendOnly(DbConn conn, int rec_idD, DateTime? newDate, int user_id)
    {
        if (newDate != null)
            return UpdateDateTicks(conn, rec_idD, newDate.Value.Ticks, user_id);

        return UpdateDateTicks(conn, rec_idD, null, user_id);
    }

    public static void BatchUpdataDataSignoffValues(DbConn dbAE, List<Tuple2_BoolInt> isApproved_recIdD, int teamAE_id, int user_id)
    {
        DataTable signoffData = new DataTable();
        // Table-valued parameters map by column position, so this idD-then-isApproved order must
        // match SignoffTableType.
        signoffData.Columns.Add("idD", typeof(int));
        signoffData.Columns.Add("isApproved", typeof(bool));

        foreach (var signoff in isApproved_recIdD)
        {
            // Item2 goes to idD and Item1 goes to isApproved.
            signoffData.Rows.Add(signoff.Item2, signoff.Item1);
        }

        // The command uses dbAE.Connection directly, so that connection must already be open.
        // SKIP_WRITING_CHANGES is not checked on this path.
        using (SqlCommand command = new SqlCommand("spBatchUpdateDatSignoffs", dbAE.Connection))
        {
            command.CommandType = CommandType.StoredProcedure;

            SqlParameter signoffParam = new SqlParameter()
            {
                ParameterName = "@Signoffs",
                SqlDbType = SqlDbType.Structured,
                TypeName = "SignoffTableType",  // This is the name of the User-Defined Table Type in SQL Server
                Value = signoffData
            };

            command.Parameters.Add(signoffParam);
            command.Parameters.AddWithValue("@TeamAE_id", teamAE_id);
            command.Parameters.AddWithValue("@idUser", user_id);

            command.ExecuteNonQuery();
        }
    }

    public static void UpdataDataSignoffValues(DbConn conn, List<Tuple2_BoolInt> isApproved_recIdD, int teamAE_id, int user_id)
    {
        // Forwards every argument unchanged to the batch version.
        BatchUpdataDataSignoffValues(conn, isApproved_recIdD, teamAE_id, user_id);
    }
}
