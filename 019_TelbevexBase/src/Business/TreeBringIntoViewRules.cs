using System;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The horizontal geometry the tree host keeps an activity at, pulled out so it can
    /// be tested without a layout pass. The vertical component is left to the framework.
    /// </summary>
    public static class TreeBringIntoViewRules
    {
        /// <summary>
        /// If the target's left edge sits inside the viewport, the offset is moved back
        /// by that amount; otherwise the offset is kept. The width is clamped to the
        /// viewport. No-op when the viewport is unmeasured - the first request can arrive
        /// before the host has been laid out once.
        /// </summary>
        public static (double Offset, double Extent) KeepHorizontal(double x, double width, double leftInViewport, double viewportWidth)
        {
            // An unmeasured, NaN or infinite input returns the request unchanged, so a call before
            // the first layout leaves the scroll position alone.
            if (viewportWidth <= 0d || double.IsNaN(leftInViewport) || double.IsInfinity(leftInViewport))
            {
                return (x, width);
            }

            // Clamped to the range 0 to viewportWidth. For example, a width of 500 in a 300
            // viewport becomes 300, and a negative width becomes 0.
            var keptWidth = Math.Max(0d, Math.Min(width, viewportWidth));
            // The left edge counts as inside from 0 up to, but not including, viewportWidth. For
            // example, x=800 with left=120 gives an offset of 680.
            return leftInViewport >= 0d && leftInViewport < viewportWidth
                ? (x - leftInViewport, keptWidth)
                : (x, keptWidth);
        }
    }
}
