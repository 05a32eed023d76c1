using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.External;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// Pure rules for the column picker's model tree.
    /// <para>Each WorldAttributeRow holds its view's attribute columns and, where
    /// found, hierarchy columns: the view itself, or an XObj with the view's id,
    /// no OtherString and a header starting "Hierarchy for '". Hierarchy columns
    /// are grouped under the &quot;Where it sits&quot; caption.</para>
    /// </summary>
    public static class SpreadsheetDadPickerRules
    {
        public const string HierarchyGroupCaption = "Where it sits";
        private const string AttributesSuffix = " Attributes";

        /// <summary>One test shared by both pickers and by the XML Save join.</summary>
        public static bool IsHierarchyRow(WorldAttributeRow view, XObj xo)
        {
            // The view's own object always counts as a hierarchy row, whatever its fields.
            if (ReferenceEquals(xo, view.view)) return true;
            return view.view != null
                   && xo.id == view.view.id
                   && string.IsNullOrEmpty(xo.OtherString)
                   && (xo.D?.StartsWith("Hierarchy for '", StringComparison.Ordinal) ?? false);
        }

        public static List<XObj> HierarchyColumns(IEnumerable<WorldAttributeRow> views)
            => views.SelectMany(v => v.attribs.Where(xo => IsHierarchyRow(v, xo))).ToList();

        /// <summary>The view's columns that are not hierarchy columns.</summary>
        public static List<XObj> AttributeColumns(WorldAttributeRow view)
            => view.attribs.Where(xo => !IsHierarchyRow(view, xo)).ToList();

        /// <summary>View folder caption: the shown header carries a " Attributes" suffix.</summary>
        public static string ViewFolderCaption(WorldAttributeRow view)
        {
            string h = (view.header ?? "").Trim();
            // An empty header gives "Attributes". A header already ending in the suffix, in any
            // case, is not suffixed again.
            if (h.Length == 0) return AttributesSuffix.Trim();
            return h.EndsWith(AttributesSuffix, StringComparison.OrdinalIgnoreCase)
                   || h.Equals(AttributesSuffix.Trim(), StringComparison.OrdinalIgnoreCase)
                ? h
                : h + AttributesSuffix;
        }
    }
}
