using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;

namespace Telbevex.Desktop.WBS.Gantt
{
    /// <summary>
    /// Lightweight wrapper around tree node data as passed to GanttLayout.Compute.
    /// </summary>
    public class GanttInputNode
    {
        /// <summary>
        /// Must be unique among the nodes passed in, because the layout uses it as the key for
        /// parent lookups.
        /// </summary>
        public int NodeId { get; set; }
        /// <summary>
        /// Activity rows use this to find the parent row whose bar span they copy.
        /// </summary>
        public int? ParentNodeId { get; set; }
        public ObjTypes ObjType { get; set; }
        public string Name { get; set; } = "";
        public int Level { get; set; }
        public bool IsExpanded { get; set; } = true;
        /// <summary>
        /// Nodes set to false get no row but still feed their dates into the timeline range.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Copied to the row and to its bar as the bar colour.
        /// </summary>
        public string ColourHex { get; set; } = "#607D8B";

        // ── ActivityExchange data ────────────────────────────────────────────

        /// <summary>
        /// The actual WorkPackage object for WorkPackage nodes.
        /// </summary>
        public WorkPackage? WorkPackageObj { get; set; }

        /// <summary>
        /// Rollup for this row; used for the bar's completion progress.
        /// </summary>
        public WbsWorkPackageRollup? Rollup { get; set; }

        /// <summary>
        /// True when this row is a synthetic Activity spacer row.
        /// </summary>
        public bool IsActivitySpacer { get; set; }

        /// <summary>
        /// True when this row is a synthetic Proof-card row. The layout gives
        /// it a 380px tall row.
        /// </summary>
        public bool IsProofCard { get; set; }

        /// <summary>
        /// For a proof-card row, the WP-row NodeId it belongs to.
        /// Null on non-proof-card rows.
        /// </summary>
        public int? ProofCardForWpId { get; set; }
    }

    /// <summary>
    /// A row in the Gantt chart, corresponding 1:1 to a tree node.
    /// Contains the visual properties needed to render horizontal lines and bars.
    /// </summary>
    public class GanttRow
    {
        /// <summary>
        /// Zero-based position among the visible rows, in input order.
        /// </summary>
        public int RowIndex { get; set; }
        public int NodeId { get; set; }
        public int? ParentNodeId { get; set; }
        public ObjTypes ObjType { get; set; }
        public string Name { get; set; } = "";
        public int Level { get; set; }
        public bool IsExpanded { get; set; } = true;
        public bool IsVisible { get; set; } = true;

        // ── Layout (computed by GanttLayout) ──
        public double Y { get; set; }
        /// <summary>
        /// Row's vertical centre = Y + Height / 2.
        /// </summary>
        public double CentreY => Y + Height / 2.0;
        /// <summary>
        /// Overwritten by the layout: 380 for proof-card rows and 38 for all others.
        /// </summary>
        public double Height { get; set; } = 38.0;

        // ── Header display ──
        public string ColourHex { get; set; } = "#607D8B";
        /// <summary>
        /// Null when the row has no dates that can be drawn, such as folders without a rollup, work
        /// packages with no start, or activities whose parent has no bar.
        /// </summary>
        public GanttBar? Bar { get; set; }

        /// <summary>
        /// The actual WorkPackage object (only set for WorkPackage rows).
        /// Carries StartDate_planned, FinishDate_planned, DueDate_planned,
        /// StartDate_actual, FinishDate_actual, and all other schedule metadata.
        /// </summary>
        public WorkPackage? WorkPackageObj { get; set; }

        /// <summary>
        /// Rollup for this row (copied from GanttInputNode.Rollup).
        /// </summary>
        public WbsWorkPackageRollup? Rollup { get; set; }

        /// <summary>
        /// Mirrors GanttInputNode.IsActivitySpacer.
        /// </summary>
        public bool IsActivitySpacer { get; set; }

        /// <summary>
        /// True when this row is a synthetic Proof-card row. Mirrors GanttInputNode.IsProofCard.
        /// </summary>
        public bool IsProofCard { get; set; }

        /// <summary>
        /// Copied unchanged from the input node; the layout itself does not read it.
        /// </summary>
        public int? ProofCardForWpId { get; set; }
    }
}
