using System.Windows.Media;

namespace Telbevex.WpfInterop.StateRollup
{
    /// <summary>
    /// Optional interface for tree / list nodes that can surface a state
    /// rollup brush and total text. When a node's VM implements this, the
    /// generic tree template can bind the rollup while leaving nodes that
    /// do not implement it untouched.
    /// </summary>
    public interface IStateRollupNode
    {
        /// <summary>
        /// When false the template hides the rollup, and the brush and text are not meant to be
        /// shown.
        /// </summary>
        bool HasStateSummary { get; }
        System.Windows.Media.Brush StateRollupBrush { get; }
        string StateTotalText { get; }
    }
}
