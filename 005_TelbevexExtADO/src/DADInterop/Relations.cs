/*
 * Reads relationship data for DAD objects: related objects through spObjectBaseManagement, project
 * layers filtered from those, and a Relationships model for each object. GetRelationships chooses
 * by data source category. For v13 it fills either the saved-layout children (for
 * ProcessPlant-subtype objects) or the layer links, and then the parent folder tree. For v14 it
 * fills only a flat tree list carrying depth and parent ids. The v13 tree arrives as a DataSet of
 * tables, each found by the idParent of its first row, and GetRelationships_Tree_ChildNodes walks
 * it recursively. The private helpers write into the Relationships instance passed in instead of
 * returning values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects.Dad;
using System.Data;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using System.Collections.ObjectModel;
using System.ComponentModel;
using static Telbevex.Base.Objects.Dad.Relationships;
using static Telbevex.Ext.ADO.DADInterop.DadIds;
using static Telbevex.Ext.ADO.Module1;
using Telbevex.Ext.ADO.Connectivity;
using static Telbevex.Base.External.XObj;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class Relations
    {
        public static List<XObj> GetLayers(DbConn dadConn, int project_id)
        {
            int RelSubType_Layering = (int)iType_Rel.Layering;
            int LayerSUbType_Layer = (int)Subtypes.Layer;
            // 9500 is passed as the parent id, filtered by the Layering relation subtype.
            // project_id is handed to every object that is built. The connection must be v13 or
            // v14, because for other categories GetRelatedObjs returns null.
            List<XObj> result = GetRelatedObjs(9500, dadConn, RelSubType_Layering, project_id);
            List<XObj> projectLayers = new List<XObj>();

            foreach (var item in result)
            {
                // Keeps only related objects whose C equals Subtypes.Layer; everything else is
                // dropped.
                if (item.C == LayerSUbType_Layer)
                {
                    projectLayers.Add(item);
                }
            }
            return projectLayers;
        }

        /// <param name="RelSubType">A filter can be passed in here so that you only return results depending upon the relationship subtype. Pass in '0' to return all</param>
        public static List<XObj> GetRelatedObjs(int parent_id, DbConn dadConn, int RelSubType, int project_id)
        {


            string sql = "";
            switch (dadConn.DataSourceCategory)
            {
                case Base.Objects.DbConnInfo.Category.DAD_v14:
                    // The v14 and v13 calls send the same values, but the v13 call has an extra ''
                    // argument after the parent id.
                    sql = "exec spObjectBaseManagement '" + parent_id.ToString() + "', 20, " + RelSubType.ToString() + ", '', 1";
                    break;
                case Base.Objects.DbConnInfo.Category.DAD_v13:
                    sql = "exec spObjectBaseManagement '" + parent_id.ToString() + "', '', 20, " + RelSubType.ToString() + ", '', 1";
                    break;
                default:
                    // Returns null, not an empty list. GetRelationships_ForSavedLayout checks for
                    // this.
                    return null;
            }

            DataTable dt = dadConn.ExDt(sql, 30);

            List<XObj> result = new List<XObj>();
            foreach (DataRow dr in dt.Rows)
            {

                // Every row becomes an XObj tagged with the caller's project_id.
                result.Add(Obj.GetNewObjFromDataRow(dr, project_id));
            }
            return result;
        }


        public static Relationships GetRelationships(DbConn dbDAD, XObj xo)
        {
            // For categories other than v13 and v14, the model is returned holding only the object
            // id.
            Relationships model = new Relationships(xo.id);

            switch (dbDAD.DataSourceCategory)
            {
                case Base.Objects.DbConnInfo.Category.DAD_v13:
                    // On v13, ProcessPlant-subtype objects get saved-layout children and all
                    // others get layer links. The folder tree below is loaded in both cases.
                    if (xo.C == (int)objectSubTypes_Portal.ProcessPlant)
                    {
                        GetRelationships_ForSavedLayout(dbDAD, xo, model);
                    }
                    else
                    {
                        GetRelationships_LayerLinks(dbDAD, xo.id, model);
                    }
                    GetRelationships_Tree_v13(dbDAD, xo.id, model);
                    break;

                case Base.Objects.DbConnInfo.Category.DAD_v14:
                    GetRelationships_Tree_v14(dbDAD, xo.id, model);
                    break;
            }

            return model;
        }


        private static void GetRelationships_ForSavedLayout(DbConn dbDAD, XObj xo, Relationships vm)
        {
            // Returns quietly, leaving vm untouched, when there is no object or E is not positive.
            if (xo == null || xo.E <= 0) { return; }

            List<XObj> possibleLayoutViews = Obj.GetViewsForLayer(dbDAD, xo.E, new List<int>() { (int)Subtypes.SavedLayout }, 0, (int)Subtypes.RulesScope);
            if (possibleLayoutViews == null || possibleLayoutViews.Count == 0) { return; }
            // Only the first saved-layout view returned for the layer is used.
            XObj layoutView = possibleLayoutViews[0];

            //GET MEMBERS
            List<XObj> layoutMembers = GetRelatedObjs(xo.id, dbDAD, layoutView.id, 0);
            if (layoutMembers == null || layoutMembers.Count == 0) { return; }

            List<XObj> locationProps = Obj.GetViewsForLayer(dbDAD, xo.E, new List<int>() { (int)Subtypes.Attribute_ObjectLocationUnassigned, (int)Subtypes.Attribute_ObjectLocationAssigned, (int)Subtypes.GroupScope } , 0, 0);
            // First throws unless the layer has a view described "Location" or "Component
            // Location", one described "Type" or "Component Type", and one described "Connector
            // Type". Each list holds exactly that one id.
            List<int> locationPropIds = new List<int>(); locationPropIds.Add(locationProps.First(x => x.D == "Location" || x.D == "Component Location").id);
            List<int> typePropIds = new List<int>(); typePropIds.Add(locationProps.First(x => x.D == "Type" || x.D == "Component Type").id);
            List<int> connPropIds = new List<int>(); connPropIds.Add(locationProps.First(x => x.D == "Connector Type").id);

            foreach (var layoutMember in layoutMembers)
            {
                // Component members get their location and type hierarchy strings from two
                // GetHierarchy calls. Production-object members get the connector hierarchy as
                // TypeString. Members of any other B are not added.
                switch (layoutMember.B)
                {
                    case (int)ObjectTypes.Component:
                        {
                            Base.DataResults.DAD.ObjectHierarchyDetails locationDetails = Obj.GetHierarchy(dbDAD, layoutMember.id, locationPropIds, false);
                            layoutMember.LocationString = locationDetails.HierarchyString_NoView;
                            Base.DataResults.DAD.ObjectHierarchyDetails typeDetails = Obj.GetHierarchy(dbDAD, layoutMember.id, typePropIds, false);
                            layoutMember.TypeString = typeDetails.HierarchyString_NoView;
                            vm.ContainedChildren.Add(layoutMember);
                        }
                    break;
                case (int)ObjectTypes.ProcessPlant_ProductionObject:
                        {
                            Base.DataResults.DAD.ObjectHierarchyDetails portDetails = Obj.GetHierarchy(dbDAD, layoutMember.id, connPropIds, false);
                            layoutMember.TypeString = portDetails.HierarchyString_NoView;
                            vm.ContainedChildren.Add(layoutMember);
                        }
                    break;
                }
            }

        }

        private static void GetRelationships_LayerLinks(DbConn dbDAD, int id, Relationships vm)
        {
            // Cleared first, so repeated calls do not stack groups.
            vm.LayerLinks.Clear();

            string sql = $"exec spAssocMembers {id}, 0, 1";

            DataTable dt = dbDAD.ExDt(sql, 30);

            List<int> intIds = new List<int>();

            Relationships_Layer crntGroup = null;
            string crnt_Location = "";
            string crnt_Type = "";
            if (dt.Rows.Count == 0)
            {
                // An empty result still yields one placeholder group, with id 0 and the text
                // "None".
                vm.LayerLinks.Add(new Relationships_Layer(0, "None"));
            }
            else
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var layer_id = (int)dr["idTeam"];

                    // Rows are grouped by idTeam even when they are not contiguous. For example,
                    // rows with teams 5, 5, 7, 5 give two groups: team 5 with rows one, two and
                    // four, and team 7 with row three. The lookup only runs when the team changes.
                    if (crntGroup != null && crntGroup.Layer_id != layer_id)
                    {
                        crntGroup = vm.LayerLinks.FirstOrDefault(q => q.Layer_id == layer_id);
                    }
                    if (crntGroup == null)
                    {
                        var layer_Description = (string)dr["Description_Team"];
                        crntGroup = new Relationships_Layer(layer_id, layer_Description ?? "");
                        vm.LayerLinks.Add(crntGroup);
                    }

                    // E holds the row's idTeam, the same value used for grouping.
                    XObj xobj = new XObj()
                    {
                        id = (int)dr["id"],
                        B = (int)dr["idType"],
                        C = (int)dr["idSubType"],
                        D = (string)dr["Description"],
                        E = (int)dr["idTeam"]
                    };
                    if (!dt.Columns.Contains("Hierarchy_Location") || dr["Hierarchy_Location"] == DBNull.Value)
                    {
                        crnt_Location = "";
                    }
                    else
                    {
                        crnt_Location = (string)dr["Hierarchy_Location"];
                    }
                    if (!dt.Columns.Contains("Hierarchy_Type") || dr["Hierarchy_Type"] == DBNull.Value)
                    {
                        crnt_Type = "";
                    }
                    else
                    {
                        crnt_Type = (string)dr["Hierarchy_Type"];
                    }
                    // When there is no type hierarchy, the connector-type hierarchy is used as the
                    // type text.
                    if (crnt_Type == null || crnt_Type == "")
                    {
                        if (!dt.Columns.Contains("Hierarchy_ConnectorType") || dr["Hierarchy_ConnectorType"] == DBNull.Value)
                        {
                            crnt_Type = "";
                        }
                        else
                        {
                            crnt_Type = (string)dr["Hierarchy_ConnectorType"];
                        }
                    }

                    var crntItem = new Relationships_Item(xobj, crnt_Type, crnt_Location);
                    crntGroup.Items.Add(crntItem);
                }
            }

        }


        private static void GetRelationships_Tree_v13(DbConn dbDAD, int id, Relationships vm)
        {
            // Cleared first, so only this call's nodes remain.
            vm.TreeNodes.Clear();

            string sql = $"exec spTreeLoadParentFolderHierarchies '{id}', 0";

            DataSet ds = dbDAD.ExDs(sql, 30, true);

            // Only the first table supplies root nodes; the other tables are read as child tables.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                //now we only need to show certain kinds of objects

                var xobj = Obj.GetNewObjFromDataRow(dr, 0);

                // Roots are limited to Layer-typed rows with one of the listed subtypes. Child
                // nodes are not filtered this way.
                if (xobj.B == (int)ObjectTypes.Layer)
                {
                    switch (xobj.C)
                    {
                        case (int)objectSubTypes_Portal.GroupRoot:
                        case (int)Subtypes.Attribute_ObjectLocationUnassigned:
                        case (int)Subtypes.Attribute_ObjectLocationAssigned:
                        case (int)Subtypes.SavedLayout:
                        case (int)objectSubTypes_Portal.Discussions:
                            // these are the types of containers we want to allow selecting underneath...
                            var newItem = new Relationships_Item(xobj, "", "")
                            {
                                Depth = 0,
                                HasChildren = (int)dr["HasChildren"] == 1
                            };
                            vm.TreeNodes.Add(newItem);
                            if (newItem.HasChildren)
                            {
                                // Children are resolved recursively from the other tables in the
                                // same DataSet, so no further SQL is sent.
                                newItem.ChildNodes = GetRelationships_Tree_ChildNodes(ds, newItem);
                            }
                            break;
                    }
                }
            }
        }

        private static ObservableCollection<Relationships_Item> GetRelationships_Tree_ChildNodes(DataSet ds, Relationships_Item parent_node)
        {
            // The child table is chosen by matching idParent on its first row. The procedure must
            // therefore put each parent's children together in one table of their own.
            DataTable dt = GetRelationships_Tree_Table(ds, parent_node.xobj.id);
            var list = new ObservableCollection<Relationships_Item>();
            foreach (DataRow dr in dt.Rows)
            {
                Relationships_Item new_child_node = new Relationships_Item(Obj.GetNewObjFromDataRow(dr, 0), "", "")
                {
                    Depth = parent_node.Depth + 1,
                    HasChildren = (int)dr["HasChildren"] == 1
                };
                list.Add(new_child_node);
                if (new_child_node.HasChildren)
                {
                    new_child_node.ChildNodes = GetRelationships_Tree_ChildNodes(ds, new_child_node);
                }
            }
            return list;
        }

        private static DataTable GetRelationships_Tree_Table(DataSet ds, int parent_id)
        {
            // Returns the first non-empty table whose first row names this parent, including table
            // 0. It returns null if none matches.
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Rows.Count > 0)
                {
                    if ((int)dt.Rows[0]["idParent"] == parent_id)
                    {
                        return dt;
                    }
                }
            }
            return null;
        }

        private static void GetRelationships_Tree_v14(DbConn dbDAD, int id, Relationships vm)
        {
            vm.TreeNodes.Clear();

            string sql = $"exec spObjectRelationships '{id}', 0";

            DataSet ds = dbDAD.ExDs(sql, 30, true);

            // Every row of every table becomes a node, with no type filter. Nesting is not built
            // into ChildNodes; it is carried by idParent and Depth.
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var newItem = new Relationships_Item(Obj.GetNewObjFromDataRow(dr, 0), "", "")
                    {
                        Depth = Helpers.GetIntFromDataRow(dr, "Depth"),
                        HasChildren = Helpers.GetBoolFromDataRow(dr, "HasChildren"),
                        idParent = Helpers.GetIntFromDataRow(dr, "idParent")
                    };
                    vm.TreeNodes.Add(newItem);
                }
            }
        }
    }
}
