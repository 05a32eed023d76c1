/*
 * Builds a status breakdown as a legend, a donut chart and a stacked bar per folder, all from one
 * ordered list of states. Load merges scope counts with every state found in the folder groupings.
 * It then rebuilds LegendRows, Slices and Rows and ends with ApplyPick. ApplyPick dims everything
 * except the picked bucket and refreshes the centre text, the headers and each row's percent and
 * bar width. Pick changes the selection through NextPick. OpenAsync passes a row's node to the
 * OpenFolder callback, one call at a time. Brushes and geometries are frozen once they are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.StatusOverview
{
  public sealed class StatusOverview_VM : Base_VM
  {
    /// <summary>
    /// Set by the owner of this view model. While it is null, OpenAsync does nothing.
    /// </summary>
    public Func<PivotNode_VM, Task> OpenFolder { get; set; }

    public ObservableCollection<StatusLegendRow_VM> LegendRows { get; } = new ObservableCollection<StatusLegendRow_VM>();
    public ObservableCollection<DonutSlice_VM> Slices { get; } = new ObservableCollection<DonutSlice_VM>();
    public ObservableCollection<StatusFolderRow_VM> Rows { get; } = new ObservableCollection<StatusFolderRow_VM>();

    public string TotalText { get; private set; } = "";
    public string CentreValue { get; private set; } = "";
    public string CentreLabel { get; private set; } = "";
    public string GroupHeader { get; private set; } = "";
    public string BarHeader { get; private set; } = "";
    public string PercentHeader { get; private set; } = "";

    public bool HasRows => Rows.Count > 0;

    /// <summary>
    /// Holds one entry per bucket index, in display order. Legend positions, slice positions and
    /// every row's segments are all read against this list.
    /// </summary>
    List<ActivityStateForAppScope> _states = new List<ActivityStateForAppScope>();
    /// <summary>
    /// _picked is the selected bucket index, or null when nothing is selected. _done is whatever
    /// DoneBucketIndex returns for the buckets.
    /// </summary>
    int? _picked, _done;
    string _doneName;
    bool _opening;

    public void Load(List<ActivityStateForAppScope> scopeCounts, List<ActivityStateForAppScope> buckets,
                     IReadOnlyList<PivotNode_VM> folders, string levelCaption)
    {
      // grouped[i] belongs to folders[i]. A null StateCount or a null bucket list becomes an empty
      // list.
      var grouped = folders.Select(f => PivotNode_VM.GetGroupedStateCounts(f.StateCount ?? new List<int>(), buckets ?? new List<ActivityStateForAppScope>())).ToList();
      // Scope counts come first in the Concat, so GroupBy followed by First keeps their real
      // counts. A state seen only in the folder groupings is added with a count of 0. For example,
      // scope index 2 with 5 items plus folder-only index 7 gives entries 2 (5) and 7 (0).
      _states = PivotDashboardOrder.ByBucketIndex((scopeCounts ?? new List<ActivityStateForAppScope>()).Concat(grouped.SelectMany(g => g).Select(g => new ActivityStateForAppScope(g) { itemCount = 0 })).GroupBy(s => s.index).Select(g => g.First()));
      _done = StatusBreakdownRules.DoneBucketIndex(buckets);
      _doneName = buckets?.FirstOrDefault(b => b.index == _done)?.short_name;
      // A reload drops the selection when the picked bucket is gone or now has no items.
      if (_picked.HasValue && !_states.Any(s => s.index == _picked && s.itemCount > 0)) _picked = null;

      var legend = _states.Select(s => s.itemCount).ToList();
      var percents = StatusBreakdownRules.LegendPercents(legend);
      LegendRows.Clear();
      // percents is read with the same index as _states. The Position passed here starts at 1.
      for (var i = 0; i < _states.Count; i++)
        LegendRows.Add(new StatusLegendRow_VM(i + 1, _states[i], BrushFor(_states[i]), percents[i]));

      TotalText = StatusBreakdownRules.Count(legend.Sum());
      Slices.Clear();
      foreach (var s in StatusBreakdownRules.DonutSlices(legend))
      {
        // s.Position is an index into _states, which ties each slice back to its state.
        var state = _states[s.Position];
        Slices.Add(new DonutSlice_VM(state.index, DonutSlice_VM.Ring(s.StartDegrees, s.SweepDegrees), BrushFor(state), StatusBreakdownRules.SegmentToolTip(state.short_name, state.itemCount)));
      }

      Rows.Clear();
      var largest = 0;
      var all = new List<StatusFolderRow_VM>();
      for (var i = 0; i < folders.Count; i++)
      {
        // Every folder gets one segment per state, in _states order, with a count of 0 where it
        // lacks that state. This keeps all rows' segments lined up with the legend.
        var segments = _states.Select(s => new StatusSegment_VM(s.index, grouped[i].FirstOrDefault(g => g.index == s.index)?.itemCount ?? 0, BrushFor(s), s.short_name)).ToList();
        var row = new StatusFolderRow_VM(i + 1, folders[i], segments);
        if (row.Total > largest) largest = row.Total;
        all.Add(row);
      }
      // Largest can only be known once every row is built. For example, totals of 10 and 40 give
      // each row a Largest of 40, which Apply then uses for BarFraction.
      foreach (var row in all) { row.Largest = largest; Rows.Add(row); }

      GroupHeader = StatusBreakdownRules.GroupHeader(levelCaption);
      // Runs after the rows exist, because it sets their dimming and bar widths.
      ApplyPick();
      RaisePropertyChanged(nameof(TotalText));
      RaisePropertyChanged(nameof(GroupHeader));
      RaisePropertyChanged(nameof(HasRows));
    }

    public void Pick(int bucketIndex)
    {
      _picked = StatusBreakdownRules.NextPick(_picked, bucketIndex);
      ApplyPick();
    }

    public async Task OpenAsync(StatusFolderRow_VM row)
    {
      // A second call while an open is still running is ignored. The finally block clears the flag
      // even when the callback throws, and the exception still reaches the caller.
      if (_opening || OpenFolder == null) return;
      _opening = true;
      try { await OpenFolder(row.Node); }
      finally { _opening = false; }
    }

    void ApplyPick()
    {
      // Null when nothing is picked or no state has that index.
      var picked = _states.FirstOrDefault(s => s.index == _picked);
      var percentBucket = StatusBreakdownRules.PercentColumnBucket(_picked, _done);

      foreach (var r in LegendRows) r.SetDimmed(StatusBreakdownRules.IsDimmed(_picked, r.BucketIndex));
      foreach (var s in Slices) s.SetDimmed(StatusBreakdownRules.IsDimmed(_picked, s.BucketIndex));
      foreach (var r in Rows) r.Apply(_picked, percentBucket);

      // Passes the total across all states together with the picked state's name and count, which
      // are null and 0 when nothing is picked.
      var centre = StatusBreakdownRules.Centre(_states.Sum(s => s.itemCount), picked?.short_name ?? null, picked?.itemCount ?? 0);
      CentreValue = centre.Item1; CentreLabel = centre.Item2;
      BarHeader = StatusBreakdownRules.BarHeader(picked?.short_name);
      PercentHeader = StatusBreakdownRules.PercentHeader(picked?.short_name, _doneName);
      RaisePropertyChanged(nameof(CentreValue)); RaisePropertyChanged(nameof(CentreLabel));
      RaisePropertyChanged(nameof(BarHeader)); RaisePropertyChanged(nameof(PercentHeader));
    }

    static Brush BrushFor(ActivityStateForAppScope s)
    {
      // Each call builds a new brush. Freezing it makes it read-only.
      var b = new SolidColorBrush(Color.FromRgb(s.colorR, s.colorG, s.colorB));
      b.Freeze();
      return b;
    }
  }

  public sealed class StatusLegendRow_VM : Base_VM
  {
    public StatusLegendRow_VM(int position, ActivityStateForAppScope state, Brush fill, string percent)
    {
      Position = position; BucketIndex = state.index;
      Name = state.short_name;
      Description = state.short_name + ": " + state.long_description;
      CountText = StatusBreakdownRules.Count(state.itemCount);
      PercentText = percent;
      Fill = fill;
    }

    public int Position { get; }
    public int BucketIndex { get; }
    public string Name { get; }
    public string Description { get; }
    public string CountText { get; }
    public string PercentText { get; }
    public Brush Fill { get; }
    public string AutomationId => $"StatusLegendRow_{Position}";
    public double Opacity { get; private set; } = 1;

    /// <summary>
    /// Dimmed legend rows stay at 0.4 opacity, while slices and segments drop to 0.2.
    /// </summary>
    public void SetDimmed(bool dimmed) { Opacity = dimmed ? 0.4 : 1; RaisePropertyChanged(nameof(Opacity)); }
  }

  public sealed class DonutSlice_VM : Base_VM
  {
    public const double Size = 200;
    const double Outer = 100, Inner = 62; // a ring 200px across and 38px thick

    public DonutSlice_VM(int bucketIndex, Geometry data, Brush fill, string toolTip)
    { BucketIndex = bucketIndex; Data = data; Fill = fill; ToolTip = toolTip; }

    public int BucketIndex { get; }
    public Geometry Data { get; }
    public Brush Fill { get; }
    public string ToolTip { get; }
    public double Opacity { get; private set; } = 1;

    public void SetDimmed(bool dimmed) { Opacity = dimmed ? 0.2 : 1; RaisePropertyChanged(nameof(Opacity)); }

    // Never exactly 360d, an arc's endpoints are one point and it draws nothing at that sweep.
    public static Geometry Ring(double start, double sweep)
    {
      // The centre is (100,100), matching the 200px Size.
      var c = new Point(Outer, Outer);
      Geometry g;
      if (sweep >= 359.99)
      {
        // An even-odd fill of two concentric circles paints only the band between radius 62 and
        // radius 100.
        var whole = new GeometryGroup { FillRule = FillRule.EvenOdd };
        whole.Children.Add(new EllipseGeometry(c, Outer, Outer));
        whole.Children.Add(new EllipseGeometry(c, Inner, Inner));
        g = whole;
      }
      else
      {
        // The large-arc flag is needed past 180 degrees, or the shorter arc between the same
        // endpoints would be drawn.
        var big = sweep > 180;
        // The path runs clockwise along the outer arc, then inward along a line, then
        // counterclockwise along the inner arc back to the start, and closes there.
        var f = new PathFigure { StartPoint = At(c, Outer, start), IsClosed = true };
        f.Segments.Add(new ArcSegment(At(c, Outer, start + sweep), new Size(Outer, Outer), 0, big, SweepDirection.Clockwise, true));
        f.Segments.Add(new LineSegment(At(c, Inner, start + sweep), true));
        f.Segments.Add(new ArcSegment(At(c, Inner, start), new Size(Inner, Inner), 0, big, SweepDirection.Counterclockwise, true));
        g = new PathGeometry(new[] { f });
      }
      g.Freeze();
      return g;
    }

    static Point At(Point c, double r, double degrees)
    {
      // 0 degrees points straight up and angles grow clockwise, because Y grows downward. For
      // example, 90 degrees at r=100 gives (200,100).
      var a = degrees * Math.PI / 180;
      return new Point(c.X + r * Math.Sin(a), c.Y - r * Math.Cos(a));
    }
  }

  public sealed class StatusSegment_VM : Base_VM
  {
    public StatusSegment_VM(int bucketIndex, int count, Brush fill, string state)
    { BucketIndex = bucketIndex; Count = count; Fill = fill; ToolTip = StatusBreakdownRules.SegmentToolTip(state, count); }

    public int BucketIndex { get; }
    public int Count { get; }
    public double Weight => Count;
    public Brush Fill { get; }
    public string ToolTip { get; }
    public double Opacity { get; private set; } = 1;

    public void SetDimmed(bool dimmed) { Opacity = dimmed ? 0.2 : 1; RaisePropertyChanged(nameof(Opacity)); }
  }

  public sealed class StatusFolderRow_VM : Base_VM
  {
    public StatusFolderRow_VM(int position, PivotNode_VM node, List<StatusSegment_VM> segments)
    {
      Position = position; Node = node; Name = node.Description; Segments = segments;
      // Total is the sum of every segment's count, so it includes all states.
      Total = segments.Sum(s => s.Count);
      CountText = StatusBreakdownRules.Count(Total);
    }

    public int Position { get; }
    public PivotNode_VM Node { get; }
    public string Name { get; }
    public List<StatusSegment_VM> Segments { get; }
    public int Total { get; }
    public string CountText { get; }
    internal int Largest { get; set; } // the biggest Total of the group, its bar is that fraction wide
    public double BarMinWidth { get; private set; }

    public string ToolTip => "Open " + Name;
    public string AutomationId => $"StatusBreakdownRow_{Position}";

    public string PercentText { get; private set; } = "";
    public GridLength BarWidth { get; private set; } = new GridLength(1, GridUnitType.Star);
    public GridLength RestWidth { get; private set; } = new GridLength(0, GridUnitType.Star);

    internal void Apply(int? picked, int? percentBucket)
    {
      foreach (var s in Segments) s.SetDimmed(StatusBreakdownRules.IsDimmed(picked, s.BucketIndex));
      // The count in the percent bucket, or 0 when no segment has that index.
      var ofPercent = Segments.FirstOrDefault(s => s.BucketIndex == percentBucket)?.Count ?? 0;
      PercentText = percentBucket != null ? StatusBreakdownRules.Percent(ofPercent, Total) : "";
      var fraction = StatusBreakdownRules.BarFraction(Total, Largest);
      // The bar and rest star widths add up to 1, so the bar takes that share of the width. For
      // example, a fraction of 0.25 gives 0.25* and 0.75*.
      BarWidth = new GridLength(fraction, GridUnitType.Star);
      RestWidth = new GridLength(1 - fraction, GridUnitType.Star);
      // A bar with any fraction keeps at least 4px so it stays visible.
      BarMinWidth = fraction > 0 ? 4 : 0;
      RaisePropertyChanged(nameof(PercentText)); RaisePropertyChanged(nameof(BarWidth)); RaisePropertyChanged(nameof(RestWidth)); RaisePropertyChanged(nameof(BarMinWidth));
    }
  }
}
