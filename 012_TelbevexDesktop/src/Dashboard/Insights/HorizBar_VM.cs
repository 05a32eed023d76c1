using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop;
using Telbevex.Desktop.Themes;
using Telbevex.Desktop.Dashboard;
using Telbevex.WpfInterop;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.Desktop.Dashboard.Insights
{
    public class HorizBar_VM : Telbevex.WpfInterop.Base_VM
    {
        public ObservableCollection<ISeries> HorizBarSeriesCollection { get => _HorizBarSeriesCollection; set { _HorizBarSeriesCollection = value; RaisePropertyChanged("HorizBarSeriesCollection"); } }
        public ObservableCollection<string> Labels { get; set; }

        private ObservableCollection<ISeries>? _HorizBarSeriesCollection;

        public Axis[] XAxes { get => _XAxes; set { _XAxes = value; RaisePropertyChanged("XAxes"); } }
        public Axis[] YAxes { get => _YAxes; set { _YAxes = value; RaisePropertyChanged("YAxes"); } }
        public double MinHeight { get => _MinHeight; set { _MinHeight = value; RaisePropertyChanged("MinHeight"); } }
        public string AxisXTitle { get; set; }
        public string AxisYTitle { get; set; }
        public string Header { get => _Header; set { _Header = value; RaisePropertyChanged("Header"); } }

        Axis[] _XAxes;
        Axis[] _YAxes;
        double _MinHeight;

        public int Number_of_nodes { get; private set; }
        public IChartTooltip Tooltip { get; set; }
        string? _Header;

        /// <summary>
        /// Initializes a new instance of the HorizBar_VM class.
        /// </summary>
        public HorizBar_VM()
        {
            AxisXTitle = "Activities";
            AxisYTitle = "";
            Header = "Progress Breakdown";
            _MinHeight = 300;
            HorizBarSeriesCollection = new ObservableCollection<ISeries>();
            Labels = new ObservableCollection<string>();
            Tooltip = new HorizBarTooltip();
            // The axes are built after AxisXTitle and AxisYTitle are set, because the axis names
            // are copied when the axes are created.
            InitializeAxes();
        }

        public async System.Threading.Tasks.Task Refresh(Dispatcher dispatcher, List<Telbevex.Base.ActivityStateForAppScope> parent_stateCounts_v2, List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM> scoped_pns)
        {
            if (scoped_pns == null)
            {
                return;
            }
            try
            {
                // Clear any existing data
                if (HorizBarSeriesCollection != null && HorizBarSeriesCollection.Count > 0)
                {
                    // The series and labels are bound to the chart, so they are cleared on the
                    // dispatcher thread and not on the caller's thread.
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { HorizBarSeriesCollection.Clear(); }));
                }
                if (Labels != null && Labels.Count > 0)
                {
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { Labels.Clear(); }));
                }
            }
            catch (Exception ex)
            {
            }
            // Set the number of nodes
            int count = scoped_pns.Count;

            //Collect results
            ObservableCollection<GenericNode_VM> coll = null;
            // The collection is created on the dispatcher thread so that later adds made through
            // the dispatcher use an object owned by that thread.
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { coll = new ObservableCollection<GenericNode_VM>(); }));
            // The tree order comes from the parent of the first scoped node only; if that parent
            // is not a PivotNode_VM, tree_order is null and the order is left to ByTreePosition.
            var container = scoped_pns.FirstOrDefault()?.ParentNode as PivotNode_VM;
            var tree_order = container?.Children?.OfType<PivotNode_VM>();
            var dashboard_order = PivotDashboardOrder.ByTreePosition(scoped_pns, tree_order, n => n.Description);
            // Rows are built in reverse dashboard order because a row series draws its first value
            // at the bottom of the axis, so the first node ends up at the top.
            dashboard_order.Reverse();
            foreach (PivotNode_VM dn in dashboard_order)
            {
                try
                {
                    // Generate activity state summary for this
                    dn.StateSummary = PivotNode_VM.GetGroupedStateCounts(dn.StateCount, App.CurrentScopeContainer.GroupedActivityStates);

                    // Add label
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { Labels.Add(dn.Description); }));

                    // Add node
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { coll.Add(dn); }));
                }
                catch (Exception ex)
                {
                    // Handle error
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { Labels.Add("Error"); }));
                }
             }
            // Generate values
            // Build all series and add them to the collection on the dispatcher in one pass.
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // All series are built inside a single dispatcher call, so the chart gets every
                // state's series in one pass and not a partial stack.
                foreach (Telbevex.Base.ActivityStateForAppScope acto in parent_stateCounts_v2)
                {
                    // reverse_sequence is false here because coll is already in reversed dashboard
                    // order, the same order as Labels.
                    List<int> data = GetChildArrayForState_v2(acto.short_name, acto.long_description, coll, false);
                    StackedRowSeries<int> column_updated = new StackedRowSeries<int>
                    {
                        Values = data,
                        Name = acto.short_name,
                        Fill = new SolidColorPaint(new SkiaSharp.SKColor(acto.colorR, acto.colorG, acto.colorB)),
                    };
                    HorizBarSeriesCollection.Add(column_updated);
                }
            }));

            // Set the min height of the chart to ensure all labels are visible even when axis scrollbar is off
            MinHeight = 150 + (count * 34);

            // Trigger UI update
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { RaisePropertyChanged("YAxes"); }));
            RaisePropertyChanged("Labels");
        }
        /// <summary>
        /// Refreshes the StackedRowSeries in HorizBarSeriesCollection with the state counts for each child node of the passed in node.
        /// All the stacked rows have the same length, but depending on the level of the node, some will have 0 counts
        /// for some activity states.
        /// </summary>
        /// <param name="parent_stateCounts_v2">Activity states to build a series for.</param>
        /// <param name="pn">Node whose children are charted.</param>
        public async System.Threading.Tasks.Task Refresh(List<Telbevex.Base.ActivityStateForAppScope> parent_stateCounts_v2, PivotNode_VM pn)
        {
            // Final-level nodes and nodes without children have no rows to chart, and the existing
            // series and labels are kept as they are.
            if (pn.Children == null || pn.Children.Count == 0 || pn.isFinalLevel)
            {
                return; // Nothing to do
            }
            try
            {
                if (HorizBarSeriesCollection != null && HorizBarSeriesCollection.Count > 0)
                {
                    HorizBarSeriesCollection.Clear();
                }
                if (Labels != null && Labels.Count > 0)
                {
                    Labels.Clear();
                }
            }
            catch (Exception)
            {
            }
            Number_of_nodes = pn.Children.Count;
            for (int i = 0; i < Number_of_nodes; i++)
            {
                try
                {
                    //Generate activity state summary for this pivot node
                    PivotNode_VM child_pn = (PivotNode_VM)pn.Children[Number_of_nodes - 1 - i];
                    child_pn.StateSummary = PivotNode_VM.GetGroupedStateCounts(child_pn.StateCount, App.CurrentScopeContainer.GroupedActivityStates);
                    Labels.Add(child_pn.Description);
                }
                catch (Exception)
                {
                    Labels.Add("Error");
                }
            }
            foreach (Telbevex.Base.ActivityStateForAppScope acto in parent_stateCounts_v2)
            {
                // reverse_sequence must match the label loop above: labels are added last child
                // first, so each value list has to follow the same order or counts sit on the
                // wrong rows.
                List<int> data = GetChildArrayForState_v2(acto.short_name, acto.long_description, pn.Children, true);
                StackedRowSeries<int> column_updated = new StackedRowSeries<int>
                {
                    Values = data,
                    Name = acto.short_name,
                    Fill = new SolidColorPaint(new SkiaSharp.SKColor(acto.colorR, acto.colorG, acto.colorB)),
                };
                HorizBarSeriesCollection.Add(column_updated);
            }
            // With 10 children this gives 150 + 360 = 510.
            MinHeight = 150 + (Number_of_nodes * 36);
            RaisePropertyChanged("YAxes");
            RaisePropertyChanged("Labels");
        }

        /// <summary>
        /// Generates an array of state counts for a given state title from the specified PivotNode children.
        /// The array order determines how bars are stacked in the chart.
        /// </summary>
        /// <param name="state_title">The short_name of the state to extract.</param>
        /// <param name="state_title2">The long_description of the state to extract (used for matching).</param>
        /// <param name="children">Observable Collection of PivotNode_VM children to query.</param>
        /// <param name="reverse_sequence">If true, reverses the children order so the first child's counts appear first in the resulting array.
        /// Used for deepest level charts where child 1 should appear at the front of the stack.</param>
        /// <returns>List of state counts for each child, in the appropriate order. Children without matching state data get 0.</returns>
        List<int> GetChildArrayForState_v2(string state_title, string state_title2, ObservableCollection<GenericNode_VM> children, bool reverse_sequence)
        {
            var n = children.Count;
            var ary = new List<int>();
            for (int i = 0; i < n; i++)
            {
                bool found_val = false;
                PivotNode_VM child_pn;
                if (reverse_sequence)
                {
                    // With n = 3, positions 0, 1 and 2 read children 2, 1 and 0.
                    child_pn = (PivotNode_VM)children[n - 1 - i];
                }
                else
                {
                    child_pn = (PivotNode_VM)children[i];
                }
                if (child_pn.StateSummary != null && child_pn.StateSummary.Count > 0)
                {
                    foreach (var state_details in child_pn.StateSummary)
                    {
                        // A state matches only when both the short name and the long description
                        // are equal, so two states that share a short name stay apart.
                        if (state_details.short_name == state_title && state_details.long_description == state_title2)
                        {
                            ary.Add(state_details.itemCount);
                            found_val = true;
                            break;
                        }
                    }
                }
                // Ensure every child position gets exactly one count value.
                // Missing values would leave gaps in the stacked bar, causing
                // label/data misalignment. 0-filled gaps are intentional.
                if (!found_val)
                {
                    ary.Add(0);
                }
            }
            return ary;
        }

        private void InitializeAxes()
        {
            var textBrush = ThemeManager.Brush("Text") as System.Windows.Media.SolidColorBrush;
            var col = textBrush?.Color ?? System.Windows.Media.Colors.Black;
            // Only R, G and B are copied, so any alpha in the theme brush is dropped and the text
            // is drawn opaque.
            var UserChartTextColor = new SkiaSharp.SKColor(col.R, col.G, col.B);
            // Initialize axes arrays with proper styling
            XAxes = new Axis[]
            {
                new Axis
                {
                    Name = AxisXTitle,
                    NamePaint = new SolidColorPaint(UserChartTextColor),
                    LabelsPaint = new SolidColorPaint(UserChartTextColor),
                    TextSize = 11,
                    MinLimit = 0,
                    Labeler = value => value.ToString("N0"),
                    SeparatorsPaint = new SolidColorPaint(SkiaSharp.SKColors.LightGray) { StrokeThickness = 1 }
                }
            };

            YAxes = new Axis[]
            {
                new Axis
                {
                    Name = AxisYTitle,
                    NamePaint = new SolidColorPaint(UserChartTextColor),
                    LabelsPaint = new SolidColorPaint(UserChartTextColor),
                    TextSize = 11,
                    MinStep = 1,
                    // Draw a label at every row position of the categorical axis.
                    ForceStepToMin = true,
                    // Reads the Labels collection at render time, so labels added later are shown.
                    Labeler = value => _row_labels(value),
                    SeparatorsPaint = new SolidColorPaint(SkiaSharp.SKColors.LightGray) { StrokeThickness = 1 }
                }
            };
        }
        // Returns the shortened row label for axis position `value`, or "" when
        // the position falls outside the populated label collection.
        private string _row_labels(double value)
        {
            // The cast cuts off the fraction, so 2.7 maps to row 2.
            int idx = (int)value;
            // Positions outside the populated rows, including all positions while Labels is empty,
            // get an empty label.
            if (idx < 0 || idx >= Labels.Count) return "";
            // Long row labels are shortened with a limit of 40 so they fit beside the bars.
            return Telbevex.Base.ViewModels.Dashboard.ChartAxisLabelRules.Shorten(Labels[idx], 40);
        }
    }
}
