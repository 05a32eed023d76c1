using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public static class SpreadsheetColumnWidthRules
    {
        /// <summary>
        /// The smallest width a chosen or auto-fit column may have, so it never collapses out of
        /// reach.
        /// </summary>
        public const double MinChosenWidth = 20;

        /// <summary>
        /// System-wide width decision. A chosen width (the user resized or
        /// maximised this column) is always kept; otherwise the column only
        /// grows to its newly measured best fit, capped at the found maximum.
        /// </summary>
        public static double Resolve(double chosenWidth, double currentWidth, double fitWidth, double maxFitWidth = 0)
        {
            // A chosen width wins even over a smaller fit, but never below 20. Otherwise the
            // column only grows: fit 87.2 with current 100 stays 100, with current 50 becomes 88.
            if (chosenWidth > 0)
                return Math.Max(MinChosenWidth, chosenWidth);

            double fit = Math.Ceiling(fitWidth);
            if (maxFitWidth > 0) fit = Math.Min(maxFitWidth, fit);
            return fit > currentWidth ? fit : currentWidth;
        }

        /// <summary>The chosen width to carry, or 0 when none has been chosen yet.</summary>
        public static double ChosenWidth(QueryAttributeBase column)
        {
            // A found width never counts as chosen, so only what the user sets is carried over.
            return column != null && column.WidthIsChosen && column.Width > 0
                ? column.Width
                : 0;
        }

        /// <summary>Fit a column to its measured width and treat it as not chosen.</summary>
        public static double AutoFit(QueryAttributeBase column, double fitWidth, double maxFitWidth = 0)
        {
            double width = Math.Ceiling(fitWidth);
            if (maxFitWidth > 0) width = Math.Min(maxFitWidth, width);
            // The cap comes before the floor, so a maximum under 20 still gives 20.
            width = Math.Max(MinChosenWidth, width);

            if (column != null)
            {
                column.Width = width;
                column.WidthIsChosen = false;
            }
            return width;
        }

        /// <summary>
        /// Discard the user's chosen widths and take every column's measured
        /// best fit (and found maximum). Returns the widths it handed back so a
        /// grid can apply them in one pass.
        /// </summary>
        public static double[] ResetAll(IReadOnlyList<QueryAttributeBase> columns,
            IReadOnlyList<double> fitWidths, IReadOnlyList<double> maxFitWidths = null)
        {
            // Extra columns or fit widths are left alone; the result is as long as the shorter
            // list.
            int count = Math.Min(columns.Count, fitWidths.Count);
            var widths = new double[count];
            for (int i = 0; i < count; i++)
                widths[i] = AutoFit(columns[i], fitWidths[i],
                    maxFitWidths != null && i < maxFitWidths.Count ? maxFitWidths[i] : 0);
            return widths;
        }

        /// <summary>
        /// The width worth carrying to the next retrieval or saved-view open:
        /// only the user's chosen widths.
        /// </summary>
        public static double SavedWidth(QueryAttributeBase column)
        {
            return ChosenWidth(column);
        }

        /// <summary>
        /// Copy a column's full layout - width, the user's-vs-found choice, the
        /// sort marker and single-line setting - onto the same column added afresh
        /// by the next query.
        /// </summary>
        public static void CarryLayout(QueryAttributeBase from, QueryAttributeBase to)
        {
            to.Width = from.Width;
            to.WidthIsChosen = from.WidthIsChosen;
            to.Sort_dir = from.Sort_dir;
            to.Sort_index = from.Sort_index;
            to.SingleLine = from.SingleLine;
        }

        /// <summary>
        /// Carries layout from <paramref name="from"/> onto matching columns in <paramref name="to"/>,
        /// matching on <see cref="QueryAttributeBase.ColumnKey"/>, not object identity.
        /// </summary>
        public static int CarryLayoutByKey(IEnumerable<QueryAttributeBase> from, IEnumerable<QueryAttributeBase> to)
        {
            if (from == null || to == null) return 0;
            // TryAdd keeps the first column for a repeated key, and later duplicates are ignored.
            var fromByKey = new Dictionary<string, QueryAttributeBase>();
            foreach (var previous in from)
            {
                if (previous != null)
                    fromByKey.TryAdd(previous.ColumnKey, previous);
            }

            int carried = 0;
            foreach (var attribute in to)
            {
                // Skips carrying onto the very same object, which would copy onto itself.
                if (attribute != null && fromByKey.TryGetValue(attribute.ColumnKey, out var previous) && !ReferenceEquals(previous, attribute))
                {
                    CarryLayout(previous, attribute);
                    carried++;
                }
            }
            return carried;
        }
    }
}
