/*
 * A view model for a LiveCharts stacked-area chart. LoadChart turns per-date, per-state activity
 * counts into one series per state group, then sets the axes, HasData and a status line. Each
 * property setter raises change notification, so bindings refresh when LoadChart replaces the
 * values wholesale.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telbevex.WpfInterop.Charts
{
    public class ActivityStateTimeline_VM : Base_VM
    {
        private ObservableCollection<ISeries> _series = new ObservableCollection<ISeries>();
        private Axis[] _xAxes = Array.Empty<Axis>();
        private Axis[] _yAxes = Array.Empty<Axis>();
        private bool _hasData = false;
        private string _statusText = "";

        public ObservableCollection<ISeries> Series
        {
            get => _series;
            set { _series = value; RaisePropertyChanged("Series"); }
        }

        public Axis[] XAxes
        {
            get => _xAxes;
            set { _xAxes = value; RaisePropertyChanged("XAxes"); }
        }

        public Axis[] YAxes
        {
            get => _yAxes;
            set { _yAxes = value; RaisePropertyChanged("YAxes"); }
        }

        public bool HasData
        {
            get => _hasData;
            set { _hasData = value; RaisePropertyChanged("HasData"); }
        }

        public string StatusText
        {
            get => _statusText;
            set { _statusText = value; RaisePropertyChanged("StatusText"); }
        }

        public void LoadChart(List<ActivityStateTimelineRow> timelineData, List<ActivityStateForAppScope> stateGroups = null)
        {
            // On null or empty input the series is cleared and a message is set, but the previous
            // axes are left as they were.
            if (timelineData == null || timelineData.Count == 0)
            {
                HasData = false;
                StatusText = "No snapshot data available.";
                Series = new ObservableCollection<ISeries>();
                return;
            }

            if (stateGroups == null)
            {
                // With no groups passed in, the default set is fetched with a null project and a
                // true flag.
                stateGroups = ActivityStateForAppScope.GetStates_PC_AE((Project)null, true);
            }

            // Build the ordered week labels.
            var allDates = timelineData
                .Select(r => r.SnapshotDate)
                .Distinct()
                .OrderBy(d => d)
                .ToList();

            // Build a lookup: (date, state) -> count
            var lookup = new Dictionary<(DateTime, int), int>();
            foreach (var row in timelineData)
            {
                // If a (date, state) pair appears twice, the later row overwrites the earlier one
                // instead of adding to it.
                lookup[(row.SnapshotDate, row.State)] = row.ActivityCount;
            }

            var series = new ObservableCollection<ISeries>();

            foreach (var group in stateGroups)
            {
                var values = new List<int>();

                // Each series gets exactly one value per distinct date, so every series lines up
                // index for index with dateLookup. For a group with states 1 and 2, rows (D,1)=3
                // and (D,2)=4 give 7 at date D. A missing pair counts as 0.
                foreach (var date in allDates)
                {
                    int total = 0;
                    foreach (int state in group.included_states)
                    {
                        if (lookup.TryGetValue((date, state), out int count))
                        {
                            total += count;
                        }
                    }
                    values.Add(total);
                }

                var color = new SKColor(group.colorR, group.colorG, group.colorB);

                // Areas stack in the order of stateGroups. Null geometry hides point markers, and
                // a smoothness of 0 draws straight segments.
                series.Add(new StackedAreaSeries<int>
                {
                    Name = group.short_name,
                    Values = values,
                    Fill = new SolidColorPaint(color),
                    Stroke = new SolidColorPaint(color) { StrokeThickness = 1 },
                    GeometryFill = null,
                    GeometryStroke = null,
                    LineSmoothness = 0
                });
            }

            // X axis — use date strings as labels
            var dateLookup = allDates.ToArray();
            XAxes = new[]
            {
                new Axis
                {
                    // The chart's x value is an index into the series values, so it is rounded
                    // back to a date. For example, 2.4 gives index 2, and Math.Round sends 2.5 to
                    // 2. Indexes out of range get an empty label.
                    Labeler = value =>
                    {
                        int index = (int)Math.Round(value);
                        if (index >= 0 && index < dateLookup.Length)
                        {
                            return dateLookup[index].ToString("dd MMM yy");
                        }
                        return "";
                    },
                    LabelsRotation = 45,
                    LabelsPaint = new SolidColorPaint(SKColors.DimGray) { SKTypeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Normal) },
                    TextSize = 10,
                    MinStep = 1
                }
            };

            // Y axis
            YAxes = new[]
            {
                new Axis
                {
                    Name = "Activities",
                    NamePaint = new SolidColorPaint(SKColors.DimGray),
                    LabelsPaint = new SolidColorPaint(SKColors.DimGray),
                    MinLimit = 0
                }
            };

            Series = series;
            HasData = true;

            // allDates is non-empty here because timelineData had at least one row. The count of
            // distinct dates is reported as weeks.
            string firstDate = allDates.First().ToString("dd MMM yyyy");
            string lastDate = allDates.Last().ToString("dd MMM yyyy");
            StatusText = $"{allDates.Count} weeks · {firstDate} to {lastDate}";
        }
    }
}
