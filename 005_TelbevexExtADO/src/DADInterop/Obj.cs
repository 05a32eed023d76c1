/*
 * Loads objects from the DAD database into XObj values and assembles the detail wrapper for a
 * single object. GetNewObjFromDataRow is the shared row mapper that every loader and search passes
 * through. The procedure argument lists switch on the connection's DataSourceCategory, because the
 * v13 calls take one more argument than the v14 calls. PopulateSimObjectWrapper first loads the
 * object, then adds summary data and, depending on type and subtype, relationships, reference
 * files, connection points, blocks, wiring and map coordinates, noting each stage on an optional
 * timestamp log.
 */
using System.Data;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class Obj 
    {
        /// <summary>
        /// Returns a wrapper even when the object is not found; in that case Obj is null and
        /// nothing else is loaded.
        /// </summary>
        public static DadObjectWrapper PopulateSimObjectWrapper(DbConn dbDAD, int sim_object, int project_id, 
                    TrafficRouterCallInfo? callinfo = null)
        {
            DadObjectWrapper retVal = new DadObjectWrapper();

            retVal.Obj = GetNewObj(dbDAD, sim_object, project_id);
            
            if (retVal.Obj == null)
                return retVal;

            // Summary data is always replaced: the list is cleared first, so a null result leaves
            // it empty. Failures here and in GetRelationships are not caught.
            List<DataAtt>? summaryAtts = Data.LoadSummaryData(retVal.Obj.id, dbDAD);
            
            callinfo?.AddTimestamp("Summary data loaded.");
            retVal.Obj.SummaryAtts.Clear();
            if (summaryAtts != null)
            {
                retVal.Obj.SummaryAtts.AddRange(summaryAtts);
            }


            // Components, connectors, EquipmentProperty objects of subtype EpropReq_NamePlates and
            // System objects of subtype SystemComponent get relationships and reference files.
            if (
                      retVal.Obj.B == (int)DadIds.ObjectTypes.Component
                    || retVal.Obj.B == (int)DadIds.ObjectTypes.Connector
                    || (retVal.Obj.B == (int)DadIds.ObjectTypes.EquipmentProperty && retVal.Obj.C == (int)DadIds.Subtypes.EpropReq_NamePlates)
                    || (retVal.Obj.B == (int)DadIds.ObjectTypes.System && retVal.Obj.C == (int)DadIds.Subtypes.SystemComponent)
                )
            {
                retVal.Relationships  = DADInterop.Relations.GetRelationships(dbDAD, retVal.Obj);


                callinfo?.AddTimestamp("Relationships data loaded.");
                retVal.UpdateLocationTypeStrings(dbDAD.DataSourceCategory);

                // Each optional load catches its own exception and records only the message on
                // callinfo, so a failure leaves that field unset while later stages still run.
                try
                {
                    retVal.RefFiles = Files.GetRefFiles(retVal.Obj.id, dbDAD, project_id);
                    callinfo?.AddTimestamp("Ref files loaded.");
                }
                catch (Exception e)
                {
                    callinfo?.AddTimestamp("Ref files exception: " + e.Message + ".");
                }
            }


            // Only connectors and components get connection points, a block and wiring.
            if (retVal.Obj.B == (int)DadIds.ObjectTypes.Connector
                || retVal.Obj.B == (int)DadIds.ObjectTypes.Component)
            {
                try
                {
                    retVal.ConnPnts = DADInterop.Relations.GetRelatedObjs(retVal.Obj.id, dbDAD, (int)DadIds.Subtypes.ConnectionPoint, project_id);
                    callinfo?.AddTimestamp("ConnPnts loaded.");

                }
                catch (Exception e)
                {
                    callinfo?.AddTimestamp("ConnPnts exception: " + e.Message + ".");
                }

                if (retVal.Obj.B == (int)DadIds.ObjectTypes.Component)
                {
                    try
                    {
                        retVal.Block = DADInterop.Connections.GetBlock_Component(retVal.Obj.id, dbDAD, project_id);
                        callinfo?.AddTimestamp("Component Block loaded.");

                    }
                    catch (Exception e)
                    {
                        callinfo?.AddTimestamp("Component Block exception: " + e.Message + ".");
                    }

                    // System data is replaced in the same way as summary data. Any attribute with
                    // the MapCoords_Coordinates id and a non-null DataRec sets GeoCoords, and the
                    // last such match wins.
                    List<DataAtt>? systemAtts = DADInterop.Data.LoadSystemData(retVal.Obj.id, dbDAD);
                    callinfo?.AddTimestamp("Component System data loaded (for geocoords).");
                    retVal.Obj.SystemAtts.Clear();
                    if (systemAtts != null)
                    {
                        retVal.Obj.SystemAtts.AddRange(systemAtts);
                    }

                    foreach (DataAtt da in retVal.Obj.SystemAtts)
                    {
                        if (da.id == (int)Telbevex.Base.DADids.Att_ids.MapCoords_Coordinates)
                        {
                            DataRec? attVal = da.DataRec;
                            if (attVal != null)
                            {
                                retVal.GeoCoords = attVal.vString();
                            }
                        }
                    }
                }
                else if (retVal.Obj.B == (int)DadIds.ObjectTypes.Connector)
                {
                    try
                    {
                        retVal.Block = DADInterop.Connections.GetBlock_Connector(retVal.Obj.id, dbDAD, project_id);
                        callinfo?.AddTimestamp("Connector Block loaded.");

                    }
                    catch (Exception e)
                    {
                        callinfo?.AddTimestamp("Connector Block exception: " + e.Message + ".");
                    }

                }


                try
                {
                    retVal.Wiring = DADInterop.Connections.GetWiring(retVal.Obj.id, dbDAD, project_id);
                    callinfo?.AddTimestamp("Wiring loaded.");
                }
                catch (Exception e)
                {
                    callinfo?.AddTimestamp("Wiring exception: " + e.Message + ".");
                }
            }

            return retVal;
        }
        /*
 * Returns a hierarchy of ids, descriptions, and layers for a given object id.  Optionally
 * filter by provided allowed relation types.
 *
 */
        public static ObjectHierarchyDetails GetHierarchy(DbConn conn, int id, List<int> relation_ids, bool includeSelf)
        {
            ObjectHierarchyDetails retVal = new ObjectHierarchyDetails();
            DataTable dt;
            // Builds the spObjectHierarchyDetails arguments: relation ids joined by commas, e.g.
            // [3, 7] gives '3,7', or an empty string when the list is null or empty; rev is always
            // 0, and includeSelf becomes 1 or 0.
            string selfString = "0";
            if(includeSelf)
            {
                selfString = "1";
            }
            string rev = "0";
            string relationString = "";
            if (relation_ids != null && relation_ids.Count > 0)
            {
                relationString = string.Join<int>(",", relation_ids);
            }

            string sql = "exec spObjectHierarchyDetails " + id + ", '" + relationString + "', " + rev + ", " + selfString;
            dt = conn.ExDt(sql, 30);
            // Only the first row is read; no rows returns null.
            if (dt.Rows.Count == 0)
                return null;

            retVal.Description = Helpers.GetStringFromDataRow(dt.Rows[0], "Description");
            retVal.HierarchyString = Helpers.GetStringFromDataRow(dt.Rows[0], "HierarchyString");
            retVal.HierarchyString_NoView = Helpers.GetStringFromDataRow(dt.Rows[0], "HierarchyString_NoView");
            retVal.ids = Helpers.GetStringFromDataRow(dt.Rows[0], "ids");
            retVal.Layer_id = Helpers.GetIntFromDataRow(dt.Rows[0], "Layer_id");
            retVal.Parent_id = Helpers.GetIntFromDataRow(dt.Rows[0], "Parent_id");
            retVal.View_id = Helpers.GetIntFromDataRow(dt.Rows[0], "View_id");

            return retVal;
        }


        public static async Task<DateTime?> GetLastModified(DbConn dbDAD, int id)
        {
            // The scalar is cast straight to DateTime?, so it must be a DateTime or null.
            string sql = "select DateChanged from vwObjects where id = " + id.ToString();
            object o = dbDAD.ExSc(sql, 30, true);
            return (DateTime?)o;
        }

        public static XObj GetNewObj(DbConn conn, int id, int project_id)
        {
            // The v13 call has an extra empty-string argument after the id; any other category
            // leaves sql empty and returns null.
            string? sql = "";
            switch (conn.DataSourceCategory)
            {
                case DbConnInfo.Category.DAD_v13:
                    sql = "exec [spObjectBaseManagement] '" + id.ToString() + "', '', 0, 0, '', 1";
                    break;
                case DbConnInfo.Category.DAD_v14:
                    sql = "exec [spObjectBaseManagement] '" + id.ToString() + "', 0, 0, '', 1";
                    break;
            }
            if(sql == "")
            {
                return null;
            }

            DataTable dt = conn.ExDt(sql, 30);
            // Anything but exactly one row, whether none or several, yields null.
            if (dt.Rows.Count != 1)
                return null;

            return GetNewObjFromDataRow(dt.Rows[0], project_id);
        }

        public static async Task<List<XObj>?> GetNewObjs(DbConn conn, List<int> ids, int project_id)
        {
            // All ids go into a single comma-separated argument, so the whole list takes one
            // query; unsupported categories return null, and rows are mapped in the order
            // returned.
            string? sql = "";
            switch (conn.DataSourceCategory)
            {
                case DbConnInfo.Category.DAD_v13:
                    sql = "exec [spObjectBaseManagement] '" + string.Join(",", ids) + "', '', 0, 0, '', 1";
                    break;
                case DbConnInfo.Category.DAD_v14:
                    sql = "exec [spObjectBaseManagement] '" + string.Join(",", ids) + "', 0, 0, '', 1";
                    break;
                default:
                    return null;
            }

            DataTable dt = conn.ExDt(sql, 30);

            List<XObj> retVal = new List<XObj>();
            foreach (DataRow dr in dt.Rows)
                retVal.Add(GetNewObjFromDataRow(dr, project_id));

            return retVal;
        }

        /// <summary>
        /// Shared row mapper: id, B, C, D and E come from the id, idType, idSubType, Description
        /// and idTeam columns by direct cast, so a null or differently typed column throws. Project
        /// comes from the caller, not from the row.
        /// </summary>
        public static XObj GetNewObjFromDataRow(DataRow dr, int project_id)
        {
            XObj retVal = new XObj();

            retVal.id /* 0 */ = (int)dr["id"];
            retVal.B /* 1 */ = (int)dr["idType"];
            retVal.C /* 2 */ = (int)dr["idSubType"];
            retVal.D /* 3 */ = (string)dr["Description"];
            retVal.E /* 4 */ = (int)dr["idTeam"];
            retVal.Project = project_id;

            return retVal;
        }


        /// <summary>
        /// Runs one fixed spObjectBaseManagement call, with the same v13 argument shift as
        /// GetNewObj, and maps every row using proj.id; other categories or a null table give an
        /// empty list.
        /// </summary>
        public static List<XObj> GetLayers2(DbConn conn, Project proj)
        {
            DataTable? dt = null;
            List<XObj> retVal = new List<XObj>();
            string? sql = "";
            switch (conn.DataSourceCategory)
            {
                case DbConnInfo.Category.DAD_v13:
                    sql = "exec [spObjectBaseManagement] '9500', '', 20, 1415, '1833', 1";
                    break;
                case DbConnInfo.Category.DAD_v14:
                    sql = "exec [spObjectBaseManagement] '9500', 20, 1415, '1833', 1";
                    break;
                default:
                        return retVal;
            }
            
            dt = conn.ExDt(sql, 30);

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                    retVal.Add(GetNewObjFromDataRow(dr, proj.id));
            }

            return retVal;
        }

        /// <summary>
        /// Gets the list of views in the specified layer.
        /// </summary>
        /// <param name="conn">The database connection</param>
        /// <param name="layer_id">A layer id, which is really just an Object id at the moment.</param>
        /// <param name="view_subtypes">A list of view (subtype) ids that should be included in the layer's list of views.</param>
        /// <param name="project_id">The id of the project to which the layer and the views belong.</param>
        /// <returns>A List of View XObjs.</returns>
        public static List<XObj> GetViewsForLayer(DbConn conn, int layer_id, List<int> view_subtypes, int project_id, int rel_subtype = 0)
        {
            // Selects objects whose relation has layer_id as parent and whose subtype is in
            // view_subtypes, ordered by the relation's Sequence; a rel_subtype above 0 also
            // restricts the relation subtype.
            string sql =
                @"select vwObjects.* from vwObjects inner join vwRelations on vwObjects.id = vwRelations.id 
                           where vwRelations.idParent = " + layer_id.ToString() +
                                   " and vwObjects.idSubType in (" + string.Join(",", view_subtypes) + ")";
            if (rel_subtype > 0)
                sql += " and vwRelations.idSubType = " + rel_subtype.ToString();
            sql += " order by vwRelations.Sequence";
            DataTable dt = conn.ExDt(sql, 30);

            List<XObj> retVal = new List<XObj>();
            foreach (DataRow dr in dt.Rows)
                retVal.Add(GetNewObjFromDataRow(dr, project_id));

            return retVal;
        }


        /*
         * Searches for an object in the current "find" database that
         * matches the desired description text.
         * 
         * Here, layers is a List<int> with either no object or one int
         * specified layer. (Eventually we probably want to allow a multi
         * layer select.
         */
        public static List<Tuple2_IntXObj> Search(DbConn conn, int project_id, List<int> layers, string searchString, List<int> types)
        {
            // Returns at most 500 objects whose description contains searchString, with single
            // quotes doubled, each paired with the id of the object its idTeam points to.
            string sql = @"select top 500 o.*, layer.id [layer_id], layer.description [layer_d] from vwObjects o
                inner join vwObjects layer on layer.id = o.idTeam
                where o.[description] like '%" + searchString?.Replace("'", "''") + "%'";

            // The type and layer filters apply only when the list's first element is above 0; the
            // whole list is then used.
            if (types != null && types.Count > 0 && types[0] > 0)
                sql += " and o.idType in (" + string.Join(",", types) + ")";
            if (layers != null && layers.Count > 0 && layers[0] > 0)
                sql += " and o.idTeam in (" + string.Join(",", layers) + ")";
            // Results are ordered by idTeam, then idType, then description.
            sql += " order by o.idTeam, o.idType, o.[description]";

            DataTable dt = conn.ExDt(sql, 30);

            List<Tuple2_IntXObj> retVal = new List<Tuple2_IntXObj>();
            foreach (DataRow dr in dt.Rows)
                retVal.Add(new Tuple2_IntXObj((int)dr["layer_id"], GetNewObjFromDataRow(dr, project_id)));
            return retVal;
        }


        // No project id, this is just for self-source lookups; there shouldn't be any spreadsheets in the attributes.
        public static List<string> GetSelfSourceLookupValues(DbConn conn, int id)
        {
            List<string> retVal = new List<string>();

            // Passes the ObjectId lookup type and the id; the first column of each returned row is
            // collected as a string.
            string sql = "exec spSelfSourceLookup " + ((int)DadIds.LookupTypes.ObjectId).ToString()
                + ", " + id;
            DataTable dt = conn.ExDt(sql, 30);

            foreach (DataRow dr in dt.Rows)
                retVal.Add(Helpers.GetStringFromDataRow(dr, 0));

            return retVal;
        }
    }
}
