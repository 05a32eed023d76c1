/*
 * Turns activity snapshot rows into a stacked area chart for LiveCharts. LoadChart totals the
 * counts of each state group per snapshot date, builds one series per group and a date-labelled X
 * axis, then publishes Series, axes, HasData and StatusText. Each property setter raises a change
 * notification so bound views refresh. LoadChart replaces whole collections and arrays rather than
 * changing them in place.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharting;
using LiveChartsCore.SkiaSharpView;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SkiaSharp;
using LiveChartsCore;

namespace Telbevex.WpfInterop.Charts
{
    public class ActivityStateTimeline_VM : Base_VM
    {
        private ObservableCollection<ISeries> _series = new();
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

        public void LoadChart(
            List<ActivityStateTimelineRow> timelineData,
            List<ActivityStateForAppScope> stateGroups = null)
        {
            // Null or empty input clears the series and returns before the axes are rebuilt, so
            // XAxes and YAxes keep whatever an earlier load set.
            if (timelineData == null || timelineData.Count == 0)
            {
                HasData = false;
                StatusText = "No snapshot data available.";
                Series = new ObservableCollection<ISeries>();
                return;
            }

            if (stateGroups == null)
                stateGroups = ActivityStateForAppScope.GetStates_PC_AE(null, true);

            // ── Ordered distinct dates across all rows ──────────────────────
            var dates = timelineData
                .Select(r => r.SnapshotDate)
                .Distinct()
                .OrderBy(d => d)
                .ToList();

            // ── Lookup: (date, state) → count ──────────────────────────────
            var lookup = new Dictionary<(DateTime, int), int>();
            // A later row with the same date and state overwrites the earlier count rather than
            // adding to it.
            foreach (var row in timelineData)
                lookup[(row.SnapshotDate, row.State)] = row.ActivityCount;

            // ── Build one stacked area series per metrics group ────────────
            var seriesList = new ObservableCollection<ISeries>();

            // Each group's values list has one entry per date, in date order, so the stacked
            // series line up point by point, and a date with no matching rows gives 0. Example:
            // dates d1 and d2, group states {1, 2}, rows (d1, 1, 4), (d1, 2, 3) and (d2, 1, 5)
            // give values [7, 5].
            foreach (var group in stateGroups)
            {
                var values = new List<int>();
                foreach (var date in dates)
                {
                    int sum = 0;
                    foreach (int state in group.included_states)
                        if (lookup.TryGetValue((date, state), out int c))
                            sum += c;
                    values.Add(sum);
                }

                // The three-byte SKColor constructor gives full opacity, and fill and stroke share
                // the group's colour.
                var color = new SKColor(group.colorR, group.colorG, group.colorB);

                // Null geometry paints drop the point markers, and LineSmoothness 0 draws straight
                // segments between points.
                seriesList.Add(new StackedAreaSeries<int>
                {
                    Name          = group.short_name,
                    Values        = values,
                    Fill          = new SolidColorPaint(color),
                    Stroke        = new SolidColorPaint(color) { StrokeThickness = 1 },
                    GeometryFill  = null,
                    GeometryStroke = null,
                    LineSmoothness = 0
                });
            }

            // ── Build shared lookup array for label formatter ───────────────
            var dateLookup = dates.ToArray();

            // ── Axes ─────────────────────────────────────────────────────
            XAxes = new Axis[]
            {
                new Axis
                {
                    // X values are point indices, so the labeler rounds to the nearest index and
                    // looks up that date. For example, 2.4 becomes index 2, and anything outside 0
                    // to count-1 gets an empty label.
                    Labeler = value =>
                    {
                        int idx = (int)Math.Round(value);
                        return idx >= 0 && idx < dateLookup.Length ? dateLookup[idx].ToString("dd MMM yy") : "";
                    },
                    LabelsRotation = 45,
                    LabelsPaint    = new SolidColorPaint(SKColors.DimGray) { SKTypeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Normal) },
                    TextSize       = 10,
                    MinStep        = 1
                }
            };

            // MinLimit 0 keeps the Y axis anchored at zero.
            YAxes = new Axis[]
            {
                new Axis
                {
                    Name          = "Activities",
                    NamePaint     = new SolidColorPaint(SKColors.DimGray),
                    LabelsPaint   = new SolidColorPaint(SKColors.DimGray),
                    MinLimit      = 0
                }
            };

            Series = seriesList;
            HasData = true;
            // The earlier return for empty input means dates has at least one entry here, so First
            // and Last cannot throw.
            var firstDate = dates.First().ToString("dd MMM yyyy");
            var lastDate = dates.Last().ToString("dd MMM yyyy");
            // The number shown is the count of distinct snapshot dates, labelled as weeks.
            StatusText = $"{dates.Count} weeks · {firstDate} to {lastDate}";
        }
    }
}
