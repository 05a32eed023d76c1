/*
 * Animates GridLength properties such as row heights or column widths, moving linearly from From
 * to To as the clock's progress goes from 0 to 1. Only the numeric Value of each end is used and
 * the result is always in pixels.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Telbevex.WpfInterop
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        static GridLengthAnimation()
        {
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable needs this factory to create clones of the timeline.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Both branches work out to from + progress × (to − from). Shrinking from 200 to 50 at
        /// progress 0.4 gives 0.6 × 150 + 50 = 140; growing from 50 to 200 at 0.4 gives 0.4 × 150 +
        /// 50 = 110.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            var fromValue = ((GridLength)GetValue(FromProperty)).Value;
            var toValue = ((GridLength)GetValue(ToProperty)).Value;

            if (fromValue > toValue)
            {
                // from value is bigger than to value so the table is contracting
                return new GridLength(((1 - animationClock.CurrentProgress.Value) * (fromValue - toValue)) + toValue, GridUnitType.Pixel);
            }
            return new GridLength((animationClock.CurrentProgress.Value * (toValue - fromValue)) + fromValue, GridUnitType.Pixel);
        }

    }
}
