/*
 * Code-behind for the scope bar. A click on the line button opens the view model's filter flyout
 * anchored to that button. Each measure pass caps the button's width so the reset button and any
 * visible temp-table panel keep their room.
 */
using Telbevex.Base;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ellipse = System.Windows.Shapes.Ellipse;
using FontFamily = System.Windows.Media.FontFamily;

namespace Telbevex.Desktop.MainInterface.CurrentContext
{
    public partial class ScopeControl : UserControl
    {
        public ScopeControl()
        {
            InitializeComponent();
        }

        private void OnLineClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is SavedScope_VM vm)
                vm.OpenPanel(btnLine);
        }
        
        // Room kept on the bar for the reset button.
        const double ResetReserve = 64;

        /// <summary>
        /// Example: width 600 with a visible temp panel measuring 90 gives 600-64-100 = 436; a
        /// width of 200 with no panel gives max(160, 136) = 160.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double limit = double.PositiveInfinity;
            if (!double.IsInfinity(constraint.Width))
            {
                // Collapsed temp-table control takes no room, so the line's full width stands.
                double tt = grdTempTables.Visibility == Visibility.Visible
                    ? grdTempTables.DesiredSize.Width + 10
                    : 0;
                limit = Math.Max(160, constraint.Width - ResetReserve - tt);
            }
            // Writes MaxWidth only when it changes, because setting it invalidates measure again.
            if (btnLine.MaxWidth != limit)
                btnLine.MaxWidth = limit;
            return base.MeasureOverride(constraint);
        }
    }
}
