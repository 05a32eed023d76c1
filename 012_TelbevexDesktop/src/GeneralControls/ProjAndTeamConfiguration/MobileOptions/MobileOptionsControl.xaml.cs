/*
 * An empty code-behind for the mobile options control, and a view model holding three browse-mode
 * flags. Each flag raises a change notification under its own property name.
 */
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.MobileOptions
{
    /// <summary>
    /// Interaction logic for MobileOptionsControl.xaml
    /// </summary>
    public partial class MobileOptionsControl : UserControl
    {
        public MobileOptionsControl()
        {
            InitializeComponent();
        }
    }



    public class MobileOptions_VM : Base_VM
    {
        bool _BrowseByWBS;
        public bool BrowseByWBS { get { return _BrowseByWBS; } set { _BrowseByWBS = value; RaisePropertyChanged("BrowseByWBS"); } }

        bool _BrowseByPivot;
        public bool BrowseByPivot { get { return _BrowseByPivot; } set { _BrowseByPivot = value; RaisePropertyChanged("BrowseByPivot"); } }

        bool _BrowseByPublishedView;
        public bool BrowseByPublishedView { get { return _BrowseByPublishedView; } set { _BrowseByPublishedView = value; RaisePropertyChanged("BrowseByPublishedView"); } }

        /// <summary>
        /// Only browsing by WBS starts enabled. The backing field is assigned directly, so
        /// construction raises no change notification.
        /// </summary>
        public MobileOptions_VM()
        {
            _BrowseByWBS = true;
        }
    }
}
