/*
 * Builds the rows for a DAD tree view. GetTreeRows picks a SQL text by context, runs it, and maps
 * each result row to a DADTree_Row. The three SQL builders read vwObjects joined with vwRelations
 * and order by relation Sequence. The attributes and folder queries add a HasChildren column,
 * while the groups query selects only vwObjects columns. LoadFromDataRow forces HasChildren to
 * true for Layer-typed and SavedLayout-subtype rows; otherwise it reads the column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Telbevex.Base;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using static Telbevex.Ext.ADO.DADInterop.DadIds;

namespace Telbevex.Ext.ADO.DADInterop
{
    public static class TreeCalls
    {
        /// <summary>
        /// builds rows to be loaded into a treeview
        /// </summary>
        /// <param name="dbDAD">ready to execute DAD database connection</param>
        /// <param name="context">Context specifies what is being opened in DAD (attributes of an object, groups root, components for a diagram, etc) to know what to query for</param>
        public static List<DADTree_Row> GetTreeRows(DbConn dbDAD, Contexts context, int layer_id, int parent_view_or_Folder_id)
        {
            string sql;
            switch (context)
            {
                case Contexts.Attributes:
                    //if you're asking for attributes of a component
                    sql = GetAttributesSql(parent_view_or_Folder_id);
                    break;

                case Contexts.Groups:
                    //if you're asking for the groups
                    sql = GetGroupsRootSql(layer_id);
                    break;

                case Contexts.FoldersAndComponentsForView:
                    //if you're asking for This folder... show all the components too
                    sql = GetFoldersForViewSql(layer_id, parent_view_or_Folder_id, true);
                    break;

                case Contexts.FoldersOnlyForView:
                    //if you're asking for This folder... show only the sub folders
                    sql = GetFoldersForViewSql(layer_id, parent_view_or_Folder_id, false);
                    break;

                default:
                    // Unlisted contexts return null, not an empty list.
                    return null;
            }

            var list = new List<DADTree_Row>();
            var ds = dbDAD.ExDt(sql, 30);
            var dt = ds;
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(GetRowFromDataRow(context, dr));
            }
            return list;
        }

        private static DADTree_Row GetRowFromDataRow(Contexts context, DataRow dr)
        {
            // An empty prefix means the plain column names are read.
            return LoadFromDataRow(context, dr, "");
        }

        private static DADTree_Row LoadFromDataRow(Contexts context, DataRow dr, string prefix)
        {


            DADTree_Row row = new DADTree_Row();
            row.id = (int)dr[prefix + "id"];
            // Every row is tagged as a DAD object, whatever its source.
            row.A = ObjTypes.DADXObj;
            row.B = (int)dr[prefix + "idType"];
            row.C = (int)dr[prefix + "idSubType"];
            row.D = (string)dr[prefix + "Description"];
            // Layers and saved layouts are always marked expandable, whatever the query returned.
            if (row.B == (int)ObjectTypes.Layer)
            {
                row.HasChildren = true;
            }
            else if (row.C == (int)objectSubTypes_Portal.SavedLayout)
            {
                row.HasChildren = true;
            }
            else
            {
                row.HasChildren = Helpers.GetBoolFromDataRow(dr, "HasChildren");
            }
            return row;
        }


        private static string GetAttributesSql(int parent_view_or_Folder_id)
        {
            // Returns children of the given parent that are attributes or saved layouts, and only
            // if the parent is a Layer or ComponentParent. HasChildren is a constant 0, but saved
            // layouts are forced to true when mapped.
            return $"select o2.*, r1.Sequence, 0 [HasChildren] from vwObjects o1\r\n" + 
                $"inner join vwRelations r1 on r1.idParent = o1.id and o1.id = {parent_view_or_Folder_id}\r\n" + 
                $"inner join vwObjects o2 on r1.id = o2.id\r\n" + 
                $"where o1.idType in ({(int)ObjectTypes.Layer}, {(int)ObjectTypes.ComponentParent}) \r\n" + 
                $"and ( o2.idType = {(int)ObjectTypes.Attribute} or o2.idSubType = {(int)objectSubTypes_Portal.SavedLayout} )\r\n" + 
                $"order by r1.Sequence";
        }

        private static string GetGroupsRootSql(int layer_id)
        {
            // Returns the layer's direct children whose subtype is GroupRoot.
            return $"select vwObjects.* from vwObjects \r\n" + 
                $"inner join vwRelations on vwObjects.id = vwRelations.id \r\n" +
                $"where vwRelations.idParent = {layer_id}\r\n" + 
                $"and vwObjects.idSubType = {(int)objectSubTypes_Portal.GroupRoot} \r\n" + 
                $"order by vwRelations.Sequence";
        }

        private static string GetFoldersForViewSql(int layer_id, int parent_view_or_Folder_id, bool includeComponents)
        {
            string fldr_Q_1;
            // The same filter text is used twice: once for the listed rows and once for the child
            // rows that decide HasChildren.
            if (includeComponents) { fldr_Q_1 = $"idType in ( {(int)ObjectTypes.Component}, {(int)ObjectTypes.ComponentParent} ) "; }
            else {                   fldr_Q_1 = $"idType = {(int)ObjectTypes.ComponentParent}"; }
            // HasChildren is 1 when a child passes the filter and has the same idType as the row.
            // DISTINCT merges the repeated rows: a folder with three subfolders joins to three
            // rows, all with HasChildren 1, and comes back as one. Rows are also limited to idTeam
            // equal to layer_id.
            return $"select distinct vwObjects.*, case when O2.id IS NULL then 0 else 1 end [HasChildren], vwRelations.Sequence\r\n" + 
                $" from vwObjects inner join vwRelations on vwObjects.id = vwRelations.id and vwRelations.idParent = {parent_view_or_Folder_id}\r\n" + 
                $" left join (vwRelations R2 left join vwObjects o2 \r\n" + 
                $" on R2.id = o2.id and o2.{fldr_Q_1} ) \r\n" + 
                $" on vwObjects.id = R2.idParent and vwObjects.idType = O2.idType\r\n" + 
                $" where vwObjects.{fldr_Q_1}\r\n" + 
                $" and vwObjects.idTeam = {layer_id} order by vwRelations.Sequence;";
        }
    }
}
