/*
 * Holds one result row: the activity instance if there is one, its external object, its data recs
 * in server column order, its planned-ruleset records and, once appended, its external pivot data.
 * QueryResults calls SetSortValue on every row with indexes counted over the columns, and the row
 * turns the sorted column's cell into a comparable sortValue. KeepServerRecs records which rec
 * arrived under which temp-table key. ServerRec can still return those recs after UseDataRecs
 * swaps in a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.Base.PivotData;
using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// One row of query data: the activity instance, its data recs, planned records and external data.
    /// </summary>
    public class QueryRowRecord
    {
        /// <summary>
        /// Null until KeepServerRecs runs; until then ServerRec returns null for every key.
        /// </summary>
        Dictionary<string, DataRec> _serverRecs;  // tempTableKey → server rec, used to decide which recs to write back

        #region column-value members
        /// <summary>
        /// <para>Holder of currently assigned 'activityId' to instance</para>
        /// </summary>
        public ActivityInstance ai { get; private set; }
        public XObj xo { get; private set; }
        /// <summary>
        /// <para>all the recs that are not special are added here e.g. activity_status, comments, activity_type, attachment, assigned team, execution team etc. </para>
        /// </summary>
        public List<DataRec> dataRecs { get; private set; }
        /// <summary>
        /// Each tuple's Item1 is matched against a planned-ruleset column's UniqueId, and its Item3
        /// becomes the sort value; Item2 is not read here.
        /// </summary>
        public List<Tuple3_IntIntInt> planned_records { get; private set; }

        /// <summary>
        /// Null until AppendExternalData runs; while it is null, world-column sorting leaves
        /// sortValue null.
        /// </summary>
        public PivotE pe { get; private set; }
        public bool isEditable
        {
            get;
            private set;
        }
        #endregion
        #region support member(s)
        /// <summary>
        /// Holds whatever SetSortValue last computed; its type differs by column, and null means
        /// the row has no value.
        /// </summary>
        public object sortValue { get; private set; }
        public int rs_id { get; private set; }

        #endregion

        ///----------------------------------------------------------------------
        ///
        #region constructor(s)
        public QueryRowRecord()
        {
        }
        /// <summary>
        /// Only rows with an activity instance are editable. The parameterless constructor leaves
        /// every member null and isEditable false.
        /// </summary>
        public QueryRowRecord(ActivityInstance ai, XObj xo, List<DataRec> dataRecs, List<Tuple3_IntIntInt> planned_records, int rs_id)
        {
            this.ai = ai;
            this.xo = xo;
            this.dataRecs = dataRecs;
            this.planned_records = planned_records;
            this.rs_id = rs_id;

            if (ai != null)
            {
                isEditable = true;
            }
        }
        public void AppendExternalData(PivotE pe)
        {
            this.pe = pe;
        }

        /// <summary>
        /// Retains the row's own copy of its server-queried recs, keyed by their
        /// temp-table value in the same order the query read them.
        /// </summary>
        public void KeepServerRecs(IReadOnlyList<string> keysInServerOrder)
        {
            // Each call replaces the map, discarding any earlier snapshot. An empty map is left
            // when either list is null.
            _serverRecs = new Dictionary<string, DataRec>();
            if (dataRecs == null || keysInServerOrder == null) return;
            // Pairs keys and recs by position and stops at the shorter list: three keys with two
            // recs store two entries. A repeated key keeps the later rec. Replacing dataRecs later
            // through UseDataRecs does not change what this map holds.
            for (int i = 0; i < keysInServerOrder.Count && i < dataRecs.Count; i++)
                _serverRecs[keysInServerOrder[i]] = dataRecs[i];
        }

        /// <summary>The row's own server copy of the rec stored under this temp-table key, or null.</summary>
        public DataRec ServerRec(string tempTableKey)
            => _serverRecs != null && _serverRecs.TryGetValue(tempTableKey, out var rec) ? rec : null;

        /// <summary>
        /// Makes the row use exactly the given recs as its data recs.
        /// </summary>
        public void UseDataRecs(List<DataRec> recs) => dataRecs = recs;
        /// <summary>
        /// Resolves the sorted column's cell for this row. idxAE indexes dataRecs and idxEX indexes
        /// pe.data, both as counted by QueryResults. status is used only for Icon and status-view
        /// columns.
        /// </summary>
        public void SetSortValue(int idxAE, int idxEX, QueryColumn sortedCol, SpreadsheetStatusViews status = null)
        {
            // Cleared first, so a row with no value for this column does not keep a value from an
            // earlier sort.
            sortValue = null;

            switch (sortedCol.colType)
            {
                case QueryColumn.ColTypes.Icon:
                    // Icon sorts by status rank; activities with nothing to say sort last.
                    if (ai != null && status != null)
                        sortValue = status.SortKeyFor(null, ai.C);
                    break;

                case QueryColumn.ColTypes.Description:
                    if (ai != null)
                        sortValue = ai.D;
                    break;

                case QueryColumn.ColTypes.GeneralData:
                    if (sortedCol.qab is QueryAttributeGeneral qaGeneral)
                    {
                        // Status views are tested before the general client-side test, because
                        // they are client side too and would otherwise get no sort value.
                        if (QueryColumn.IsStatusView(qaGeneral.gd))
                        {
                            // Computed status badges sort by their rank key.
                            if (ai != null && status != null)
                                sortValue = status.SortKeyFor(qaGeneral.gd, ai.C);
                            break;
                        }
                        // Other client-side attributes, such as ActivityLink, have no dataRecs
                        // slot, so their rows keep a null sort value.
                        if (QueryColumn.IsClientSide(qaGeneral.gd))
                        {
                            break;
                        }
                    }

                    // An index outside dataRecs, including the -1 left when nothing was counted,
                    // leaves sortValue null.
                    if (dataRecs != null && idxAE >= 0 && idxAE < dataRecs.Count)
                    {
                        var rec = dataRecs[idxAE];

                        // The rec's own type picks the comparable form: dates through vDate,
                        // numbers through vDouble, and anything else as the raw v.
                        switch (rec.dt)
                        {
                            case DataAtt.DataTypes.Date:
                                sortValue = rec.vDate();
                                break;

                            case DataAtt.DataTypes.Numeric:
                                sortValue = rec.vDouble();
                                break;

                            case DataAtt.DataTypes.String:
                            default:
                                sortValue = rec.v;
                                break;
                        }
                    }
                    break;

                // Uses the same lookup as server-side general columns, without the client-side
                // checks.
                case QueryColumn.ColTypes.TemplateAttributeData:
                    if (dataRecs != null && idxAE >= 0 && idxAE < dataRecs.Count)
                    {
                        var rec = dataRecs[idxAE];

                        switch (rec.dt)
                        {
                            case DataAtt.DataTypes.Date:
                                sortValue = rec.vDate();
                                break;

                            case DataAtt.DataTypes.Numeric:
                                sortValue = rec.vDouble();
                                break;

                            case DataAtt.DataTypes.String:
                            default:
                                sortValue = rec.v;
                                break;
                        }
                    }
                    break;

                case QueryColumn.ColTypes.WorldDataSource:
                    SetSortValue_ForExternalQueryColumn(idxEX, sortedCol);
                    break;

                case QueryColumn.ColTypes.PlannedRuleset:
                    // Takes the first planned record whose Item1 equals the column's ruleset id;
                    // if none matches, sortValue stays null.
                    if (planned_records != null)
                    {
                        foreach (var pr in planned_records)
                        {
                            if (pr.Item1 == sortedCol.qab.UniqueId)
                            {
                                sortValue = pr.Item3;
                                break;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }
        void SetSortValue_ForExternalQueryColumn(int idxEX, QueryColumn sortedCol)
        {
            if (pe == null) return; // i.e. no external columns (WorldDataSource) included in query

            // Built-in world columns, identified by a negative UniqueId, sort on a field of pe
            // itself rather than on a pe.data cell.
            switch (sortedCol.qab.UniqueId)
            {
                case (int)QueryColumn.WorldDataAttributes.HyperlinkDocument:
                case (int)QueryColumn.WorldDataAttributes.HyperlinkObject:
                case (int)QueryColumn.WorldDataAttributes.id:
                    // Both hyperlink columns and the id column sort on the external object id.
                    sortValue = pe.EObj_id;
                    break;

                case (int)QueryColumn.WorldDataAttributes.TagName:
                    sortValue = pe.d;
                    break;

                case (int)QueryColumn.WorldDataAttributes.KedgeThingType:
                case (int)QueryColumn.WorldDataAttributes.LayerName:
                    // LayerName and KedgeThingType both sort on the layer id, not on a data cell.
                    sortValue = pe.Layer_id;
                    break;

                default:
                    // Any other id reads the cell at idxEX; an index out of range leaves sortValue
                    // null.
                    if (pe.data != null && idxEX >= 0 && idxEX < pe.data.Count)
                    {
                        var pivotEd = pe.data[idxEX];
                        sortValue = pivotEd.v;
                    }

                    break;
            }
        }
        #endregion


    }
}
