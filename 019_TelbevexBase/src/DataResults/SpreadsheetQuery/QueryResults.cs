/*
 * Holds the rows returned by a spreadsheet query, together with the template attributes and
 * planned rulesets that can be picked as columns. OrderedResultList sorts the rows by one
 * user-sorted column. It works out where that column's value sits in each row's dataRecs or
 * external data, has every row compute its sortValue, then hands the list to SpreadsheetSortRules.
 * Any exception along the way, and any case it does not sort, falls back to
 * SpreadsheetSortRules.DefaultOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public class QueryResults
    {
        #region member(s)

        public List<DataAtt> AvailableTemplateAtts
        {
            get; set;
        }
        public List<ActivityRuleset> AvailablePlannedTypes
        {
            get; set;
        }

        public int RowCount
        {
            get
            {
                // A list set to null counts as zero rows rather than throwing.
                if (UnorderedResultList == null) return 0;
                return UnorderedResultList.Count;
            }
        }

        public List<QueryRowRecord> UnorderedResultList
        {
            get; set;
        } = new List<QueryRowRecord>();

        public List<int> xo_ids { get; set; } = new List<int>();
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region constructor(s)
        public QueryResults() { }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region methods
        /// <summary>
        ///  Returns the result rows ordered by the single sorted column, else in the default order.
        /// </summary>
        public List<QueryRowRecord> OrderedResultList(List<QueryColumn> columns, SpreadsheetStatusViews status = null)
        {
            // A null list is ordered as an empty one.
            var result = UnorderedResultList ?? new List<QueryRowRecord>();

            List<QueryColumn> sortedCols;
            try
            {
                // Any positive Sort_dir marks a column as sorted. A null columns list throws here
                // and is caught, giving default order.
                sortedCols = columns.Where(sortedCol => sortedCol.qab.Sort_dir > 0)
                                    .OrderBy(sortedCol => sortedCol.qab.Sort_index).ToList();
            }
            catch (Exception)
            {
                return SpreadsheetSortRules.DefaultOrder(result);
            }
            if (sortedCols == null || sortedCols.Count == 0) return SpreadsheetSortRules.DefaultOrder(result);
            // Only a single sorted column is honoured; two or more fall through to default order.
            if (sortedCols.Count == 1)
            {
                var sortedCol = sortedCols[0];
                // Both start at -1, so the first counted column gets index 0. idxAE counts
                // template and server-side general columns, which index dataRecs; idxEX counts
                // world columns that index pe.data. For example, columns Icon, DateDue,
                // ActivityStatus and template X, sorted on X, give idxAE 1: DateDue takes 0,
                // ActivityStatus is client side and skipped, and X takes 1.
                int idxAE = -1, idxEX = -1;

                try
                {
                    foreach (var col in columns)
                    {
                        switch (col.colType)
                        {
                            case QueryColumn.ColTypes.TemplateAttributeData:
                                idxAE++;
                                break;
                            case QueryColumn.ColTypes.GeneralData:
                                if (!((col.qab is QueryAttributeGeneral gd && QueryColumn.IsClientSide(gd.gd))))
                                    idxAE++;
                                break;
                            case QueryColumn.ColTypes.WorldDataSource:
                                // A world column with a negative id takes no pe.data slot, unless
                                // it is an XObj column whose B is LayerName.
                                if (col.qab.UniqueId < 0 && (!(col.qab is QueryAttributeXObj qaXO) || qaXO.xo.B != (int)QueryColumn.WorldDataAttributes.LayerName))
                                    break;
                                idxEX++;
                                break;
                            case QueryColumn.ColTypes.Icon:
                            case QueryColumn.ColTypes.Description:
                            case QueryColumn.ColTypes.PlannedRuleset:
                            default:
                                break;
                        }
                        // This is a reference comparison, since QueryColumn defines no ==
                        // operator. Counting stops only after the sorted column itself, so its own
                        // slot is included.
                        if (col == sortedCol) break;
                    }
                }
                catch (Exception)
                {
                    return SpreadsheetSortRules.DefaultOrder(result);
                }

                try
                {
                    foreach (var row in result)
                        row.SetSortValue(idxAE, idxEX, sortedCol, status);
                }
                catch (Exception)
                {
                    return SpreadsheetSortRules.DefaultOrder(result);
                }

                try
                {
                    // Sort_dir 2 passes true to Order and Sort_dir 1 passes false; any other
                    // positive value reaches default order.
                    if (sortedCol.qab.Sort_dir == 1 || sortedCol.qab.Sort_dir == 2)
                        return SpreadsheetSortRules.Order(result, sortedCol.qab.Sort_dir == 2);
                }
                catch (Exception) { }
            }


            return SpreadsheetSortRules.DefaultOrder(result);
        }
        #endregion

    }
}
