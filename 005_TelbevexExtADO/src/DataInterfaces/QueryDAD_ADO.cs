/*
 * Builds and edits a set of global temp tables (##Results_, ##Settings_, ##ColumnHeaders_ and
 * others) whose names end in a caller-supplied tempTableRef, so every call that passes the same
 * ref works on the same tables. Most operations go through a FilterDef_ADO built for layer 0 with
 * this object's connection, project and user. Column changes also go into the inherited Columns
 * list, which must stay in line with the columns of the ##Results_ table. A typical order is
 * BuildTable, then AddAndRemoveColumns and result reads as needed, then DropTempTables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.DADInterop;
using Telbevex.Base.DataResults;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.Sim;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.PivotData;
using Telbevex.Base.Interfaces;

namespace Telbevex.Ext.ADO.DataInterfaces
{
    public class QueryDAD_ADO : QueryDAD_Base
    {
        #region //Private Properties, Public Methods
        private DbConn dbDAD = null;
        private int proj_id = 0;
        private int user_id = 0;
        /// <summary>
        /// Copied into every FilterDef_ADO made by CreateFilterDef; nothing here changes it from
        /// true.
        /// </summary>
        private bool getLayerLinks = true;

        public QueryDAD_ADO(DbConn dbDAD, int proj_id, int user_id)
        {
            this.dbDAD=dbDAD;
            this.proj_id=proj_id;
            this.user_id=user_id;
            Columns = new List<QueryColumn>();
        }

        /// <summary>
        /// Returns a new FilterDef_ADO on each call, bound to layer 0 and to the temp tables named
        /// by tempTableRef.
        /// </summary>
        public FilterDef_ADO CreateFilterDef(string tempTableRef)
        {
            FilterDef_ADO d = new FilterDef_ADO(dbDAD, proj_id, user_id)
            {
                layer = 0
                , getLayerLinks = getLayerLinks
                , tempTableRef = tempTableRef
            };

            return d;
        }
        #endregion
        //--------------------------------------------------------------------------

        #region //Overridden Methods
        public override async Task<int> BuildTable(string tempTableRef, List<int> ids)
        {
            // The filter has a single item, the given ids, and Step1A builds the temp table from
            // it; its int result is returned unchanged.
            FilterDef_ADO d = CreateFilterDef(tempTableRef);
            FilterDefItem_ids fd = new FilterDefItem_ids { ids = ids };
            d.items.Add(fd);
            return await (d.Step1A_BuildTempTableAsync());
        }

        public override async Task<Tuple2_ListExternalAttributeRowPivotEs> GetEarlyAndFinalResults(string tempTableRef)
        {
            FilterDef_ADO filterDef = CreateFilterDef(tempTableRef);
            // The attribute rows are read before the final pivot results, and both come from the
            // same filter definition.
            List<ExternalAttributeRow> attribResults = await filterDef.Step1B_GetAttributesAndBuildResults();
            PivotEs spreadPivotResults = await filterDef.Step9_LoadFinalResultsAsync();
            return new Tuple2_ListExternalAttributeRowPivotEs(attribResults, spreadPivotResults);
        }

        public override async Task<PivotEs> Step9_GetFinalResultsAsync(string tempTableRef)
        {
            // Built inline rather than through CreateFilterDef, but with the same settings,
            // because getLayerLinks here is true just like the field.
            FilterDef_ADO filterDef = new FilterDef_ADO(dbDAD, proj_id, user_id)
            {
                layer = 0
                ,
                getLayerLinks = true
                ,
                tempTableRef = tempTableRef
            };
            return await (filterDef.Step9_LoadFinalResultsAsync());
        }

        public override async Task AddAndRemoveColumns(string tempTableRef, List<QueryAttributeBase> needToRemove, List<QueryAttributeBase> needToAdd)
        {
            // Columns may be null on an instance whose base state was reset, so it is recreated
            // before any removal or add looks it up.
            if (Columns == null)
            {
                Columns = new List<QueryColumn>();
            }

            //remove columns
            if (needToRemove != null)
            {
                // Each element is cast to QueryAttributeXObj; an element of any other
                // QueryAttributeBase type throws InvalidCastException. Removals run before
                // additions.
                foreach (QueryAttributeXObj q in needToRemove)
                {
                    await (RemoveColumn(tempTableRef, q));
                }
            }

            //add columns
            FilterDef_ADO filterDef = CreateFilterDef(tempTableRef);
            // Step2A adds both the Connector From and the Connector To columns, so this flag makes
            // sure it runs at most once even when both -7 and -8 are requested.
            bool columnAdded_ConnectorFromTo = false;
            if (needToAdd != null)
            {
                foreach (QueryAttributeXObj qax in needToAdd)
                {
                    // xo.B selects the kind of column: -1 marks built-in columns (-4 flags, -7/-8
                    // connector From/To), 27 an attribute column and 59 a hierarchy column. Any
                    // other B value is ignored and is not added to Columns. A B of -1 with some
                    // other id is added to Columns without a table step.
                    if (qax.xo.B == -1)
                    {
                        if (qax.xo.id == -4)
                        {
                            //it's a flag column
                            await (filterDef.Step4_AddFlagColumnsAsync());
                        }
                        else if (qax.xo.id == -7 || qax.xo.id == -8)
                        {
                            //it's a Connector From or To column
                            if (columnAdded_ConnectorFromTo == false)
                            {
                                //if this is the first time we've seen this type, then add the context_extra
                                await (filterDef.Step2A_AddContextExtra(0)); //add Connector From and To (only once)
                                columnAdded_ConnectorFromTo = true;
                            }
                        }
                        Columns.Add(new QueryColumn(qax));
                    }
                    else if (qax.xo.B == 27)
                    {
                        await (filterDef.Step2_AddAttributeColumnAsync(qax.xo.id));
                        Columns.Add(new QueryColumn(qax));
                    }
                    else if (qax.xo.B == 59)
                    {
                        await (filterDef.Step3_AddHierarchyColumnAsync(qax.xo.id, ""));
                        Columns.Add(new QueryColumn(qax));
                    }
                }
            }
        }

        private async Task RemoveColumn(string tempTableRef, QueryAttributeXObj qax)
        {
            // Only EO_DataRec columns are removed. Other column types stay in both the temp tables
            // and Columns.
            if (qax == null || qax.colType != QueryColumn.ColTypes.EO_DataRec)
            {
                return;
            }

            //--to avoid having to screw around with leaving bitmasks or using awkward clickthru links, let's simply remove the column entirely
            string term = "";
            string removeColumn = "";

            string returnString;
            string sql = "select ReturnString from " + TempTableName("##Settings_", tempTableRef);
            // ReturnString in ##Settings_ holds the column list used to read results. Each column
            // appears as ", [term_Value]", which is the text removed below.
            returnString = (string)dbDAD.ExSc(sql);

            // Maps the column to its name stem. For example, B 27 with id 12 gives "0_12", B 59
            // with id 12 gives "DFH_12", and -7/-8 give DF_From/DF_To. A B of -1 with any other id
            // leaves term empty, so all the SQL is skipped.
            if (qax.xo.B == -1)
            {
                switch (qax.xo.id)
                {
                    case -7:
                        term = "DF_From";
                        break;
                    case -8:
                        term = "DF_To";
                        break;
                }
            }
            else if (qax.xo.B == 27)
            {
                term = $"0_{qax.xo.id}";
            }
            else if (qax.xo.B == 59)
            {
                term = $"DFH_{qax.xo.id}";
            }
            if (term != "")
            {
                //remove the column from the return string
                returnString = returnString.Replace(", [" + term + "_Value]", "");
                // Single quotes are doubled so that the updated list can be embedded as a SQL
                // string literal.
                sql = $"update {TempTableName("##Settings_", tempTableRef)} set ReturnString = '{returnString.Replace("'", "''")}'";
                dbDAD.ExNq(sql);

                //remove the column header
                if (qax.xo.B == 27)
                {
                    sql = $"delete {TempTableName("##ColumnHeaders_", tempTableRef)} where Header = '{term}'";
                }
                else
                {
                    sql = $"delete {TempTableName("##ColumnHeaders_", tempTableRef)} where Header = '{term}_Value'";
                }
                dbDAD.ExNq(sql);
                // Each data column has four physical columns. For term "0_12" these are
                // [0_12_idData], [0_12_CellStyle], [0_12_Value] and [0_12_Formula], and all four
                // are dropped in one ALTER TABLE.
                removeColumn = $"[{term}_idData], [{term}_CellStyle], [{term}_Value], [{term}_Formula]";

                sql = $"alter table {TempTableName("##Results_", tempTableRef)} drop column {removeColumn};";
                dbDAD.ExNq(sql);
            }

            // Runs even when term was empty, so Columns loses the entry regardless. Matching is on
            // colType and UniqueId, and only the first match is removed.
            QueryColumn existingQueryColumn = Columns.FirstOrDefault(c => c.colType == qax.colType && c.qab.UniqueId == qax.UniqueId);
            if (existingQueryColumn != null)
            {
                Columns.Remove(existingQueryColumn);
            }
        }

        /// <summary>
        /// IF EXISTS lets this run after a partial build or a second time without failing on tables
        /// that were never created.
        /// </summary>
        public override async Task DropTempTables(string tempTableRef)
        {
            //just drop them all to make sure none are left behind
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##Results_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##Attributes_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##ColumnHeaders_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##Hierarchy_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##Hierarchy_Descriptions_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##QueryFilter_", tempTableRef), 30, true);
            dbDAD.ExNq("DROP TABLE IF EXISTS " + TempTableName("##Settings_", tempTableRef), 30, true);
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any ']' so the ref cannot end the identifier
        /// early. For example, "##Results_" and "a]b" give "[##Results_a]]b]".
        /// </summary>
        private static string TempTableName(string prefix, string tempTableRef)
        {
            return "[" + (prefix + tempTableRef).Replace("]", "]]") + "]";
        }

        #endregion
    }
}
