/*
 * Named tuple carrying a list of WorldAttributeRow values alongside one PivotEs object, passed
 * around as a single value.
 */
using System.Collections.Generic;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.PivotData;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple2_ListWorldAttributeRowPivotEs : System.Tuple<List<WorldAttributeRow>, PivotEs>
    {
        public Tuple2_ListWorldAttributeRowPivotEs(List<WorldAttributeRow> item1, PivotEs item2) : base(item1, item2) { }
    }
}
