using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.Base.ViewModels.Pivot;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF
{
    /// <summary>
    /// One proportional slice of a pivot-tree folder's status rollup bar.
    /// </summary>
    public sealed class PivotRollupSlice_VM
    {
        public double Width { get; init; }

        /// <summary>
        /// Theme resource key for the registered status colour, or null to use Colour.
        /// </summary>
        public string BrushKey { get; init; }

        /// <summary>
        /// Scope colour when there is no registered brush; null when BrushKey is set.
        /// </summary>
        public Color? Colour { get; init; }
    }

    /// <summary>
    /// Display data for one folder's status bar: slice widths and colours, the formatted total, and
    /// a summary text.
    /// </summary>
    public sealed class PivotFolderRollup_VM
    {
        /// <summary>
        /// Full bar width in device-independent units. Slice widths are fractions of it.
        /// </summary>
        public const double BarInnerWidth = 54.0;

        public IReadOnlyList<PivotRollupSlice_VM> Slices { get; }
        public string TotalText { get; }
        public string Summary { get; }

        private PivotFolderRollup_VM(
            IReadOnlyList<PivotRollupSlice_VM> slices, string totalText, string summary)
        {
            Slices = slices;
            TotalText = totalText;
            Summary = summary;
        }

        /// <summary>
        /// Display rollup for a folder's subtree. Null exactly when the folder resolves no counts.
        /// Several statuses show as proportional slices.
        /// </summary>
        public static PivotFolderRollup_VM From(IEnumerable<ActivityStateForAppScope> grouped)
        {
            var rollup = PivotNodeDisplay.Rollup(grouped);
            // No counts means no bar, so callers receive null rather than an empty rollup.
            if (rollup.Total <= 0) 
                return null;

            return new PivotFolderRollup_VM(
                slices: rollup.Slices.Select(s => new PivotRollupSlice_VM
                {
                    Width    = (s.End - s.Start) * BarInnerWidth,
                    BrushKey = PivotNodeDisplay.StatusBrushKey(s.Scope),
                    Colour   = PivotNodeDisplay.StatusBrushKey(s.Scope) != null
                                   ? (Color?)null
                                   : Color.FromRgb(s.Scope.colorR, s.Scope.colorG, s.Scope.colorB)
                }).ToList(),
                totalText: rollup.Total.ToString("N0"),
                summary:   PivotNodeDisplay.RollupSummary(rollup));
        }
    }
}
