/*
 * Reads connection rows from the database through DbConn.ExDt and turns each row into an
 * XHighLevelConn or XLowLevelConn, setting Project to the caller's assetDb_id. GetBlock_Component
 * and GetWiring run stored procedures for a parent id. GetBlock_Connector wraps one id in a list
 * and hands it to GetBlock_Connectors, which builds a SQL query over the given connector ids. All
 * paths share the private LoadFromDataRow overloads. The low-level overload fills the high-level
 * fields first and then the wiring fields, so each row it reads must carry the columns of both.
 * Results keep the order in which the database returns rows.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Ext.ADO.DADInterop
{
    public class Connections
    {
        /// <summary>
        /// Returns one XHighLevelConn per row that spObjectConnections gives for parent_id. An
        /// empty result gives an empty list.
        /// </summary>
        public static List<XHighLevelConn> GetBlock_Component(
            int parent_id,
            DbConn dadConn,
            int assetDb_id)
        {
            // The parent id is written into the command text as a number, followed by a fixed
            // second argument of 0.
            string sp = "exec spObjectConnections " + parent_id + ", 0";
            var ct1Connections = dadConn.ExDt(sp, 30);

            List<XHighLevelConn> connections = new List<XHighLevelConn>();

            foreach (System.Data.DataRow r in ct1Connections.Rows)
            {
                var hlc = new XHighLevelConn();
                hlc.Project = assetDb_id;
                LoadFromDataRow(hlc, r);
                connections.Add(hlc);
            }
            return connections;
        }
        /// <summary>
        /// Wraps the single id in a one-element list, so the same query and row mapping as the
        /// multi-id form are used.
        /// </summary>
        public static List<XHighLevelConn> GetBlock_Connector(
            int connector_id,
            DbConn dadConn,
            int assetDb_id)
        {
            return GetBlock_Connectors(new List<int> { connector_id }, dadConn, assetDb_id);
        }

        /// <summary>
        /// Returns one XHighLevelConn per matching cable row for any of connectorIds. A null or
        /// empty list returns an empty result without touching the database.
        /// </summary>
        public static List<XHighLevelConn> GetBlock_Connectors(List<int> connectorIds, DbConn dadConn, int assetDb_id)
        {
            var retVal_Connections = new List<XHighLevelConn>();
            if (connectorIds == null || connectorIds.Count == 0)
            {
                return retVal_Connections;
            }

            // Each cable row cc1 is paired with every other row of the same connector that has a
            // different step (cc2), which gives the component on the far side. A two-ended
            // connector therefore yields two rows, one seen from each end. The inner joins mean a
            // connector with no matching relation or attribute record produces no rows. The ids
            // become an IN list, so [4, 9] gives "in (4,9)". Rows come out ordered by connector,
            // then side.
            string sql = @"select cc1.*,
            o1.Description Component_Description,
            o1.idSubType Component_idSubType,
            o2.description Connector_Description,
            o2.idSubType Connector_idSubType,
            o3.description OppositeComponent_Description,
            o3.id OppositeComponent_id,
            dbo.fnScope(cc1.idconnector) [Scope],
            d1.value [CreationContext]
            from vwConnCables cc1
            inner join vwObjects o1 on o1.id = cc1.idComponent
            inner join vwObjects o2 on o2.id = cc1.idConnector
            inner join vwConnCables cc2 on cc1.idconnector = cc2.idconnector and cc1.step <> cc2.step
            inner join vwObjects o3 on o3.id = cc2.idComponent
            inner join vwRelations r on o2.id = r.id
            inner join vwObjectsData d1 on r.idParent = d1.idObject and d1.idAttribute = 2533
            where cc1.idConnector in (" + String.Join<int>(",", connectorIds) + @")
            order by cc1.idConnector, cc1.side";

            var ct1Connections = dadConn.ExDt(sql, 30);
            foreach (System.Data.DataRow r in ct1Connections.Rows)
            {
                var hlc = new XHighLevelConn();
                hlc.Project = assetDb_id;
                LoadFromDataRow(hlc, r);
                retVal_Connections.Add(hlc);
            }
            return retVal_Connections;
        }

        /// <summary>
        /// Returns low-level wiring rows from spLowLevelConnections for parent_id. Each row is
        /// mapped by the XLowLevelConn overload, so each row must also carry the high-level
        /// columns.
        /// </summary>
        public static List<XLowLevelConn> GetWiring(
            int parent_id,
            DbConn dadConn,
            int assetDb_id)
        {
            // Unlike GetBlock_Component, this passes the parent id as a quoted string literal.
            string sp = "exec spLowLevelConnections '" + parent_id.ToString() + "', 0";
            var ct1Connections = dadConn.ExDt(sp, 30);

            List<XLowLevelConn> connections = new List<XLowLevelConn>();
            foreach (System.Data.DataRow r in ct1Connections.Rows)
            {
                var llc = new XLowLevelConn();
                llc.Project = assetDb_id;
                LoadFromDataRow(llc, r);
                connections.Add(llc);
            }
            return connections;
        }

        /// <summary>
        /// Copies the shared columns by direct cast. A missing column, or a DBNull in any of these
        /// cast columns, throws instead of leaving a default value.
        /// </summary>
        private static void LoadFromDataRow(
            XHighLevelConn hlc,
            System.Data.DataRow dr)
        {
            hlc.Component_Description = (string)dr["Component_Description"];
            hlc.Component_id = (int)dr["idComponent"];
            hlc.Component_idSubType = (int)dr["Component_idSubType"];
            hlc.Connector_Description = (string)dr["Connector_Description"];
            hlc.Connector_idSubType = (int)dr["Connector_idSubType"];
            hlc.OppositeComponent_id = (int)dr["OppositeComponent_id"];
            hlc.Connector_id = (int)dr["idConnector"];
            // HighLevelConnection_id is taken from the Step column.
            hlc.HighLevelConnection_id = (int)dr["Step"];
            hlc.OppositeComponent_Description = (string)dr["OppositeComponent_Description"];
            // Flipped may arrive as a short or an int. A short is converted through its text, so
            // (short)1 becomes "1" and then 1. Any other type, including DBNull, leaves Position
            // unchanged.
            object oFlipped = dr["Flipped"];
            if (oFlipped is short)
            {
                int i = int.Parse(((short)oFlipped).ToString());
                hlc.Position = i;
            }
            else if (oFlipped is int)
            {
                hlc.Position = (int)oFlipped;
            }

            // Side is handled the same way for byte or int. Any other type leaves Side unchanged.
            object oSide = dr["Side"];
            if (oSide is byte)
            {
                int i = int.Parse(((byte)oSide).ToString());
                hlc.Side = i;
            }
            else if (oSide is int)
            {
                hlc.Side = (int)oSide;
            }
        }
        private static void LoadFromDataRow(
            XLowLevelConn llc,
            System.Data.DataRow dr)
        {
            // The cast selects the high-level overload, so the shared fields are set first. With
            // the argument typed as XLowLevelConn, the call would pick this overload again.
            LoadFromDataRow((XHighLevelConn)llc, dr);

            llc.Component_ConnPnt_Description = (string)dr["ComponentConnPnt_Description"];
            llc.Component_ConnPnt_HasGroupings = (int)dr["ComponentConnPnt_HasGroupings"];
            llc.Component_ConnPnt_id = (int)dr["ComponentConnPnt_id"];
            llc.Component_LowLevel_id = (int)dr["Component_LowLevel_id"];
            llc.ConnectorWire_id = (int)dr["ConnectorWire_id"];
            llc.ConnectorWire_Description = (string)dr["ConnectorWire_Description"];
            llc.ConnectorWire_Marker = (string)dr["ConnectorWire_Marker"];
            llc.LowLevelConnection_id = (int)dr["Connection_id"];
            llc.OppositeComponent_ConnPnt_Description = (string)dr["OppositeComponentConnPnt_Description"];
            llc.OppositeComponent_ConnPnt_id = (int)dr["OppositeComponent_ConnPnt_id"];
            llc.ConnectorWire_isSingleWire = (int)dr["ConnectorWire_isSingleWire"];
        }
    }
}
