using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public static class QueryAttributeExtensions
    {
        // Split on the inter-column delim - turning a serialised column-set back into column references.
        // Each entry is resolved back into its strongly-typed class by its first field - see QueryAttributeBase.Deserialise.
        public static List<QueryAttributeBase> Deserialise(string columns_serialised)
        {
            // Null in gives null out, while an empty string gives an empty list.
            if (columns_serialised == null) return null;

            var list = new List<QueryAttributeBase>();

            List<string> attributeAsStringList = columns_serialised.Split(TelbevexConstants.Delim2).ToList();

            var deserialiser = new QueryAttributeBasic(QueryColumn.ColTypes.None);
            foreach (string entry in attributeAsStringList)
            {
                QueryAttributeBase qab = deserialiser.Deserialise(entry);
                // Entries that fail to parse are dropped, so the list can be shorter than the
                // string's entries.
                if (qab != null) list.Add(qab);
            }

            return list;
        }

        public static string Serialise(this List<QueryAttributeBase> qabs)
        {
            if (qabs == null) return null;

            var serialised = new List<string>();
            foreach (QueryAttributeBase q in qabs) serialised.Add(q.Serialise());

            return string.Join(TelbevexConstants.Delim2, serialised);
        }

        // The column-set string for a report: placements merged, saved widths used, and every attribute
        // carrying its single-line field.
        public static string SerialiseForReport(this List<QueryAttributeBase> qabs)
        {
            if (qabs == null) return null;

            // Any data attribute flagged single line makes every column with its UniqueId single
            // line after the merge.
            var singleLine = new HashSet<int>(qabs.OfType<QueryAttributeDataAtt>().Where(q => q.SingleLine).Select(q => q.UniqueId));

            var serialised = new List<string>();
            var placed = SpreadsheetPlacementRules.MergeForReport(qabs);
            foreach (QueryAttributeBase q in placed)
            {
                var width = q.Width;
                // The saved width is set only for serialising; finally restores the caller's width
                // even if it throws.
                q.Width = SpreadsheetColumnWidthRules.SavedWidth(q);

                // Every attribute says whether it is single line, so false is what the builder ought to find on
                // one that isn't.
                var asSingleLine = q.SingleLine
                    || (q is QueryAttributeDataAtt asDataSingle && singleLine.Contains(asDataSingle.UniqueId));

                try { serialised.Add(SpreadsheetSheetRules.WithSingleLineField(q.Serialise(), asSingleLine)); }
                finally { q.Width = width; }
            }

            return string.Join(TelbevexConstants.Delim2, serialised);
        }
    }
}
