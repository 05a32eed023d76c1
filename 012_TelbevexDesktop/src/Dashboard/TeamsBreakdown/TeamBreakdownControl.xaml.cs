/*
 * Displays one team's pie-chart breakdown and keeps a custom legend and tooltip tied to the
 * current view model. The control follows DataContext changes, moves its PropertyChanged
 * subscription to each new TeamBreakdown_VM, and reassigns the legend series when the pie series
 * or HasItems change. The tooltip is installed only once the control is loaded, so setup runs from
 * whichever comes last, Loaded or a DataContext change. TeamBreakdown_VM is initialised from a
 * team pivot node, uses that node's children as its pivot nodes, refreshes, and can open a
 * spreadsheet built from the team node.
 */
using Telbevex.Desktop.Dashboard.Insights;
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown
{
    /// <summary>
    /// Interaction logic for TeamBreakdownControl.xaml
    /// </summary>
    public partial class TeamBreakdownControl : UserControl
    {
        /// <summary>
        /// Kept so the handler can be removed from the previous view model; otherwise an old view
        /// model would keep rewriting this control's legend.
        /// </summary>
        private TeamBreakdown_VM _currentViewModel;
        /// <summary>
        /// Once this is non-null, SetupCustomTooltip changes nothing, so the tooltip is installed
        /// at most once per control instance.
        /// </summary>
        private PieChartTooltip? _customTooltip;

        public TeamBreakdownControl()
        {
            InitializeComponent();

            // Listen for DataContext changes
            DataContextChanged += TeamBreakdownControl_DataContextChanged;

            // Wait for the control to be fully loaded before setting up the tooltip
            this.Loaded += TeamBreakdownControl_Loaded;
        }

        /// <summary>
        /// A view model assigned before loading only gets its legend set at that point, so both
        /// calls run again here to finish the wiring.
        /// </summary>
        private void TeamBreakdownControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Now that the control is loaded and all its children are initialized, setup the tooltip
            UpdateLegendSeries();
            SetupCustomTooltip();
        }

        /// <summary>
        /// Removing the handler first means that setting the same view model again does not leave
        /// two subscriptions.
        /// </summary>
        private void TeamBreakdownControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe from old viewmodel
            if (_currentViewModel != null)
            {
                _currentViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            // Subscribe to new viewmodel - WAIT for the control to be loaded if necessary
            if (DataContext is TeamBreakdown_VM viewModel)
            {
                _currentViewModel = viewModel;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                UpdateLegendSeries();

                // Only setup tooltip if the control is already loaded
                if (this.IsLoaded)
                {
                    SetupCustomTooltip();
                }
                // Otherwise, the tooltip setup will happen in TeamBreakdownControl_Loaded
            }
            else
            {
                _currentViewModel = null;
            }
        }

        /// <summary>
        /// Only a PieChartTooltip is used. A null tooltip or one of another type leaves the chart's
        /// default tooltip in place and _customTooltip null, so a later call tries again.
        /// </summary>
        private void SetupCustomTooltip()
        {
            if (_currentViewModel != null && _customTooltip == null)
            {
                _customTooltip = _currentViewModel.Tooltip as PieChartTooltip;

                if (_customTooltip != null)
                {
                    // Add tooltip to canvas and override the default tooltip
                    tooltipCanvas.Children.Clear();
                    tooltipCanvas.Children.Add(_customTooltip);
                    pieChart.Tooltip = _customTooltip;
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TeamBreakdown_VM.PieSeriesCollection) ||
                e.PropertyName == nameof(TeamBreakdown_VM.HasItems))
            {
                UpdateLegendSeries();
            }
        }

        /// <summary>
        /// A null view model or series collection leaves the legend showing its previous series.
        /// </summary>
        private void UpdateLegendSeries()
        {
            if (_currentViewModel?.PieSeriesCollection != null)
            {
                customLegend.Series = _currentViewModel.PieSeriesCollection;
            }
        }

    }

    public class TeamBreakdown_VM : Pie_ByPivotValues_VM
    {
        private string _OverFlowDescription;
        public string _OverFlowTooltip;
        protected bool _hasZeroItems;
        private Telbevex.Base.ViewModels.Pivot.PivotNode_VM m_team_node;
        private TeamsBreakdown_VM parent_vm;

        public string OverFlowDescription
        {
            get { return _OverFlowDescription; }
            set
            {
                _OverFlowDescription = value;
                RaisePropertyChanged("OverFlowDescription");
            }
        }
        public string OverFlowTooltip
        {
            get { return _OverFlowTooltip; }
            set
            {
                _OverFlowTooltip = value;
                RaisePropertyChanged("OverFlowTooltip");
            }
        }

        public bool HasZeroItems
        {
            get { return _hasZeroItems; }
            set
            {
                _hasZeroItems = value;
                RaisePropertyChanged("HasZeroItems");
            }
        }

        private string _team_Abbrev;
        public string Team_Abbrev
        {
            get { return _team_Abbrev; }
            set
            {
                _team_Abbrev = value;
                RaisePropertyChanged("Team_Abbrev");
            }
        }

        private string _team_Name;
        public string Team_Name
        {
            get { return _team_Name; }
            set
            {
                _team_Name = value;
                RaisePropertyChanged("Team_Name");
            }
        }
        private System.Windows.Input.ICommand _openSpreadsheetCommandCommand;
        public System.Windows.Input.ICommand OpenSpreadsheetCommand
        {
            get
            {
                // The command is created on first read and cached, so the binding always gets the
                // same instance; because CanExecute always returns true, the command is never
                // disabled.
                return _openSpreadsheetCommandCommand ?? (_openSpreadsheetCommandCommand = new Telbevex.WpfInterop.CommandHandler(() =>
                {
                    Clicked();
                }, () => { return CanExecute; }));

            }
        }

        public bool CanExecute
        {
            get { return true; }
        }
        /// <summary>
        /// Runs from the command. Errors become notifications, and the busy state is cleared in
        /// finally.
        /// </summary>
        public async void Clicked()
        {
            try
            {
                Update_Busy_Status(true, "Opening spreadsheet...");

                // A local temporary report whose first system attribute's data record receives the
                // team node's raw attribute value, and whose temporary table is kept when it is
                // initialised.
                Telbevex.Base.Objects.PivotTree.SavedReport tempSavedReport =
                    new Telbevex.Base.Objects.PivotTree.SavedReport()
                    {
                        C = Telbevex.Base.Objects.PivotTree.SavedReport.SpecialConditions.LOCALTEMPONLY
                    };

                tempSavedReport.AddEmptyDataRecs();
                // Depends on Init having set team_node and parent_vm; clicking before Init
                // dereferences null.
                tempSavedReport.SystemAtts[0].DataRec.v = this.team_node.RawAttribValue;
                tempSavedReport.KeepTempTableWhenWeInit = true;

                await Telbevex.Desktop.AppWorkflows.OpenSpreadsheet.Go_FromSavedScope(
                    this.parent_vm.ss,
                    tempSavedReport,
                    true);
            }
            catch (Exception ex)
            {
                Display.Notify("Error opening spreadsheet", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        public TeamBreakdown_VM(AllDashboards_VM allDashboards_vm)
            : base(allDashboards_vm)
        {
        }

        /// <summary>
        /// Casts each of the parent's scoped nodes to PivotNodeWPF_VM; a node of any other type
        /// throws InvalidCastException.
        /// </summary>
        public async System.Threading.Tasks.Task InitSummary(TeamsBreakdown_VM parent_vm)
        {
            foreach (var item in parent_vm.teamsBreakdownSubset.scopedNodes)
            {
                var _utm = (Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.PivotNodeWPF_VM)item;
            }
        }

        /// <summary>
        /// The typed node read by Clicked; m_team_node holds the same node as the base pivot type.
        /// </summary>
        private Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.PivotNodeWPF_VM team_node;

        /// <summary>
        /// Stores the parent and the node, checks the node, copies its children into pivotNodes and
        /// refreshes. Only after that does it set the counts and flags, so they reflect the
        /// refreshed data.
        /// </summary>
        public async System.Threading.Tasks.Task Init(TeamsBreakdown_VM parent_vm, Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.PivotNodeWPF_VM team_node)
        {
            this.parent_vm = parent_vm;
            this.team_node = team_node;
            // A null node, or a node whose Children is null, throws. An empty Children list is
            // allowed and ends with HasItems false and HasZeroItems true.
            if (team_node == null || team_node.Children == null)
                throw new ArgumentNullException("team_node and its children can not be null.");

            m_team_node = team_node;

            Team_Abbrev = "";
            Team_Name = team_node.Description;

            pivotNodes = new List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM>();
            foreach (var item in team_node.Children)
            {
                pivotNodes.Add(item);
            }


            await Refresh();


            // Takes the base ActivityCount as text, read after Refresh has run.
            OverFlowDescription = base.ActivityCount.ToString();
            HasItems = pivotNodes.Count > 0;
            HasZeroItems = !HasItems;
        }
    }
}
