using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.ActivityDetails.ActivityStatus;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// Interaction logic for DataRowsAndActivityStatus.xaml
    /// </summary>
    public partial class DataRowsAndActivityStatus : UserControl
    {
        // Side column content slot, hosted here while visible.
        public static readonly DependencyProperty SideContentProperty = DependencyProperty.Register(
            nameof(SideContent), typeof(object), typeof(DataRowsAndActivityStatus),
            new PropertyMetadata(null, (d, e) =>
            {
                // Pushes the value straight into sideHost, so the hosted content follows the
                // property with no binding.
                var self = (DataRowsAndActivityStatus)d;
                self.sideHost.Content = e.NewValue;
            }));

        public object SideContent
        {
            get { return GetValue(SideContentProperty); }
            set { SetValue(SideContentProperty, value); }
        }

        bool _sideVisible;
        /// <summary>
        /// Width in device-independent pixels given to the right column whenever it is shown.
        /// </summary>
        const double SideWidth = 340;

        public bool SideContentVisible
        {
            get { return _sideVisible; }
            set
            {
                // Visibility can only be turned on while SideContent is set; setting true with no
                // content stays false.
                _sideVisible = value && SideContent != null;
                sideHost.Visibility = _sideVisible ? Visibility.Visible : Visibility.Collapsed;
                ApplySideColumn();
            }
        }

        // The right column holds the side content and the cards, so it's needed whenever either is shown.
        void ApplySideColumn()
        {
            // Cards and side content share the column, so hiding the side content must not
            // collapse it while cards are visible.
            var hasCards = statusControl.HasVisibleCards;
            var show = _sideVisible || hasCards;
            sideColumn.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // The width is zeroed as well as collapsing the element, so the grid leaves no empty
            // gap.
            colSide.Width = show ? new GridLength(SideWidth) : new GridLength(0);
        }

        public DataRowsAndActivityStatus()
        {
            InitializeComponent();
            // Re-evaluate as cards come and go, so the column follows the cards.
            statusControl.CardsChanged += (s, e) => ApplySideColumn();
        }

		/// <summary>
		/// Raised when any child asks for a full refresh; the child's own sender is replaced by
		/// this control.
		/// </summary>
		public event System.EventHandler RequiresRefresh;
		private void ChildControlHasAskedForFullRefresh(object sender, System.EventArgs e)
		{
			RequiresRefresh?.Invoke(this, null);
		}

		public async Task RefreshUIAsync()
		{
		}
	}
}
