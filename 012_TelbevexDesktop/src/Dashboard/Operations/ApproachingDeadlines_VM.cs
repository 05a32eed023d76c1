/*
 * Turns server aging-bucket rows into display rows and keeps a total of overdue activities. Apply
 * makes two passes: the first sums the counts and finds the largest one, and the second builds one
 * row per server row, with a bar sized relative to that largest count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telbevex.Base.DataResults.Operations;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.Operations
{
  public class AgingBuckets_VM : Base_VM
  {
    private int _totalOverdue;

    public int TotalOverdue
    {
      get => _totalOverdue;
      // HasItems is computed from _totalOverdue, so the setter also raises it.
      set { _totalOverdue = value; RaisePropertyChanged(nameof(TotalOverdue)); RaisePropertyChanged(nameof(HasItems)); }
    }

    public bool HasItems => _totalOverdue > 0;

    public ObservableCollection<AgingBucket_Row_VM> rows { get; } = new ObservableCollection<AgingBucket_Row_VM>();

    public void Apply(List<spOps_AgingBucket_Row> serverRows)
    {
      // Passing null still clears the rows and sets TotalOverdue to 0, so HasItems becomes false.
      rows.Clear();
      var total = 0;
      var maxCount = 0;
      if (serverRows != null)
      {
        foreach (var r in serverRows)
        {
          total += r.ActivityCount;
          if (r.ActivityCount > maxCount) maxCount = r.ActivityCount;
        }
      }
      TotalOverdue = total;

      if (serverRows == null) return;
      foreach (var r in serverRows)
      {
        // BarFraction is the count divided by the largest count, e.g. counts 3, 6, 0 give 0.5, 1
        // and 0. The maxCount check avoids dividing by zero when every count is 0.
        rows.Add(new AgingBucket_Row_VM
        {
          BucketOrder = r.BucketOrder,
          BucketLabel = r.BucketLabel,
          ActivityCount = r.ActivityCount,
          MaxDaysOverdue = r.MaxDaysOverdue,
          BarFraction = maxCount > 0 ? (double)r.ActivityCount / maxCount : 0
        });
      }
    }
  }

  public class AgingBucket_Row_VM : Base_VM
  {
    public int BucketOrder { get; set; }
    /// <summary>
    /// Only counts from 1 to 9999 allow opening in a spreadsheet.
    /// </summary>
    public bool CanOpenInSpreadsheet => _activityCount > 0 && _activityCount < 10000;

    private string _bucketLabel = "";
    public string BucketLabel { get => _bucketLabel; set { _bucketLabel = value; RaisePropertyChanged(nameof(BucketLabel)); } }

    private int _activityCount;
    /// <summary>
    /// CanOpenInSpreadsheet is computed from _activityCount, so it is raised here too.
    /// </summary>
    public int ActivityCount { get => _activityCount; set { _activityCount = value; RaisePropertyChanged(nameof(ActivityCount)); RaisePropertyChanged(nameof(CanOpenInSpreadsheet)); } }

    private int? _maxDaysOverdue;
    public int? MaxDaysOverdue { get => _maxDaysOverdue; set { _maxDaysOverdue = value; RaisePropertyChanged(nameof(MaxDaysOverdue)); RaisePropertyChanged(nameof(MaxDaysOverdueDisplay)); } }

    /// <summary>
    /// A MaxDaysOverdue of 45 with at least one activity shows "max 45d". A null value or a zero
    /// count shows an empty string.
    /// </summary>
    public string MaxDaysOverdueDisplay => _maxDaysOverdue.HasValue && _activityCount > 0 ? $"max {_maxDaysOverdue.Value}d" : "";

    private double _barFraction;
    public double BarFraction { get => _barFraction; set { _barFraction = value; RaisePropertyChanged(nameof(BarFraction)); RaisePropertyChanged(nameof(BarPercent)); } }
    /// <summary>
    /// Rounds to one decimal place, so a fraction of 1/3 shows as 33.3.
    /// </summary>
    public double BarPercent => Math.Round(_barFraction * 100, 1);
  }
}
