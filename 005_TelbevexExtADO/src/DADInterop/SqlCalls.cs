/*
 * Builds and runs DAD API stored-procedure calls and a staging-table import. The AddRefFile
 * overloads, AddFile and AddActivity each send one procedure call, with the values joined into the
 * SQL text and the string values passed through ReturnSQLString. InsertRow writes one row to
 * tblAPI_Import and returns the new identity. ProcessAndReturnImportResults runs spAPI_Import and
 * then reads tblAPI_Import_Results for the given dad_uid values.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Dad;
using System;
using System.Collections.Generic;
using System.Data;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class SqlCalls
    {

        public static int AddRefFile(DbConn dadConn, int checkOnly, int file_id, int AE_Project_id, int Parent_id)
        {
            // Fills the trailing binary parameters with fixed values: 0, '0', '', 0 and ''. The
            // returned scalar must unbox as an int.
            string sql = "exec spAPI_AddRefFile " + checkOnly + ", " + file_id + ", " + AE_Project_id + ", " + Parent_id + ", 0, '0', '', 0, ''";
            return (int)dadConn.ExSc(sql, 30, true);
        }


        public static int AddRefFile(DbConn dadConn, int checkOnly, int file_id, int AE_Project_id, int Parent_id, int binary_id, int isCompressed, string FileExtension, int Length, string OriginalName)
        {
            // isCompressed is sent as quoted text, even though it is an int.
            string sql = "exec spAPI_AddRefFile " + checkOnly + ", " + file_id + ", " + AE_Project_id + ", " + Parent_id +
                ", " + binary_id + ", '" + isCompressed + "', '" +
                Base.Helpers.ReturnSQLString(FileExtension, true) + "', " + Length + ", '" + Base.Helpers.ReturnSQLString(OriginalName, true) + "'";
            return (int)dadConn.ExSc(sql, 30, true);
        }


        public static int AddFile(DbConn dadConn, int activity_id, int binary_id, int Length, string shortFilenameNoExtension)
        {
            // The compression flag is fixed at '0' and the extension at '.pdf'. The result of ExNq
            // is returned unchanged.
            string sql = "exec spAPI_AddFile " + activity_id + ", " + binary_id + ", '0', '.pdf', " + Length + ", '" + Base.Helpers.ReturnSQLString(shortFilenameNoExtension, true) + "'";
            return dadConn.ExNq(sql, 30, true);
        }

        public static int AddActivity(DbConn dadConn, int xo_id, long date, string desc, string username, int ae_activity_id, int ae_master_id, int ae_project_id)
        {
            // The date is sent as its raw long number.
            string sql = "exec spAPI_AddActivity " + xo_id.ToString() + ", " + date.ToString() + ", '" + Base.Helpers.ReturnSQLString(desc, true) + "', '" +
                Base.Helpers.ReturnSQLString(username, true) + "', " + ae_activity_id + ", " + ae_master_id + ", " + ae_project_id + " ";

            var iii = dadConn.ExSc(sql, 30, true);
            // Convert.ToInt32 accepts any convertible scalar type, unlike the direct casts above.
            return Convert.ToInt32(iii);
        }


        public static int InsertRow(DbConn dadConn, ExportToApiRow row)
        {
            string sql1 = "Insert into tblAPI_Import " +
            "(External_id, TAG_Name, DAD_Portal, DAD_Layer, MatchingAttribute_Name, MatchingAttribute_Value" +
            "";

            // The column list and the value list are built in the same order. Each conditional
            // column block below has a matching value block, and the two must stay aligned.
            if (row.columns_for_insert > 0)
            {
                for (int col_num = 1; col_num <= row.columns_for_insert; col_num++)
                {
                    sql1 += ", Attribute" + col_num + "_Name, Attribute" + col_num + "_Value";
                }
            }

            if (row.locationHierarchy != null && row.locationHierarchy.Length > 0)
            {
                sql1 += ", LocationParentAttribute_Name, LocationParentAttribute_Value";
            }
            if (row.typeHierarchy != null && row.typeHierarchy.Length > 0)
            {
                sql1 += ", TypeParentAttribute_Name, TypeParentAttribute_Value";
            }

            sql1 += ") values ( " +
                row.external_to_dad_id + ", " +
                "'" + Base.Helpers.ReturnSQLString(row.tagName, true) + "'," +
                " '" + "" + "'," +
                " '" + Base.Helpers.ReturnSQLString(row.layerName, true) + "'," +
                " '" + Base.Helpers.ReturnSQLString(row.match_type, true) + "'," +
                " '" + Base.Helpers.ReturnSQLString(row.match_value, true) + "'";

            if (row.columns_for_insert > 0)
            {
                // column_values must split on Delim1 into at least 2 × columns_for_insert parts.
                // For example, 2 columns read cols[0] to cols[3], as Attribute1_Name,
                // Attribute1_Value, Attribute2_Name and Attribute2_Value.
                string[] cols = Base.Helpers.SplitStringWithString(row.column_values, TelbevexConstants.Delim1);
                int j = 0;
                for (int col_num = 0; col_num < row.columns_for_insert; col_num++)
                {
                    sql1 += ", '" + Base.Helpers.ReturnSQLString(cols[j], true) + "'";
                    j++;
                    sql1 += ", '" + Base.Helpers.ReturnSQLString(cols[j], true) + "'";
                    j++;
                }
            }

            if (row.locationHierarchy != null && row.locationHierarchy.Length > 0)
            {
                // Both hierarchies use the literal name 'DAD:HierarchyCreate'. The location pair
                // comes before the type pair, matching the column order.
                sql1 += ", 'DAD:HierarchyCreate', '" + Base.Helpers.ReturnSQLString(row.locationHierarchy, true) + "'";
            }
            if (row.typeHierarchy != null && row.typeHierarchy.Length > 0)
            {
                sql1 += ", 'DAD:HierarchyCreate', '" + Base.Helpers.ReturnSQLString(row.typeHierarchy, true) + "'"; 
            }

            // scope_identity in the same batch returns the identity created by this insert. It is
            // a numeric value, hence the Convert below.
            sql1 += ");  select scope_identity()";

            var returnVariable = dadConn.ExSc(sql1, 30, true);

            return Convert.ToInt32(returnVariable);
        }



        public static List<Tuple3_IntIntString> ProcessAndReturnImportResults(DbConn dadConn, List<int> dad_uids)
        {
            List<Tuple3_IntIntString> resultsList = new List<Tuple3_IntIntString>();

            // The import runs before the empty checks, so it runs even when no results are
            // requested.
            dadConn.ExNq("exec spAPI_Import;", 600, true);

            if (dad_uids == null || dad_uids.Count == 0)
            {
                return resultsList;
            }

            // A single id of 0 is treated the same as no ids.
            if (dad_uids.Count == 1 && dad_uids[0] == 0)
            {
                return resultsList;
            }

            //select the rows from the import results table.
            string sql = "select * from tblAPI_Import_Results where dad_uid in (" + string.Join(",", dad_uids) + ") order by [sequence]";

            var importResultsDt = dadConn.ExDt(sql, 30);
            var rows = importResultsDt;
            if (rows != null && rows.Rows.Count > 0)
            {
                foreach (DataRow dr in rows.Rows)
                {
                    // External_id and DAD_id must be non-null ints, or the casts throw.
                    int externalId = (int)dr["External_id"];
                    int dadId = (int)dr["DAD_id"];
                    // A null Comment is read as a null string.
                    string comment = dr["Comment"] as string;

                    resultsList.Add(new Tuple3_IntIntString(externalId, dadId, comment));
                }
            }
            return resultsList;
        }


    }
}
