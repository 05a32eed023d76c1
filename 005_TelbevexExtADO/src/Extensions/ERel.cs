/*
 * Reads and writes rows of the tblRel table, each linking a parent id (idP) to a child id (idC)
 * under a type triple rtA, rtB, rtC with an ordering value Seq, and turns them into Rel or Tier1
 * objects. Most methods build a SQL string by appending integer values and optional filters, then
 * hand it to DbConn: ExSc for single values, ExNq for statements with no result, ExDt for tables.
 * Inserts and single deletes go through the stored procedures spCreateRel and spDeleteRel with the
 * acting user id first, while updates and bulk deletes write tblRel directly. Result rows carry
 * either plain column names (select *) or r0 aliases for relation columns and o1 aliases for
 * tblObj columns, and GetNewRelFromDataRow and EComposite.GetNewTier1FromDataRow read them back by
 * those names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Ext.ADO.Extensions
{
    /// <summary>
    /// Static helpers, most of them extension methods on Rel, DbConn or DataRow, with no state of
    /// their own; each call opens its own query through the DbConn passed in.
    /// </summary>
    public static class ERel
    {
        /// <summary>
        /// Builds an exec spCreateRel call with its arguments in this order: user id, idP, idC, rtA
        /// as its integer value, rtB, rtC, Seq. It runs the call through ExSc and casts the scalar
        /// result to int. That value is stored in rel.id before it is returned, so the caller's Rel
        /// object carries the new row id afterward.
        /// </summary>
        public static int Add_backendOnly(this Rel rel, DbConn conn, int user_id)
        {
            var sql = "exec spCreateRel " + user_id.ToString() + ", " + rel.idP.ToString() +
            ", " + rel.idC.ToString() + ", " + ((int)rel.rtA).ToString() + ", " + rel.rtB.ToString() + ", " + rel.rtC.ToString() + ", " + rel.Seq.ToString();
            rel.id = (int)conn.ExSc(sql, 30, true);
            return rel.id;
        }
        /// <summary>
        /// Same insert as Add_backendOnly, but it takes loose values with rtA already an integer
        /// and returns the new id without building a Rel.
        /// </summary>
        public static int Add(this DbConn conn, int user_id, int idP, int idC, int rtA, int rtB, int rtC, int Seq)
        {
            var sql = "exec spCreateRel " + user_id.ToString() + ", " + idP.ToString() +
            ", " + idC.ToString() + ", " + rtA.ToString() + ", " + rtB.ToString() + ", " + rtC.ToString() + ", " + Seq.ToString();
            return (int)conn.ExSc(sql, 30, true);
        }
        /// <summary>
        /// Builds a Rel of the subtype that Rel.RelFromType picks for rtA, fills its fields and
        /// inserts it, so the returned object carries the id from spCreateRel.
        /// </summary>
        public static async Task<Rel> Create(DbConn conn, int user_id, int idP, int idC, RelTypes rtA, int rtB, int rtC, int Seq)
        {
            Rel rel = Rel.RelFromType(rtA);
            rel.idP = idP;
            rel.idC = idC;
            rel.rtB = rtB;
            rel.rtC = rtC;
            rel.Seq = Seq;
            Add_backendOnly(rel, conn, user_id);
            return rel;
        }
        // Create a tblRel row if it doesn't already exist.
        // If it does exist, but a value has changed, return that existing row but update it.
        public static async Task<Rel> Create_Or_Update(DbConn conn, int user_id, int idP, int idC, RelTypes rtA, 
            int new_rtB, int new_rtC, int new_Seq)
        {
            // Only rtA, idP and idC are set before the lookup. rtB and rtC are left as RelFromType
            // produced them, and GetMatches_backendOnly filters on them only when they are above
            // zero.
            Rel rel = Rel.RelFromType(rtA);
            rel.idP = idP;
            rel.idC = idC;
            List<Rel> matches = null;
            Rel existing = null;
            matches = rel.GetMatches_backendOnly(conn);
            // Matches come back ordered by Seq, so when several rows share the pair, the one with
            // the lowest Seq is taken and the others are left untouched.
            if(matches != null && matches.Count > 0)
                existing = matches[0];
            // When no row exists yet, the new values go onto the fresh Rel and it is inserted,
            // taking its id from spCreateRel.
            if(existing == null)
            {
                rel.rtB = new_rtB;
                rel.rtC = new_rtC;
                rel.Seq = new_Seq;
                Add_backendOnly(rel, conn, user_id);
                return rel;
            } 
            // The update runs only when at least one of rtB, rtC or Seq differs. For example, an
            // existing Seq of 2 with new_Seq 2 and unchanged types makes no database write, and
            // the existing object is returned as read.
            if(existing.rtB != new_rtB || existing.rtC != new_rtC || existing.Seq != new_Seq)
            {
                existing.rtB = new_rtB;
                existing.rtC = new_rtC;
                existing.Seq = new_Seq;
                existing.UpdateRel_BCSeq_backendOnly(conn);
            }
            return existing;
        }
        /// <summary>
        /// Ids at or below zero return without any database call; otherwise spDeleteRel receives
        /// the acting user id and the row id.
        /// </summary>
        public static void Delete(DbConn conn, int user_id, int id)
        {
            if (id <= 0) { return; }
            var sql = "exec spDeleteRel " + user_id.ToString() + ", " + id.ToString();
            conn.ExNq(sql, 30, true);
        }
        // Delete rel relations matching parameters
        public static int DeleteMatches(DbConn conn, Rel rel)
        {
            // Finds rows with GetMatches_backendOnly, so zero fields in rel act as wildcards, and
            // deletes each one through Delete under conn.User.id. The returned count is the number
            // of matches found, which includes any whose id Delete skips for being at or below
            // zero.
            List<Rel> rel_list = rel.GetMatches_backendOnly(conn);
            foreach (Rel r in rel_list)
            {
                ERel.Delete(conn, conn.User.id, r.id);
            }
            return rel_list.Count;
        }
        public static void DeleteAllMatchesNoHistory_rtA_rtB(DbConn conn, int rtA, int rtB)
        {
            // Deletes every tblRel row that has both the given rtA and rtB in one statement,
            // without spDeleteRel and without a user id.
            string sql = "delete tblRel where rtA=" + rtA + " and rtB=" + rtB;
            conn.ExNq(sql, 30, true);
        }
        public static void DeleteAllMatchesNoHistory_idP_rtA(DbConn conn, int idP, int rtA)
        {
            // Same direct delete, keyed on rtA and idP instead.
            string sql = "delete tblRel where rtA=" + rtA + " and idP=" + idP;
            conn.ExNq(sql, 30, true);
        }


        /// <summary>
        /// rtA always filters; rtB, rtC, idP and idC filter only when above zero, so zero or
        /// negative means any value. For example, rtA 3 and idP 10 with the others 0 give "select *
        /// from tblRel where rtA=3 and idP=10 order by Seq". Rows are read with an empty prefix
        /// because select * returns plain column names.
        /// </summary>
        public static List<Rel> GetMatches_backendOnly(this Rel rel, DbConn conn)
        {
            string sql = "select * from tblRel where rtA=" + ((int)rel.rtA).ToString();
            if(rel.rtB > 0)
                sql += " and rtB=" + rel.rtB.ToString();
            if (rel.rtC > 0)
                sql += " and rtC=" + rel.rtC.ToString();
            if(rel.idP > 0)
                sql += " and idP=" + rel.idP.ToString();
            if(rel.idC > 0)
                sql += " and idC=" + rel.idC.ToString();
            sql += " order by Seq";
            DataTable rels = conn.ExDt(sql, 30);
            List<Rel> list = new List<Rel>();
            // A null table from ExDt yields an empty list rather than null.
            if (rels != null)
            {
                foreach (DataRow dr in rels.Rows)
                {
                    Rel r = GetNewRelFromDataRow(dr, "");
                    list.Add(r);
                }
            }
            return list;
        }
        // Get all child rels from an supplied list of ptimary keys using cosntraints
        public static List<Rel> GetChildMatches(this DbConn conn, RelTypes rtA, List<int> idPs)
        {
            // Unlike most lookups here, null or empty idPs return null instead of an empty list.
            // idPs {4, 7} become "idP in (4,7)", and results are ordered by Seq.
            if (idPs == null || idPs.Count == 0) { return null; }
            string sql = "select * from tblRel where rtA=" + ((int)rtA).ToString();
            sql += " and idP in (" + String.Join(",", idPs) + ")";
            sql += " order by Seq";
            DataTable rels = conn.ExDt(sql, 30);
            List<Rel> list = new List<Rel>();
            if (rels != null)
            {
                foreach (DataRow dr in rels.Rows)
                {
                    Rel r = GetNewRelFromDataRow(dr, "");
                    list.Add(r);
                }
            }
            return list;
        }
        public static void UpdateRel_BCSeq_backendOnly(this Rel rel, DbConn conn)
        {
            // A null rel does nothing; otherwise the object's current rtB, rtC and Seq are written
            // to its row by id.
            if (rel == null) { return; }
            UpdateRel_BCSeq(conn, rel.id, rel.rtB, rel.rtC, rel.Seq);
        }
        public static void UpdateRel_BCSeq(DbConn conn, int rel_id, int rtB, int rtC, int Seq)
        {
            // A rel_id at or below zero returns without writing; otherwise all three columns are
            // overwritten on the single row with that primary key.
            if(rel_id <= 0) {return;}
            string sql = $"update tblRel set rtB = {rtB}, rtC = {rtC}, Seq = {Seq} where id = {rel_id}";
            conn.ExNq(sql, 30, true);
        }
        public static void UpdateSeq(DbConn conn, int rtA, int idP, int idC, int Seq)
        {
            // Sets Seq on every row that matches the rtA, idP, idC triple, so duplicate rows for
            // the same link all get the same Seq.
            string sql = "update tblRel set Seq = " + Seq.ToString() +" where rtA = " 
            + rtA.ToString() + " and idP = " + idP.ToString() + " and idC = " + idC.ToString();
            conn.ExNq(sql, 30, true);
        }
        public static void UpdateSeq(DbConn conn, int rel_id, int Seq)
        {
            // Sets Seq on a single row by primary key; unlike UpdateRel_BCSeq, there is no check
            // on rel_id here.
            string sql = "update tblRel set Seq = " + Seq.ToString() + " where id = " + rel_id.ToString();
            conn.ExNq(sql, 30, true);
        }
        // Get all children rels from an supplied list of ptimary keys using distinct constraints
        public static List<Rel> GetChildRels(DbConn conn, int rtA, List<int> idPs)
        {
            // Null or empty idPs throw ArgumentOutOfRangeException rather than giving an empty
            // list. Columns are aliased with an r0 prefix, which is why GetNewRelFromDataRow is
            // called with "r0". Distinct drops identical rows, and the order is Seq, then idP,
            // then idC.
            if (idPs == null || idPs.Count == 0)
                throw new ArgumentOutOfRangeException();
            List<Rel> list = new List<Rel>();
            string sql = "select distinct " +
            "r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq] \r\n" +
            "from tblRel r0 where r0.idP in (" + String.Join(",", idPs) + ")";
            sql += " and r0.rtA = " + rtA.ToString();
            sql += " order by r0.Seq, r0.idP, r0.idC";
            DataTable rels = conn.ExDt(sql, 30);
            if (rels == null || rels.Rows.Count == 0) { return list;}
            foreach(DataRow dr in rels.Rows)
            {
                list.Add(GetNewRelFromDataRow(dr, "r0"));
            }
            return list;
        }
        // Get all children rels with object data from an supplied list of ptimary keys using cosntraints
        public static List<Tier1> GetChildMatches(this DbConn conn, int idP, List<int> rtA, 
            List<int> childA, List<int> childB)
        {
            // Single-parent form: it wraps idP in a one-item list and passes null for rtB and rtC,
            // so those columns are not filtered.
            List<int> idPs = new List<int> { idP };
            return GetChildMatches(conn, idPs, rtA, null, null, childA, childB);
        }
        // Get all children rels with object data from an supplied list of ptimary keys using distinct constraints
        public static List<Tier1> GetChildMatches(this DbConn conn, List<int> idPs, List<int> rtA, List<int> rtB, 
            List<int> rtC, List<int> childA, List<int> childB)
        {
            // Joins tblObj on idC, so each row pairs a relation with its child object, aliased o1
            // for EComposite.GetNewTier1FromDataRow. Each non-null, non-empty list adds an IN
            // filter, and a null or empty list leaves that column unfiltered. Empty idPs throw
            // ArgumentOutOfRangeException. Results are ordered by Seq, then by the child's d
            // column.
            if (idPs == null || idPs.Count == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            List<Tier1> list = new List<Tier1>();
            string sql = "\r\n" +
            "select distinct \r\n" +
            "r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq],\r\n" +
            "o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e] \r\n" +            
            "from \r\n" +
            "tblRel r0 \r\n" +
            "inner join tblObj o1 on o1.id = r0.idC \r\n" +
            "where r0.idP in (" + String.Join(",", idPs) + ")";
            if (rtA != null && rtA.Count > 0) { sql += " and r0.rtA in (" + String.Join(",", rtA) + ")"; }
            if (rtB != null && rtB.Count > 0) { sql += " and r0.rtB in (" + String.Join(",", rtB) + ")"; }
            if (rtC != null && rtC.Count > 0) { sql += " and r0.rtC in (" + String.Join(",", rtC) + ")"; }
            if (childA != null && childA.Count > 0) { sql += " and o1.a in (" + String.Join(",", childA) + ")"; }
            if (childB != null && childB.Count > 0) { sql += " and o1.b in (" + String.Join(",", childB) + ")"; }
            sql += " order by r0.Seq, o1.d";
            DataTable results = conn.ExDt(sql, 30);
            if (results == null || results.Rows.Count ==0) { return list; }
            foreach (DataRow dr in results.Rows)
            {
                list.Add(EComposite.GetNewTier1FromDataRow(null, dr));
            }
            return list;
        }
        /// <summary>
        /// Max(Seq)+1 gives one past the highest Seq for the parent and type; for example, Seqs 1,
        /// 2 and 5 give 6. When no rows match, the query yields NULL, and any scalar that is not an
        /// int makes this return 0.
        /// </summary>
        public static int GetNextSequence(DbConn dbAE, RelTypes rtA, int idP)
        {
            string sql = $"select Max(Seq)+1 from tblRel where rtA = {(int)rtA} and idP = {idP}";
            object ret_val = dbAE.ExSc(sql, 30, true);
            if (ret_val is int)
                return (int)ret_val;
            else
                return 0;
        }
        public static Tier1 GetParent_backendOnly(this Rel rel, DbConn conn)
        {
            // Looks up the parents of rel.idC, using rel's rtA and rtB as filters only when they
            // are above zero. The call has six arguments, so it binds to the GetParentMatches
            // overload without rtC. No parent returns null, more than one throws, and an idC of 0
            // makes GetParentMatches throw ArgumentOutOfRangeException.
            List<int> rtA = new List<int>();
            List<int> rtB = new List<int>();
            if ((int)rel.rtA > 0)
                rtA.Add((int)rel.rtA);
            if (rel.rtB > 0)
                rtB.Add(rel.rtB);
            List<Tier1> list = GetParentMatches(conn, rel.idC, rtA, rtB, null, null);
            if (list == null || list.Count == 0) { return null; }
            if (list.Count > 1)
            {
                throw new Exception("Multiple parent matches found.");
            }
            return list[0];
        }
        /// <summary>
        /// Get parent rels
        /// </summary>
        public static List<Tier1> GetParentMatches(this DbConn conn, int idC, List<int> rtA, List<int> rtB, List<int> rtC, 
            List<int> parentA, List<int> parentB)
        {
            // Joins tblObj on idP, so o1 holds the parent object, and keeps only rows for the
            // given child id, with each non-empty list adding an IN condition. Only an idC of
            // exactly 0 throws; negative ids still run the query. Rows are not made distinct and
            // are ordered by Seq.
            if (idC == 0) { throw new ArgumentOutOfRangeException(); }
            List<Tier1> list = new List<Tier1>();
            string sql = "select r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], " +
            "r0.Seq [r0Seq], o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e] from tblRel r0 " +
            "inner join tblObj o1 on o1.id = r0.idP where r0.idC = " + idC.ToString();
            if (rtA != null && rtA.Count > 0) { sql += " and r0.rtA in (" + String.Join(",", rtA) + ")"; }
            if (rtB != null && rtB.Count > 0) { sql += " and r0.rtB in (" + String.Join(",", rtB) + ")"; }
            if (rtC != null && rtC.Count > 0) { sql += " and r0.rtC in (" + String.Join(",", rtC) + ")"; }
            if (parentA != null && parentA.Count > 0) { sql += " and o1.a in (" + String.Join(",", parentA) + ")"; }
            if (parentB != null && parentB.Count > 0) { sql += " and o1.b in (" + String.Join(",", parentB) + ")"; }
            sql += " order by r0.Seq";
            DataTable parents = conn.ExDt(sql, 30);
            if (parents == null || parents.Rows.Count == 0) { return list; }
            foreach (DataRow dr in parents.Rows)
            {
                list.Add(EComposite.GetNewTier1FromDataRow(null, dr));
            }
            return list;
        }

        /// <summary>
        /// Same query as the seven-argument overload but with no rtC filter; this is the overload
        /// that GetParent_backendOnly reaches.
        /// </summary>
        public static List<Tier1> GetParentMatches(this DbConn conn, int idC, List<int> rtA, List<int> rtB, List<int> parentA,  List<int> parentB)
        {
            if (idC == 0) { throw new ArgumentOutOfRangeException(); }
            List<Tier1> list = new List<Tier1>();
            string sql = "select r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq], " +
            "o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e] from tblRel r0 " +
            "inner join tblObj o1 on o1.id = r0.idP where r0.idC = " + idC.ToString();
            if (rtA != null && rtA.Count > 0) { sql += " and r0.rtA in (" + String.Join(",", rtA) + ")"; }
            if (rtB != null && rtB.Count > 0) { sql += " and r0.rtB in (" + String.Join(",", rtB) + ")"; }
            if (parentA != null && parentA.Count > 0) { sql += " and o1.a in (" + String.Join(",", parentA) + ")"; }
            if (parentB != null && parentB.Count > 0) { sql += " and o1.b in (" + String.Join(",", parentB) + ")"; }
            sql += " order by r0.Seq";
            DataTable parents = conn.ExDt(sql, 30);
            if (parents == null || parents.Rows.Count == 0) { return list; }
            foreach (DataRow dr in parents.Rows)
            {
                list.Add(EComposite.GetNewTier1FromDataRow(null, dr));
            }
            return list;
        }
        /// <summary>
        /// Finds the parents of several children at once under a single rtA, and distinct drops
        /// identical joined rows. Null or empty idCs throw ArgumentOutOfRangeException.
        /// </summary>
        public static List<Tier1> GetParentMatches(this DbConn conn, List<int> idCs, int rtA)
        {
            if (idCs == null || idCs.Count == 0) { throw new ArgumentOutOfRangeException(); }
            List<Tier1> list = new List<Tier1>();
            string sql = "select distinct r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], " +
            "r0.Seq [r0Seq], o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e] from tblRel r0 " +
            "inner join tblObj o1 on o1.id = r0.idP where r0.idC in (" + String.Join(",", idCs) + ")";
            sql += " and r0.rtA = " + rtA.ToString() + " order by r0.Seq";
            DataTable parents = conn.ExDt(sql, 30);
            if (parents == null || parents.Rows.Count == 0) { return list; }
            foreach (DataRow dr in parents.Rows)
            {
                list.Add(EComposite.GetNewTier1FromDataRow(null, dr));
            }
            return list;
        }


        /// <summary>
        /// Any row count other than exactly one throws, so a missing id raises an Exception rather
        /// than returning null.
        /// </summary>
        public static Rel GetNewRel(this DbConn conn, int id)
        {
            string sql = "select * from tblRel where id=" + id.ToString();
            DataTable rels = conn.ExDt(sql, 30);
            if (rels.Rows.Count != 1) { throw new Exception("Rel not found in database."); }
            return GetNewRelFromDataRow(rels.Rows[0], "");
        }
        /// <summary>
        /// Return a new rel from the database. Return null if rel is not found.
        /// Throw exception if duplicate rels are found.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public static Rel GetNewRel(this DbConn conn, int idP, int idC, int rtA, int rtB = 0, int rtC = 0)
        {
            // An idP or idC of 0 throws ArgumentException. rtA always filters, while rtB and rtC
            // filter only when above zero. A single match is read again through GetNewRel by its
            // id, which makes a second query.
            if (idP == 0 || idC == 0) { throw new ArgumentException("Invalid Rel parameters"); }
            string sql = "select * from tblRel where rtA = " + rtA.ToString()+ " and idP=" + idP.ToString() + " and idC=" + idC.ToString();
            if(rtB > 0)
                sql += " and rtB = " + rtB.ToString();
            if(rtC > 0)
                sql += " and rtC = " + rtC.ToString();
            DataTable rels = conn.ExDt(sql, 30);
            if(rels.Rows.Count == 0) { return null; }
            if(rels.Rows.Count > 1) { throw new Exception("Duplicate rel entries found."); }
            return GetNewRel(conn, (int)rels.Rows[0].GetValue("id"));
        }
        /// <summary>
        /// The a and b filters apply whenever the lists are non-empty. The r1 join does not filter
        /// rows, and distinct removes the repeats it would add.
        /// </summary>
        public static DataTable GetTier1(this Rel rel, DbConn conn, int idP, int rtA, List<int> a, List<int> b)
        {
            // idP and rtA filter only when above zero, and the cond flag puts " and " only between
            // conditions. For example, idP 5, rtA 0 and a {2} give "r0.idP = 5 and o1.a in (2)".
            // The raw DataTable comes back with o1 and r0 column aliases, ordered by Seq.
            string sql = "select distinct o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], " +
            "r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq] " +
            "from tblRel r0 inner join tblObj o1 on o1.id = r0.idC left join tblRel r1 on o1.id = r1.idP and r0.rtA = r1.rtA where ";
            bool cond = false;
            if (idP > 0) { sql += "r0.idP = "+idP.ToString(); cond = true;}
            if (rtA > 0)
            {
                if (cond==true) sql += " and "; 
                sql += "r0.rtA="+rtA.ToString();
                cond = true;
            }
            if (a != null && a.Count > 0)
            {
                if (cond == true) sql += " and "; 
                sql += "o1.a in ("+ String.Join(",", a) + ")";
                cond = true;
            }
            if (b != null && b.Count > 0)
            {
                if (cond == true) sql += " and "; 
                sql += "o1.b in ("+ String.Join(",", b) + ")";
                cond = true;
            }
            sql += " order by r0.Seq";
            return conn.ExDt(sql, 30);
        }



        public static DataTable GetTier1_revised(this Rel rel, DbConn conn, List<ObjTypes> result_a, List<int> result_b, List<int> result_c, 
           List<RelTypes> rtAs = null, List<int> exclude_ids = null)
        {
            // Merges rtAs with rel.rtA into one list without duplicates. For example, rtAs {2, 3}
            // with rel.rtA 3 give {2, 3}, while rel.rtA 4 would give {2, 3, 4}.
            List<int> rtA = new List<int>();
            if (rtAs != null)
            {
                foreach (RelTypes rel_type in rtAs)
                {
                    rtA.Add((int)rel_type);
                }
            }
            if ((int)rel.rtA > 0 && (!rtA.Contains((int)rel.rtA)))
                rtA.Add((int)rel.rtA);
            
            // ObjTypes values are turned into their integers so they can be joined into the o1.a
            // IN filter.
            List<int> result_A = new List<int>();
            if (result_a != null)
            {
                foreach (ObjTypes obj_type in result_a)
                {
                    result_A.Add((int)obj_type);
                }
            }
            
		
		    string sql = "select distinct o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq], ";
            // HasChildren counts the r1 rows whose parent is the result object, that is, how many
            // further links sit below each child; the group by at the end makes the count run per
            // r0 row.
            sql += "count(r1.id) HasChildren ";
            sql += "from tblRel r0 inner join tblObj o1 on o1.id = r0.idC ";
            // This condition is appended to the inner join's ON clause, limiting r0 rows to the
            // listed types; the where clause repeats the same limit.
            if(rtA != null && rtA.Count > 0)
                sql += " AND (r0.rtA is null or r0.rtA in (" + String.Join(",", rtA) + ") ) ";                

            // The r1 type condition sits in the ON clause of the left join, so objects without
            // matching children still appear with HasChildren 0; placed in the where clause, it
            // would drop them.
            sql += "left join tblRel r1 on o1.id = r1.idP ";
            if(rtA != null && rtA.Count > 0)
                sql += " AND (r1.rtA is null or r1.rtA in (" + String.Join(",", rtA) + ") ) ";
            
            sql += "where ";

            // Each filter is added only when its value is positive or its list is non-empty, and
            // cond inserts " and " between them. For example, rel.idP 5, rtA {2} and result_b {7}
            // give "r0.idP = 5 and r0.rtA in (2) and o1.b in (7)". exclude_ids removes objects by
            // their id.
            bool cond = false;
            if (rel.idP > 0) { sql += "r0.idP = "+rel.idP.ToString(); cond = true;}
            if (rel.idC > 0) { if (cond==true) sql += " and "; cond = true; sql += "r0.idC = "+rel.idC.ToString(); }
            if(rtA != null && rtA.Count > 0){ if (cond==true) sql += " and ";  sql += "r0.rtA in (" + String.Join(",", rtA) + ")"; cond = true;}
            if (rel.rtB > 0) { if (cond==true) sql += " and "; sql += "r0.rtB="+rel.rtB.ToString(); cond = true;}
            if(result_A.Count > 0) { if (cond==true) sql += " and "; sql += "o1.a in ("+ String.Join(",", result_A) + ")"; cond = true;}
            if(result_b != null && result_b.Count > 0) { if (cond==true) sql += " and "; sql += "o1.b in ("+ String.Join(",", result_b) + ")"; cond = true;}
            if(result_c != null && result_c.Count > 0) { if (cond==true) sql += " and "; sql += "o1.c in ("+ String.Join(",", result_c) + ")"; cond = true;}
            if(exclude_ids != null && exclude_ids.Count > 0) { if (cond==true) sql += " and "; sql += "o1.id not in ("+ String.Join(",", exclude_ids) + ")"; cond = true;}
            // Grouping by every selected r0 and o1 column gives one row per relation and object
            // pair for the count; the order is Seq, then o1.d, then o1.id.
            sql += " group by o1.id, o1.a, o1.b, o1.c, o1.d, o1.e, r0.id, r0.idP, r0.idC, r0.rtA, r0.rtB, r0.rtC, r0.Seq order by r0.Seq, o1.d, o1.id";
            return conn.ExDt(sql, 30);
        }
        /// <summary>
        /// Shorter form with no o1.c filter and no excluded ids.
        /// </summary>
        public static DataTable GetTier1_revised(this Rel rel, DbConn conn, List<ObjTypes> result_a, List<int> result_b,
            List<RelTypes> rtAs = null)
        {
            return GetTier1_revised(rel,conn,result_a,result_b,null,rtAs);
        }
        
        /// <summary>
        /// Same query as GetTier1_revised, but the source values come in as integers instead of a
        /// Rel, and the result is mapped to Tier1 objects through AddTableRecords. Casting each
        /// rtAs and result_a value to its enum type and back leaves the integer unchanged.
        /// </summary>
        public static List<Tier1> GetTier1_forApi(DbConn conn, int source_rtA, int source_rtB, 
            int source_idP, int source_idC, List<int> result_a, List<int> result_b, 
            List<int> result_c, List<int> rtAs = null,  List<int> exclude_ids = null, string desc_query = null)
        {
            List<int> rtA = new List<int>();
            if (rtAs != null)
            {
                foreach (int rel_type in rtAs)
                {
                    var r = (RelTypes)(rel_type);
                    rtA.Add((int)r);
                }
            }
            if (source_rtA > 0 && (!rtA.Contains(source_rtA)))
                rtA.Add(source_rtA);
            
            List<int> result_A = new List<int>();
            if (result_a != null)
            {
                foreach (int obj_type in result_a)
                {
                    var o = (ObjTypes)obj_type;
                    result_A.Add((int)o);
                }
            }
            string sql = "select distinct o1.id [o1id], o1.a [o1a], o1.b [o1b], o1.c [o1c], o1.d [o1d], o1.e [o1e], r0.id [r0id], r0.idP [r0idP], r0.idC [r0idC], r0.rtA [r0rtA], r0.rtB [r0rtB], r0.rtC [r0rtC], r0.Seq [r0Seq], ";
            sql += "count(r1.id) HasChildren from tblRel r0 inner join tblObj o1 on o1.id = r0.idC ";
            if(rtA != null && rtA.Count > 0)
            sql += " AND (r0.rtA is null or r0.rtA in (" + String.Join(",", rtA) + ") ) ";
            sql += "left join tblRel r1 on o1.id = r1.idP ";
            if(rtA != null && rtA.Count > 0)
            sql += " AND (r1.rtA is null or r1.rtA in (" + String.Join(",", rtA) + ") ) ";
            sql += "where ";
            bool cond = false;
            if (source_idP > 0) { sql += "r0.idP = "+source_idP.ToString(); cond = true;}
            if (source_idC > 0) { if (cond==true) sql += " and ";  sql += "r0.idC = "+source_idC.ToString(); cond=true; }
            if(rtA != null && rtA.Count > 0){ if (cond==true) sql += " and ";  sql += "r0.rtA in (" + String.Join(",", rtA) + ")"; cond = true;}
            if (source_rtB > 0) { if (cond==true) sql += " and "; sql += "r0.rtB="+source_rtB.ToString(); cond = true;}
            if(result_A.Count > 0) { if (cond==true) sql += " and "; sql += "o1.a in ("+ String.Join(",", result_A) + ")"; cond = true;}
            if(result_b != null && result_b.Count > 0) { if (cond==true) sql += " and "; sql += "o1.b in ("+ String.Join(",", result_b) + ")"; cond = true;}
            if(result_c != null && result_c.Count > 0) { if (cond==true) sql += " and "; sql += "o1.c in ("+ String.Join(",", result_c) + ")"; cond = true;}
            if(exclude_ids != null && exclude_ids.Count > 0) { if (cond==true) sql += " and "; sql += "o1.id not in ("+ String.Join(",", exclude_ids) + ")"; cond = true;}

            // A non-empty desc_query adds a contains match on o1.d: the text returned by
            // Module1.ReturnSQLString is wrapped in % wildcards inside a like pattern.
            if(desc_query != null && desc_query.Length > 0) { if (cond==true) sql += " and ";  sql = sql + "o1.d like '%" + Module1.ReturnSQLString(desc_query, true) + "%'";  cond = true; }
            sql += " group by o1.id, o1.a, o1.b, o1.c, o1.d, o1.e, r0.id, r0.idP, r0.idC, r0.rtA, r0.rtB, r0.rtC, r0.Seq order by r0.Seq, o1.d, o1.id";
            return AddTableRecords(conn, sql);
        } 
        /// <summary>
        /// Runs the query and maps every row through EComposite.GetNewTier1FromDataRow, keeping the
        /// order from the SQL order by.
        /// </summary>
        private static List<Tier1> AddTableRecords(DbConn conn, string sql)
        {
            // Populate table rows
            DataTable dt = conn.ExDt(sql, 30);
            List<Tier1> list = new List<Tier1>();
            foreach (DataRow dr in dt.Rows)
            {
                Tier1 t1 = EComposite.GetNewTier1FromDataRow(null, dr);
                list.Add(t1);
            }
            return list;
        }

        /// <summary>
        /// The prefix is put in front of every column name: "" for select * results and "r0" for
        /// aliased queries. A row whose rtA is below 1 returns null before any other column is
        /// read. Otherwise RelFromType picks the Rel subtype, and the remaining columns are unboxed
        /// as int.
        /// </summary>
        public static Rel GetNewRelFromDataRow(this DataRow dr, string prefix)
        {
            int rtA = Helpers.GetIntFromDataRow(dr, prefix + "rtA"); if (rtA < 1) { return null; }
            Rel rel = Rel.RelFromType((RelTypes)rtA);
            rel.id = (int)dr.Item(prefix + "id");
            rel.idP = (int)dr.Item(prefix + "idP");
            rel.idC = (int)dr.Item(prefix + "idC");
            rel.rtB = (int)dr.Item(prefix + "rtB");
            rel.rtC = (int)dr.Item(prefix + "rtC");
            rel.Seq = (int)dr.Item(prefix + "Seq");
            return rel;
        }
    }
}
