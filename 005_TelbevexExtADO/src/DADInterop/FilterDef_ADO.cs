/*
 * Drives a multi-step server-side query for a dashboard pivot. It names a per-user temp table, has
 * stored procedures fill and extend that table with attribute, hierarchy and flag columns, then
 * reads the final result set back and splits it into PivotE rows of PivotED values. Every step
 * shares tempTableRef, the connection and the layer, so Step1A must run first to create the name.
 * Step9 runs Step8 before reading so that the column-layout counts match the returned table.
 * Result column names encode each attribute's prefix, id and text; BreakRawDataDownFromDataset
 * decodes them once, and then each row is turned into values by position.
 */
using Telbevex.Base.Objects.Sim;
using Telbevex.Base.Objects;
using Telbevex.Base.PivotData;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.TelbevexHelpers;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.PivotResults;
using System.Data;
using Telbevex.Ext.ADO.Connectivity;

/**
 * Store the filter & attributes requested by a Data Dashboard Pivot; format the requested data for insertion into ss.Db.
 * Note that we are doing this formatting in the middle layer; we might want to reconsider that decision later. We might
 * be better off using XML or JSON rather than having the DAD understand Telbevex objects directly.
 * 
 * 2016-09-06
 */
namespace Telbevex.Ext.ADO.DADInterop
{
    public class FilterDef_ADO : FilterDef_Base
    {
        /// <summary>
        /// Connection used for every stored-procedure call; its DataSourceCategory also selects
        /// argument lists and column layouts per DAD version.
        /// </summary>
        private DbConn dbDAD;
        /// <summary>
        /// Passed to GetAttributesFromResults so every XObj built from the attribute results
        /// carries this project.
        /// </summary>
        private int proj_id;
        /// <summary>
        /// Only used, made non-negative, inside the generated temp table name.
        /// </summary>
        private int user_id;

        /// <summary>
        /// Passes the connection's category to the base and starts with empty item, attribute and
        /// hierarchy-depth lists; Step1A names the temp table only if tempTableRef is still empty.
        /// </summary>
        public FilterDef_ADO(DbConn dbDAD, int proj_id, int user_id) : base(dbDAD.DataSourceCategory)
        {
            this.items = new List<FilterDefItem>();
            this.attribs = new List<int>();
            this.hier_depth_list = new List<Tuple2_IntString>();
            this.dbDAD = dbDAD;
            this.proj_id = proj_id;
            this.user_id = user_id;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. a'b becomes
        /// a''b; null stays null and concatenates as nothing.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so x]y becomes [x]]y]; used
        /// for the ##Results_ and ##Settings_ table names derived from tempTableRef.
        /// </summary>
        private static string SqlIdentifier(string name)
        {
            return "[" + name?.Replace("]", "]]") + "]";
        }

        /*
         * Breaks the ss down into a bunch of ss.Db records and inserts them.
         * Returns the number of records.
         * 
         * 2016-08-29
         */
        public override async Task<int> Step1A_BuildTempTableAsync()
        {
            int qFlags = 0x33;
            string itemsString;

            // The name is made once and reused by every later step. Example: user_id -42 gives
            // DADviaAE_42_ followed by a random number from 10000000 to 99999998, since the upper
            // bound of Random.Next is exclusive.
            if (tempTableRef == null || tempTableRef.Length == 0)
            {
                Random r = new Random();
                int uid = user_id;
                if(uid < 0)
                {
                    uid = -uid;
                }
                this.tempTableRef = "DADviaAE_" + uid + "_" + r.Next(10000000, 99999999);
            }
            itemsString = ItemsString();
            // spQueryFind receives the table name, flags, the escaped items string and the layer;
            // the items string goes through Module1.ReturnSQLString rather than SqlLiteral.
            string sql = "exec spQueryFind '" + SqlLiteral(this.tempTableRef) + "', " + qFlags + ", '" +
                Module1.ReturnSQLString(itemsString, true) + "', 1, " + this.layer + ", 0, 1, 1";
            // The scalar result becomes the return value only when it is an int; null or any other
            // type yields 0.
            object o = dbDAD.ExSc(sql, 300, true);
            int retVal = 0;
            if (o != null && o is int)
                retVal = (int)o;

            return retVal;
        }


        /*
         * Spins through the ss.Db results from a ss.Db build and grab all (static) attributes matching the filter.
         * Complete the return value then insert the result string into the results table.
         * 
         * returns: the list of attributes.
         * 
         * 2016-08-29
         */
        public override async Task<List<ExternalAttributeRow>> Step1B_GetAttributesAndBuildResults()
        {
            // Reads the attribute views that match the filter from the table built in Step1A.
            string sql = "exec spSSAttributes '" + SqlLiteral(this.tempTableRef) + "', " + this.layer;
            List<ExternalAttributeRow> attribList;
            DataSet ds;

            // Each of the three stages wraps its failure in a new exception carrying the SQL or
            // stage name, keeping the original as the inner exception.
            try
            {
                ds = dbDAD.ExDs(sql, 30, true);
            }
            catch(Exception e)
            {
                throw new Exception("Error Step1B. SQL: " + sql + " " + Environment.NewLine + " " + e.ToString(), e);
            }

            try
            {
                // Turns the result tables into one ExternalAttributeRow per view, with that view's
                // attributes attached.
                attribList = await GetAttributesFromResults(ds, proj_id);
            }
            catch (Exception e)
            {
                throw new Exception("Error Step1B - GetAttributesFromResults. " + Environment.NewLine + " " + e.ToString(), e);
            }


            try
            {
                // Runs only after the attributes have been read; the returned list does not depend
                // on this call.
                sql = "exec spSSObjects '" + SqlLiteral(tempTableRef) + "', " + this.layer + ", 0";
                dbDAD.ExNq(sql, 30, true);
            }
            catch (Exception e)
            {
                throw new Exception("Error Step1B - spSSObjects. SQL: " + sql + " " + Environment.NewLine + " " + e.ToString(), e);
            }

            return attribList;
        }

        /*
         * Adds additional columns to the temp ss.Db table based on heirarchy filters.
         * 
         * 2016-08-29
         */
        public override async Task Step2A_AddContextExtra(int flags)
        {
            // spSSContextExtra receives the caller's flags unchanged; its failures are not caught
            // and reach the caller.
            string sql = "exec spSSContextExtra '" + SqlLiteral(tempTableRef) + "', " + flags;
            dbDAD.ExNq(sql, 30, true);

            // The isSingleCore column is then removed from the global ##Results_ table; any
            // failure of this drop is swallowed, so the step completes whether or not the column
            // exists.
            try
            {
                sql = "alter table " + SqlIdentifier("##Results_" + tempTableRef) + " drop column [isSingleCore];";
                dbDAD.ExNq(sql, 30, true);
            }
            catch (Exception) { }
        }


        /*
         * Adds additional column(s) to the temp ss.Db table for each attribute
         * 
         * 2016-08-29
         */
        public override async Task Step2_AddAttributeColumnAsync(int attrib_id)
        {
            string sql = "";

            // v14 takes one extra trailing argument (0); any other category leaves sql empty, and
            // no call is made.
            switch (dbDAD.DataSourceCategory)
            {
                case DbConnInfo.Category.DAD_v13:
                    sql = "exec spSSObjectsAddAttribute  '" + SqlLiteral(tempTableRef) + "', " + layer + ", " + attrib_id + ", 1, '" + Telbevex.Base.TelbevexConstants.Delim1 + "'";
                    break;
                case DbConnInfo.Category.DAD_v14:
                    sql = "exec spSSObjectsAddAttribute  '" + SqlLiteral(tempTableRef) + "', " + layer + ", " + attrib_id + ", 1, '" + Telbevex.Base.TelbevexConstants.Delim1 + "', 0";
                    break;
            }


            if (sql != "")
                dbDAD.ExNq(sql, 30, true);
        }


        /*
         * Adds additional column(s) to the temp ss.Db table for each "step delta" starting at "from_fixed_layer".
         * 
         * 2016-08-29
         */
        public override async Task Step3_AddHierarchyColumnAsync(int view_id, string depths = "")
        {
            // view_id is sent as a quoted string and depths is escaped; the default empty depths
            // still makes the call.
            string sql = "exec spSSHierarchy '" + SqlLiteral(tempTableRef) + "', '" + view_id + "', '" + SqlLiteral(depths) + "', '" + Telbevex.Base.TelbevexConstants.Delim1 + "'";

            dbDAD.ExNq(sql, 30, true);
        }


        public override async Task Step4_AddFlagColumnsAsync()
        {
            string sql;
            int modFlags = 0;
            int linkFlags = 0;

            // Each option contributes 0x10 only when its flag is exactly true; with both options
            // off, no procedure runs.
            if (getLastModifiedInfo == true)
                modFlags = 0x10;
            if (getLayerLinks == true)
                linkFlags = 0x10;

            if (modFlags > 0 || linkFlags > 0)
            {
                sql = "exec spSSOptions '" + SqlLiteral(tempTableRef) + "', " + modFlags + ", " + this.layer + ", " + linkFlags;
                dbDAD.ExNq(sql, 30, true);
            }
        }


        public async Task Step8_SpecialDropExtraColumns()
        {
            // Splits the comma-separated ReturnString of the ##Settings_ table, keeps the entries
            // that contain none of _idData, _Formula or _CellStyle, and writes the survivors back
            // joined by commas. Inside LIKE, [_] matches a literal underscore rather than any
            // single character.
            string sql =
                "; WITH Parsed AS " +
                "( " +
                "    SELECT value " +
                "    FROM dbo.StringSplitOneDelimiter((SELECT ReturnString FROM " + SqlIdentifier("##Settings_" + tempTableRef) + "), ',') " +
                // Don't just drop the attribData - allow the ability to request if needed.
                "    WHERE value NOT LIKE '%[_]idData%' " +
                "    AND value NOT LIKE '%[_]Formula%' " +
                "    AND value NOT LIKE '%[_]CellStyle%' " +
                ") " +
                "UPDATE " + SqlIdentifier("##Settings_" + tempTableRef) + " SET ReturnString = (SELECT STRING_AGG(value, ',') FROM Parsed ) ";

            // Sets the column layout that BreakRawDataDownFromDataset relies on: one column per
            // attribute and, for v13, six leading columns; other categories keep whatever
            // Cols_Initial already holds. Cols_InitialPlus is the index of the first attribute
            // column, e.g. 6 + 1 = 7.
            this.Cols_Per_Attrib = 1;
            if (DataSourceCategory == DbConnInfo.Category.DAD_v13)
            {
                this.Cols_Initial = 6;
            }
            
            this.Cols_InitialPlus = this.Cols_Initial + 1;

            // The settings update runs after the layout fields are set, so those fields change
            // even if this SQL fails.
            dbDAD.ExNq(sql, 30, true);
        }


        /*
         * Busts the raw data coming out of ss.Db down into easy strings.
         * 
         * @param ds: the raw SQL result set from the ss.Db results table.
         * @param filterDef: the filter_def that requested these ss.Db results.
         * 
         * 2016-08-29
         */
        public override async Task<PivotEs> Step9_LoadFinalResultsAsync()
        {
            // Step8 must run first so the column layout fields and the settings string match what
            // spSSResults returns.
            await Step8_SpecialDropExtraColumns();

            string sql = "exec spSSResults '" + SqlLiteral(tempTableRef) + "', 0, 0";
            DataSet ds;
            ds = dbDAD.ExDs(sql, 300, true);
            return BreakRawDataDownFromDataset(ds, this);
        }

        /// <summary>
        /// Returns null when ds is null. Table 0 holds the rows and the last table maps attribute
        /// keys to data types; when there is only one table, both are the same table.
        /// </summary>
        public static PivotEs BreakRawDataDownFromDataset(DataSet ds, FilterDef_ADO filterDef)
        {
            if (ds != null)
            {

                PivotEs retVal = new PivotEs();
                DataTable attribs = ds.Tables[0];
                DataTable attribInfo = ds.Tables[ds.Tables.Count - 1];

                // Example: v13 with Cols_InitialPlus 7 and Cols_Per_Attrib 1, on a 10-column
                // table, gives (10 - 7) / 1 = 3 attributes at columns 7, 8 and 9; integer division
                // drops any partial group.
                int numAttribs = (attribs.Columns.Count - filterDef.Cols_InitialPlus) / filterDef.Cols_Per_Attrib;
                int colOffset = 0;
                List<Tuple<string, int, string, int>> atts = new List<Tuple<string, int, string, int>>();
                string attOptName = "";
                for (int i = 0; i < numAttribs; i++)
                {
                    try { 
                        colOffset = filterDef.Cols_InitialPlus + i * filterDef.Cols_Per_Attrib;
                        int attribDataType = 0;
                        // Each attribute's column name is decoded once into a tuple of prefix,
                        // attribute id (-1 when none), text and data type, so BreakRawDataRow can
                        // read every row by position.
                        attOptName = attribs.Columns[colOffset].ColumnName;
                        if (attOptName.StartsWith("DF_From_Value") || attOptName.StartsWith("DF_To_Value"))
                        {
                            // DF_From_Value and DF_To_Value columns keep the whole name as both
                            // prefix and text, with id -1 and data type 0.
                            atts.Add(new Tuple<string, int, string, int>(attOptName, -1, attOptName, 0));
                        }
                        else
                        {
                            // The data type comes from the first row of the last table whose
                            // column 0 equals the first two name parts joined by '_', read from
                            // that row's column 3; with no match it stays 0.
                            string[] parts = attOptName.Split('_');
                            // Let's try joining the data type to the name in the spSSResults request (so it's stable).
                            foreach (DataRow dr in attribInfo.Rows)
                            {
                                if ((string)dr[0] == parts[0] + "_" + parts[1])
                                {
                                    attribDataType = (int)dr[3];
                                    break;
                                }
                            }

                            // LM and LL2 keep parts[1] as text with id -1. Other prefixes need a
                            // numeric parts[1], and their text is the parts from index 2 up to,
                            // but not including, the last part. Example: A_57_x_y_z gives (A, 57,
                            // "x,y", type).
                            switch (parts[0])
                            {
                                case "LM":
                                    atts.Add(new Tuple<string, int, string, int>(parts[0], -1, parts[1], attribDataType));
                                    break;
                                case "LL2":
                                    atts.Add(new Tuple<string, int, string, int>(parts[0], -1, parts[1], attribDataType));
                                    break;
                                default:
                                    List<string> parts2 = new List<string>();
                                    for (int x = 2; x < parts.Length - 1; x++)
                                        parts2.Add(parts[x]);
                                    atts.Add(new Tuple<string, int, string, int>(parts[0], Convert.ToInt32(parts[1]), String.Join(",", parts2), attribDataType));
                                    break;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // A name with fewer than two parts or a non-numeric id ends up here and is
                        // rethrown with the counts and column name needed to locate it.
                        throw new Exception("Error breaking DAD ss result down. cols: " + numAttribs + ", i: " + i + ", col: " + colOffset + ", name: " + attOptName
                            + ", Cols_InitialPlus: " + filterDef.Cols_InitialPlus + ", Cols_Per_Attrib: " + filterDef.Cols_Per_Attrib, e);
                    }
                }

                // The first row of table 0 is skipped; every later row becomes one PivotE.
                bool isFirst = true;
                // Each row will come out of the results table as a series of columns.
                foreach (DataRow dr in attribs.Rows)
                {
                    if (isFirst)
                        isFirst = false;
                    else
                    {
                        retVal.Add(BreakRawDataRow(dr, filterDef, numAttribs, atts));
                    }
                }

                return retVal;
            }

            return null;
        }


        /// <summary>
        /// Reads each filter's results table and concatenates all rows into one PivotEs; a filter
        /// whose dataset is null adds nothing. Step8 is not run here, so each filter's column
        /// layout fields are used as they stand.
        /// </summary>
        public static PivotEs BreakRawDataDown(List<FilterDef_ADO> filterDefs)
        {
            PivotEs allRetVal = new PivotEs();
            foreach (FilterDef_ADO ff in filterDefs)
            {
                string sql = "exec spSSResults '" + SqlLiteral(ff.tempTableRef) + "', 0, 0";
                DataSet ds = ff.dbDAD.ExDs(sql, 300, true);
                PivotEs retVal = BreakRawDataDownFromDataset(ds, ff);
                if (retVal != null)
                    allRetVal.AddRange(retVal);
            }
            return allRetVal;
        }


        /// <summary>
        /// Builds the PivotE header from fixed positions 2 to 5 for v13 or from named columns for
        /// v14, and returns null for any other category. It then adds one PivotED per decoded
        /// attribute in atts order, so data indexes line up with atts.
        /// </summary>
        private static PivotE BreakRawDataRow(DataRow dr, FilterDef_ADO filterDef, int cols, List<Tuple<string, int, string, int>> atts)
        {
            int att_id;
            PivotTreeLevel.Category category;

            string depth;
            int object_id = Helpers.GetIntFromDataRow(dr, "Object_id");
            PivotE pe;
            switch(filterDef.DataSourceCategory)
            {
                case DbConnInfo.Category.DAD_v13:
                    pe = new PivotE() { EObj_id = object_id, b = (int)dr[2], c = (int)dr[3],
                        d = (string)dr[4], Layer_id = (int)dr[5] };
                    break;
                case DbConnInfo.Category.DAD_v14:
                    pe = new PivotE()
                    {
                        EObj_id = object_id,
                        b = Helpers.GetIntFromDataRow(dr, "Object_idType"),
                        c = Helpers.GetIntFromDataRow(dr, "Object_idSubType"),
                        d = Helpers.GetStringFromDataRow(dr, "Object_Description"),
                        Layer_id = Helpers.GetIntFromDataRow(dr, "Object_Layer_id")
                    };
                    break;
                default:
                    return null;
            }
            
            string value;
            for (int i = 0; i < cols; i++)
            {
                try
                {
                    depth = atts[i].Item1;
                    att_id = atts[i].Item2;
                    int attribDataType = atts[i].Item4;
                    category = PivotTreeLevel.Category.ATTRIBUTE;
                    // Only the first column of each attribute's group is read.
                    int colOffset = filterDef.Cols_InitialPlus + (i * filterDef.Cols_Per_Attrib);
                    value = "";
                    // LM and DFH entries change the category and carry the tuple's text as depth;
                    // all other entries are ATTRIBUTE with an empty depth.
                    if (depth == "LM")
                    {
                        category = PivotTreeLevel.Category.LAYERME_ID;
                        if (atts[i].Item3 != null)
                        {
                            value = atts[i].Item3;
                        }
                    }
                    else if (depth == "DFH")
                    {
                        category = PivotTreeLevel.Category.DATE_FROM_HIER_STRING;
                        if (atts[i].Item3 != null)
                        {
                            value = atts[i].Item3;
                        }
                    }
                    string ticksString;
                    // DateTime values are stored as their tick count so the value is a plain
                    // number string; anything else uses ToString, so a database null becomes an
                    // empty string.
                    if (dr[colOffset + 0] is DateTime)
                    {
                        ticksString = ((DateTime)dr[colOffset + 0]).Ticks.ToString();
                    }
                    else
                        ticksString = dr[colOffset + 0].ToString();

                    if (ticksString != null){
                        pe.data.Add(new PivotED()
                            {
                                EObj_id = object_id,
                                attribute_id = att_id,
                                category = (int)category,
                                depth = value,
                                v = ticksString,
                                attribDataType = attribDataType
                            });
                    }
                    else
                    {
                        pe.data.Add(new PivotED());
                    }
                }
                catch (Exception e)
                {
                    // Rethrown with the attribute index and layout values; pe.data.Count is the
                    // number of values already added to this row.
                    throw new Exception("Error breaking DAD ss result down. row number: " + pe.data.Count + ", col i: " + i
                        + ", Cols_InitialPlus: " + filterDef.Cols_InitialPlus + ", Cols_Per_Attrib: " + filterDef.Cols_Per_Attrib, e);
                }

            }
            return pe;
        }


        // GetAttributeIdsFromDataset 
        //      Wildcards and static values.
        private static async Task<List<ExternalAttributeRow>> GetAttributesFromResults(DataSet attributeDataset, int proj_id)
        {

            List<ExternalAttributeRow> retVal = new List<ExternalAttributeRow>();
            // A null dataset returns null rather than an empty list.
            if (attributeDataset == null)
                return null;

            XObj attrib;
            // Pass one: every row of table 0 becomes an ExternalAttributeRow that keeps the
            // original description, while the XObj's D is rewritten to Hierarchy for '...'; that
            // XObj is also the row's first attribute.
            foreach (DataRow dr in attributeDataset.Tables[0].Rows)
            {
                XObj xobj = Obj.GetNewObjFromDataRow(dr, proj_id);
                string desc = xobj.D;
                xobj.D = "Hierarchy for '" + xobj.D + "'";
                xobj.OtherString = "";
                retVal.Add(new ExternalAttributeRow(desc, (XObj)xobj, new List<XObj>() { (XObj)xobj }));
            }

            // Pass two visits every table, table 0 included, so each table needs an idParent
            // column. The first row's idParent picks the pass-one row with that view id, and all
            // of the table's rows are appended to it with OtherString taken from the Hierarchy
            // column. Empty tables and tables with no matching parent are skipped.
            foreach (DataTable dt in attributeDataset.Tables)
            {
                // First table is always the parent view itself; we prepend the attribute with "Hierarchy of (Description)... and skip ahead.
                ExternalAttributeRow parent = null;

                if (dt.Rows.Count > 0)
                {
                    int parent_id = (int)dt.Rows[0]["idParent"];

                    foreach (ExternalAttributeRow ar in retVal)
                    {
                            if (ar.view.id == parent_id)
                            {
                                parent = ar;
                                break;
                            }
                    }

                    if (parent != null)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            attrib = Obj.GetNewObjFromDataRow(dr, proj_id);
                            attrib.OtherString = Helpers.GetStringFromDataRow(dr, "Hierarchy");
                            parent.attribs.Add(attrib);
                        }
                    }
                }
            }
            return retVal;
        }
    }
}
