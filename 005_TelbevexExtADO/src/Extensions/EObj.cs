/*
 * Helpers that read and write tblObj rows and their tblDat data records through DbConn by building
 * SQL text and running it with ExSc, ExNq or ExDt. Each row becomes an Obj through Obj.ObjFromType
 * on column a, and then B, C, D and E are copied across. When a connection is passed, each system
 * attribute's DataRec is also loaded, or inserted if missing. Creation runs spCreateObj and then
 * inserts one data record per system attribute. For Batch and TaskList objects it then overwrites
 * the first record with a generated code. Single-field updates also write a change record unless
 * the shared SKIP_WRITING_CHANGES flag is set.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System.Data;
using static Telbevex.Base.Objects.Obj;

namespace Telbevex.Ext.ADO.Extensions;

public static class EObj
{
    /// <summary>
    /// Process-wide switch. When it is true, UpdateD, UpdateX and UpdateX_FromValueToValue still
    /// change tblObj but write no change record.
    /// </summary>
    public static bool SKIP_WRITING_CHANGES = false;

    /// <summary>
    /// Returns the shared A as an int, or 0 for a null or empty list. It stops at the first
    /// mismatch or null, so [3, 5, null] gives -1 and [3, null] gives -2. An A of 0 looks the same
    /// as the unset marker, so [0, 3] gives 3.
    /// </summary>
    public static int AllOfA(this List<Obj> objects) // return -1 if not all objects have the same A, -2 if list contains nulls
    {
        int result = 0; // means 'uninitialised'

        if (objects != null)
        {
            foreach (Obj o in objects)
            {
                if (o == null)
                {
                    result = -2;
                    break;
                }

                if (result == 0)
                    result = (int)o.A;
                else if (result != (int)o.A)
                {
                    result = -1;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same scan as AllOfA over B, but with no null check on the elements. A leading B of 0 is
    /// passed over in the same way, so [0, 7] gives 7.
    /// </summary>
    public static int AllOfB(this List<Obj> objects) // return -1 if not all objects have the same B, 0 if list is null
    {
        int result = 0; // means 'uninitialised'

        if (objects != null)
        {
            foreach (Obj o in objects)
            {
                if (result == 0)
                    result = o.B;
                else if (result != o.B)
                {
                    result = -1;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Keeps list order and any duplicate ids. A null list gives an empty list.
    /// </summary>
    public static List<int> ids(this List<Obj> objects)
    {
        var result = new List<int>();

        if (objects != null)
        {
            foreach (Obj o in objects)
                result.Add(o.id);
        }

        return result;
    }

    /// <summary>
    /// Inserts the row with spCreateObj and takes its scalar result as the new id. It then builds
    /// an Obj of type a only to obtain its SystemAtts, and stores a tblDat record for each one
    /// under that id.
    /// </summary>
    public static Tuple<int, List<DataAtt>> AddAndReturnIdAndSystemData(DbConn conn, int user_id, int a, int b, int c, string d, int e)
    {
        string sql = $"exec spCreateObj {user_id}, {a}, {b}, {c}, '{Module1.ReturnSQLString(d)}', {e};";
        // The cast throws if the procedure returns null or a type other than int.
        int obj_id = (int)conn.ExSc(sql);

        Obj o = Obj.ObjFromType((ObjTypes)a);
        o.id = obj_id;
        o.B = b;
        o.C = c;
        o.D = d;
        o.E = e;

        CheckAndAddDataRecs_DuplicatesCareful(conn, o.SystemAtts, o.id);

        return new Tuple<int, List<DataAtt>>(obj_id, o.SystemAtts);
    }

    /// <summary>
    /// Uses user id 0 when the connection has no user. It copies the new id and the saved system
    /// attributes back onto this object before returning them.
    /// </summary>
    public static Tuple<int, List<DataAtt>> AddAndReturnIdAndSystemData_backendOnly(this Obj o, DbConn conn)
    {
        int user_id = 0;
        if (conn.User != null)
            user_id = conn.User.id;

        Tuple<int, List<DataAtt>> info = AddAndReturnIdAndSystemData(conn, user_id, (int)o.A, o.B, o.C, o.D, o.E);
        o.id = info.Item1;
        o.SystemAtts = info.Item2;

        // Batch and TaskList objects get a code written over their first system attribute's
        // record. The code is two random numbers from 1000 to 99998 followed by the id, cut to its
        // last 10 or 8 characters. Example: 12345, 67890 and id 42 give "123456789042", so a Batch
        // keeps "3456789042" and a TaskList keeps "56789042". With two four-digit numbers and a
        // one-digit id the text is only 9 characters long, and the 10-character Substring then
        // throws.
        if (o.A == ObjTypes.Batch || o.A == ObjTypes.TaskList)
        {
            Random rnd = new Random();
            int rnd1 = rnd.Next(1000, 99999);
            int rnd2 = rnd.Next(1000, 99999);
            var batch_id_text = rnd1.ToString() + rnd2.ToString() + o.id.ToString();

            if (o.A == ObjTypes.Batch)
            {
                string d = batch_id_text.Substring(batch_id_text.Length - 10);
                EDat.Update_backendOnly(o.SystemAtts[0].DataRec, conn, d, user_id);
            }
            else if (o.A == ObjTypes.TaskList)
            {
                string d = batch_id_text.Substring(batch_id_text.Length - 8);
                EDat.Update_backendOnly(o.SystemAtts[0].DataRec, conn, d, user_id);
            }
        }

        return new Tuple<int, List<DataAtt>>(o.id, o.SystemAtts);
    }

    /// <summary>
    /// Gives every attribute a fresh DataRec under parent_id and inserts it. The existing value is
    /// carried over only when the current record has idD 0. A record with a nonzero idD, or no
    /// record at all, yields an empty string, so no stored record is reused.
    /// </summary>
    public static void CheckAndAddDataRecs_DuplicatesCareful(DbConn conn, List<DataAtt> atts, int parent_id) // only for .v.string. Checks and replaces any existing data attribute values with blanks so that a new record is created for each.
    {
        int user_id = 0;
        if (conn.User != null)
            user_id = conn.User.id;

        string v;
        foreach (DataAtt att in atts)
        {
            if (att.DataRec != null && att.DataRec.idD == 0)
            {
                v = att.DataRec.vString();
            }
            else
                v = "";

            att.DataRec = new DataRec(att.id, parent_id, att.C, v);
            EDat.Add_backendOnly(att.DataRec, conn, user_id);
        }
    }

    /// <summary>
    /// Unlike the creation path, this reads conn.User.id directly, so a connection without a user
    /// throws before anything is deleted.
    /// </summary>
    public static void Delete(this Obj o, DbConn conn)
    {
        string sql = "exec spDeleteObj " + conn.User.id.ToString() + ", " + o.id.ToString();
        conn.ExNq(sql);
    }

    /// <summary>
    /// Removes every row that matches all three values straight from tblObj, with no stored
    /// procedure and no change record.
    /// </summary>
    public static void DeleteAllMatchesNoHistory_A_B_C(DbConn dbAE, int a, int b, int c)
    {
        string sql = $"delete tblObj where A={a} and B={b} and C={c}";
        dbAE.ExNq(sql);
    }

    /// <summary>
    /// Rows are built without a connection, so system attribute records are not loaded.
    /// </summary>
    public static List<Obj> FindMatches_A(DbConn conn, int a)
    {
        string sql = $"select * from tblObj where a = {a};";

        DataTable dt = conn.ExDt(sql);

        List<Obj> list = new List<Obj>();

        foreach (DataRow dr in dt.Rows)
        {
            list.Add(GetNewObjFromDataRow(null, dr));
        }

        return list;
    }

    /// <summary>
    /// d is matched exactly after escaping. Data records are not loaded.
    /// </summary>
    public static List<Obj> FindMatches_A_and_D(DbConn conn, int a, string d)
    {
        string sql = $"select * from tblObj where a = {a} and d = '{Module1.ReturnSQLString(d)}';";

        DataTable dt = conn.ExDt(sql);

        List<Obj> list = new List<Obj>();

        foreach (DataRow dr in dt.Rows)
        {
            list.Add(GetNewObjFromDataRow(null, dr));
        }

        return list;
    }

    /// <summary>
    /// Throws unless exactly one row matches. Passing conn loads the system data records and
    /// inserts any that are missing.
    /// </summary>
    public static Obj GetNewObj(this DbConn conn, int id)
    {
        string sql = "select * from tblObj where id=" + id.ToString();
        DataTable dt = conn.ExDt(sql);

        if (dt.Rows.Count != 1)
            throw new Exception("Object not found in database.");

        return GetNewObjFromDataRow(conn, dt.Rows[0]);
    }

    /// <summary>
    /// Results follow database row order, not the order of ids, and unknown ids are simply absent.
    /// An empty ids list produces "in ()", which is not valid SQL.
    /// </summary>
    public static List<Obj> GetNewObjs(DbConn conn, List<int> ids)
    {
        string sql = "select * from tblObj where id  in (" + string.Join(",", ids) + ")";

        DataTable dt = conn.ExDt(sql);

        List<Obj> list = new List<Obj>();

        foreach (DataRow dr in dt.Rows)
        {
            list.Add(GetNewObjFromDataRow(null, dr));
        }

        return list;
    }

    /// <summary>
    /// Same query, but each row is built with the connection, so every object runs its own tblDat
    /// query and may insert missing records.
    /// </summary>
    public static List<Obj> GetNewObjs_IncludingSystemData_Slow(DbConn conn, List<int> ids)
    {
        string sql = "select * from tblObj where id  in (" + string.Join(",", ids) + ")";

        DataTable dt = conn.ExDt(sql);

        List<Obj> list = new List<Obj>();

        foreach (DataRow dr in dt.Rows)
        {
            list.Add(GetNewObjFromDataRow(conn, dr));
        }

        return list;
    }

    /// <summary>
    /// Reads columns named prefix plus field name, without loading data records.
    /// </summary>
    public static Obj GetNewObjFromDataRow(this DataRow dr, string prefix)
    {
        return GetNewObjFromDataRow(null, dr, prefix);
    }

    /// <summary>
    /// Each column is read with an exact cast: a, id, b, c and e must be int, and d a string. A
    /// DBNull in any of them throws InvalidCastException.
    /// </summary>
    public static Obj GetNewObjFromDataRow(DbConn conn, DataRow dr)
    {
        Obj result = Obj.ObjFromType((ObjTypes)dr["a"]);
        result.id = (int)dr["id"];
        result.B = (int)dr["b"];
        result.C = (int)dr["c"];
        result.D = (string)dr["d"];
        result.E = (int)dr["e"];

        if (conn != null)
        {
            result.LoadAndPopulateSystemDataRecs_backendOnly(conn); // but wouldn't need to use this with a query against vwObjs, vwAttributes, vwUserDrivenEvents 5August19
        }

        return result;
    }

    /// <summary>
    /// Used for result sets whose object columns carry a prefix. Returns null when the prefixed A
    /// column is absent, is not an int (DBNull included), or is 0, so a joined row with no object
    /// yields null instead of throwing.
    /// </summary>
    public static Obj GetNewObjFromDataRow(DbConn conn, DataRow dr, string prefix)
    {
        Obj result;

        var r = EDataTable.GetValue(dr, prefix + "A");

        if (r == null) return null;
        if (!(r is int)) return null;
        if ((int)r == 0) return null;

        result = Obj.ObjFromType((ObjTypes)r);
        result.id = (int)dr[prefix + "id"];
        result.B = (int)dr[prefix + "b"];
        result.C = (int)dr[prefix + "c"];
        result.D = (string)dr[prefix + "d"];
        result.E = (int)dr[prefix + "e"];

        if (conn != null)
        {
            result.LoadAndPopulateSystemDataRecs_backendOnly(conn); // but wouldn't need to use this with a query against vwObjs, vwAttributes, vwUserDrivenEvents 5August19
        }

        return result;
    }

    /// <summary>
    /// Reads each attribute from column att_{id}_v, so attribute 7 reads att_7_v. A missing column
    /// or null value becomes an empty string, and the idD is left unset.
    /// </summary>
    public static void PopulateSystemDataRecs_without_idD(this Obj o, DataRow dr) // to allow faster read ops where idD is not needed. Used to also set idO. If just furbishing create a new query where the att is needed.
    {
        foreach (DataAtt att in o.SystemAtts)
        {
            if (!dr.Table.Columns.Contains($"att_{att.id}_v"))
            {
                att.DataRec = new DataRec(att.id, o.id, att.C, "");
            }
            else
            {
                var v = dr[$"att_{att.id}_v"];
                if (v is DBNull || v == null)
                {
                    att.DataRec = new DataRec(att.id, o.id, att.C, "");
                }
                else
                {
                    att.DataRec = new DataRec(att.id, o.id, att.C, (string)v);
                }
            }
        }
    }

    /// <summary>
    /// The att_{id}_idD column is read only when att_{id}_v exists, and then it must exist too,
    /// because the DataRow indexer throws for an unknown column. A null idD becomes 0.
    /// </summary>
    public static void PopulateSystemDataRecs_with_idD(this Obj o, DataRow dr) // To somewhat differentitate to the function above, this has a _with_idD qualifier. I changed the name of the column names here.
    {
        foreach (DataAtt att in o.SystemAtts)
        {
            if (!dr.Table.Columns.Contains($"att_{att.id}_v"))
            {
                att.DataRec = new DataRec(att.id, 0, o.id, att.C, "");
            }
            else
            {
                int idD = 0;
                var v = dr[$"att_{att.id}_idD"];
                if (v is DBNull || v == null)
                    idD = 0;
                else
                    idD = (int)v;

                v = dr[$"att_{att.id}_v"];
                if (v is DBNull || v == null)
                {
                    att.DataRec = new DataRec(att.id, idD, o.id, att.C, "");
                }
                else
                {
                    att.DataRec = new DataRec(att.id, idD, o.id, att.C, (string)v);
                }
            }
        }
    }

    /// <summary>
    /// Loads all of the object's tblDat rows in one query and matches them to system attributes by
    /// idA. An attribute with no matching row and no DataRec gets a new record inserted with the
    /// connection user's id, or 0 when there is no user. An attribute that already holds a DataRec
    /// keeps it.
    /// </summary>
    public static void LoadAndPopulateSystemDataRecs_backendOnly(this Obj o, DbConn conn) // vSlow
    {
        string sql = "select * from tblDat where idO=" + o.id.ToString();
        DataTable dt = conn.ExDt(sql);

        DataRec rec;
        List<DataRec> list = new List<DataRec>();
        foreach (DataRow dr in dt.Rows)
        {
            rec = new DataRec();
            rec.LoadFromDataRow_backendOnly(dr);
            list.Add(rec);
        }

        int user_id = 0;
        if (conn.User != null)
            user_id = conn.User.id;

        foreach (DataAtt att in o.SystemAtts)
        {
            foreach (DataRec rec2 in list)
            {
                if (rec2.idA == att.id)
                {
                    att.DataRec = rec2;
                    // Removing an item inside the foreach works only because the loop breaks at
                    // once; continuing to iterate would throw InvalidOperationException. Removal
                    // also stops one record from being given to two attributes.
                    list.Remove(rec2);
                    break;
                }
            }

            if (att.DataRec == null) // create it in the database
            {
                rec = new DataRec() { idA = att.id, idO = o.id, dt = att.C };
                rec.Add_backendOnly(conn, user_id);
                att.DataRec = rec;
            }
        }
    }

    /// <summary>
    /// Returns the attributes linked from obj_id by relation type rtA, filtered to column e equal
    /// to category and ordered by the link's Seq. An empty or null table gives an empty list.
    /// </summary>
    public static List<DataAtt> GetDataAtts(DbConn conn, int obj_id, int rtA, int category)
    {
        List<DataAtt> result = new List<DataAtt>();

        string sql = $"select da.* from tblRel at_da inner join vwAttributesFast da on da.id = at_da.idC and at_da.rtA = {rtA} and at_da.idP = {obj_id} and da.e = {category} order by at_da.Seq";

        DataTable dt = conn.ExDt(sql);

        if (dt == null || dt.Rows.Count == 0) return result;

        foreach (DataRow dr in dt.Rows)
        {
            result.Add(EDat.GetNewObj(dr));
        }

        return result;
    }

    public static void UpdateD(this DbConn conn, int obj_id, string oldValue, string newValue)
    {
        // Values are compared after escaping, before the 249-character cut, so a long value that
        // matches the old one only in its first 249 characters is still written.
        if (Module1.ReturnSQLString(newValue) == Module1.ReturnSQLString(oldValue)) return;
        if (obj_id <= 0) return;

        if (newValue.Length > 249)
            newValue = newValue.Substring(0, 249);

        string sql = $"Update tblObj set D = N'{Module1.ReturnSQLString(newValue)}' where id = {obj_id}";

        conn.ExNq(sql);

        // Logging reads conn.User.id, so a connection without a user throws after the D update has
        // already been written.
        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(obj_id, Change.enSourceTables.Obj, conn.User.id, Change.enChangeType.Edit, "Edit Obj D to " + Module1.ReturnSQLString(newValue));
            conn.ExNq(sql);
        }
    }

    public static void UpdateX(DbConn conn, string letter, int obj_id, int newValue)
    {
        // The letter is placed in the SQL as a column name, so only B, C or E are accepted.
        if (letter != "B" && letter != "C" && letter != "E")
            throw new ArgumentException("Invalid letter specified. Must be B, C or E.");

        // Only id 0 is skipped. Unlike UpdateD, negative ids are still sent.
        if (obj_id == 0) return;

        string sql = $"Update tblObj set {letter} = {newValue} where id = {obj_id}";
        conn.ExNq(sql);

        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(obj_id, Change.enSourceTables.Obj, conn.User.id, Change.enChangeType.Edit, "Edit Obj " + letter + " to " + newValue.ToString());
            conn.ExNq(sql);
        }
    }

    /// <summary>
    /// Conditional update: the WHERE also requires the column to still hold origValue. Example:
    /// letter C, orig 4 and new 9 change the row only if C is currently 4. Otherwise ExNq returns 0
    /// and the method returns false without logging.
    /// </summary>
    public static bool UpdateX_FromValueToValue(DbConn conn, string letter, int obj_id, int origValue, int newValue)
    {
        if (letter != "B" && letter != "C" && letter != "E")
            throw new ArgumentException("Invalid letter specified. Must be B, C or E.");

        if (obj_id == 0 || origValue == newValue) return false;

        string sql = $"Update tblObj set {letter} = {newValue} where id = {obj_id} and {letter} = {origValue}";

        if (conn.ExNq(sql) == 0) return false;

        if (!SKIP_WRITING_CHANGES)
        {
            sql = Change.GetSql(obj_id, Change.enSourceTables.Obj, conn.User.id, Change.enChangeType.Edit, $"Edit Obj {letter} from {origValue} to {newValue}");
            conn.ExNq(sql);
        }

        return true;
    }

    public static List<int> GetUdeFromMainResult(DbConn conn, int batch_id, string record_desc)
    {
        // Follows two link hops from the batch: rtA 63 from the batch to child items, then rtA 64
        // to user-driven events whose att_1125_v equals record_desc. Distinct removes events
        // reached by more than one path.
        string sql = $@"select distinct ude.id from tblRel b_r 
                            inner join tblRel r_ude on b_r.rtA = 63 and r_ude.rtA = 64 and r_ude.idP = b_r.idC and b_r.idP = {batch_id}
                            inner join vwUserDrivenEvents ude on r_ude.idC = ude.id  and att_1125_v = '{Module1.ReturnSQLString(record_desc)}'";

        DataTable dt = conn.ExDt(sql);

        List<int> result = new List<int>();

        foreach (DataRow dr in dt.Rows)
        {
            result.Add((int)dr[0]);
        }

        return result;
    }

}
