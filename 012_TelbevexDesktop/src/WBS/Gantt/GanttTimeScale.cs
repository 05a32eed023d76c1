/*
 * Maps dates to horizontal pixel positions for a Gantt chart and builds the two header rows. The
 * origin sits MarginDays before ProjectStart and PixelsPerDay sets the scale. The zoom methods
 * change the scale within its limits and then recompute CurrentZoom. The tick methods read
 * CurrentZoom to choose months and years, or days, weeks and months. Call SetRangeFromSchedule
 * before FitToWindow, so the fit uses the real range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Telbevex.Desktop.WBS.Gantt {
  public class GanttTimeScale {

    // ── constants ──────────────────────────────────────────────────
    public const double MinPixelsPerDay = 0.2;
    public const double MaxPixelsPerDay = 60.0;
    public const double DefaultPixelsPerDay = 8.0;
    public const double MarginDays = 7;

    // ── project range ────────────────────────────────────────────────
    public DateTime ProjectStart { get; set; } = DateTime.Today;
    /// <summary>
    /// With the defaults, a 30-day range plus 7 margin days on each side gives 44 days, which is
    /// 352 px at 8 px/day.
    /// </summary>
    public DateTime ProjectEnd { get; set; } = DateTime.Today.AddDays(30);
    /// <summary>
    /// Every x value is measured from this date, so ProjectStart itself sits at 7 × 8 = 56 px at
    /// the default zoom.
    /// </summary>
    public DateTime OriginDate => ProjectStart.AddDays(-MarginDays);

    // ── zoom ───────────────────────────────────────────────────────
    public double PixelsPerDay { get; set; } = DefaultPixelsPerDay;
    public ZoomLevel CurrentZoom { get; set; } = ZoomLevel.Week;

    // ── computed ───────────────────────────────────────────────────
    public double TotalWidth =>
    Math.Max((ProjectEnd.AddDays(MarginDays) - OriginDate).TotalDays * PixelsPerDay, 100);

    public double DateToX(DateTime date) =>
    (date - OriginDate).TotalDays * PixelsPerDay;

    /// <summary>
    /// Inverse of DateToX; the fractional days keep the time of day.
    /// </summary>
    public DateTime XToDate(double x) {
      double days = x / PixelsPerDay;
      return OriginDate.AddDays(days);
    }

    public double DurationToWidth(DateTime start, DateTime end) =>
    (end - start).TotalDays * PixelsPerDay;

    // ── zoom actions ─────────────────────────────────────────────────
    public void ZoomIn(double factor = 1.3) {
      // From the default 8, one zoom-in gives 10.4 (Week), and four give about 22.8 (Day); the
      // scale stops at 60.
      PixelsPerDay = Math.Min(PixelsPerDay * factor, MaxPixelsPerDay);
      UpdateZoomLevel();
    }

    public void ZoomOut(double factor = 1.3) {
      // From 8, one zoom-out gives about 6.15 (still Week) and two give about 4.73 (Month); the
      // scale stops at 0.2.
      PixelsPerDay = Math.Max(PixelsPerDay / factor, MinPixelsPerDay);
      UpdateZoomLevel();
    }

    /// <summary>Set PixelsPerDay so the whole project fits in viewportWidth pixels.</summary>
    public void FitToWindow(double viewportWidth) {
      if (viewportWidth <= 0) return;
      // Uses the same margin-inclusive span as TotalWidth, so the fitted chart fills the viewport
      // exactly.
      double totalDays = (ProjectEnd.AddDays(MarginDays) - OriginDate).TotalDays;
      if (totalDays <= 0) totalDays = 30;
      // For example, an 880 px viewport over 44 days gives 20 px/day, which selects Day.
      PixelsPerDay = Math.Clamp(viewportWidth / totalDays, MinPixelsPerDay, MaxPixelsPerDay);
      UpdateZoomLevel();
    }

    /// <summary>Set project range from schedule data.</summary>
    public void SetRangeFromSchedule(DateTime? earliestStart, DateTime? latestFinish) {
      // With no dates the range is today to 30 days on; an end on or before the start is also
      // replaced by start plus 30 days.
      ProjectStart = earliestStart ?? DateTime.Today;
      ProjectEnd = latestFinish ?? ProjectStart.AddDays(30);
      if (ProjectEnd <= ProjectStart)
        ProjectEnd = ProjectStart.AddDays(30);
    }

    /// <summary>
    /// Only the zoom methods call this; setting PixelsPerDay directly leaves CurrentZoom as it was.
    /// </summary>
    private void UpdateZoomLevel() {
      CurrentZoom = PixelsPerDay switch {
        >= 20 => ZoomLevel.Day,
        >= 6 => ZoomLevel.Week,
        _ => ZoomLevel.Month,
      };
    }

    // ── header tick generation ───────────────────────────────────────

    /// <summary>Returns top header ticks (month/year labels) for the visible range.</summary>
    public List<(DateTime date, string label, double x, double width)>
    GetTopHeaderTicks(double viewportLeft, double viewportRight) {
      var ticks = new List<(DateTime, string, double, double)>();
      var start = XToDate(viewportLeft).Date;
      // One day is added so the partly visible last day is still covered.
      var end = XToDate(viewportRight).Date.AddDays(1);

      switch (CurrentZoom) {
        case ZoomLevel.Day:
        case ZoomLevel.Week:
          // Top row shows months
          var m = new DateTime(start.Year, start.Month, 1);
          while (m < end) {
            var next = m.AddMonths(1);
            double x1 = DateToX(m), x2 = DateToX(next);
            // Width is the month's length times the scale, for example a 29-day month at 8 px/day
            // is 232 px.
            ticks.Add((m, m.ToString("MMM yyyy"), x1, x2 - x1));
            m = next;
          }
          break;
        case ZoomLevel.Month:
          // Top row shows years
          var y = new DateTime(start.Year, 1, 1);
          while (y < end) {
            var next = y.AddYears(1);
            double x1 = DateToX(y), x2 = DateToX(next);
            ticks.Add((y, y.ToString("yyyy"), x1, x2 - x1));
            y = next;
          }
          break;
      }
      return ticks;
    }

    /// <summary>Returns bottom header ticks (day/week/month numbers).</summary>
    public List<(DateTime date, string label, double x, double width)>
    GetBottomHeaderTicks(double viewportLeft, double viewportRight) {
      var ticks = new List<(DateTime, string, double, double)>();
      var start = XToDate(viewportLeft).Date;
      var end = XToDate(viewportRight).Date.AddDays(1);

      switch (CurrentZoom) {
        case ZoomLevel.Day:
          for (var d = start; d < end; d = d.AddDays(1)) {
            double x = DateToX(d);
            double w = PixelsPerDay;
            ticks.Add((d, d.Day.ToString(), x, w));
          }
          break;
        case ZoomLevel.Week:
          // Monday-based week start
          var weekStart = start.AddDays(-(int)start.DayOfWeek + (int)DayOfWeek.Monday);
          if (weekStart > start) weekStart = weekStart.AddDays(-7);
          while (weekStart < end) {
            var weekEnd = weekStart.AddDays(7);
            double x1 = DateToX(weekStart), x2 = DateToX(weekEnd);
            // The ISO week number is taken from the Monday, so the label follows ISO weeks.
            int weekOfYear = System.Globalization.ISOWeek.GetWeekOfYear(weekStart);
            ticks.Add((weekStart, $"W{weekOfYear}", x1, x2 - x1));
            weekStart = weekEnd;
          }
          break;
        case ZoomLevel.Month:
          var m = new DateTime(start.Year, start.Month, 1);
          while (m < end) {
            var next = m.AddMonths(1);
            double x1 = DateToX(m), x2 = DateToX(next);
            ticks.Add((m, m.ToString("MMM"), x1, x2 - x1));
            m = next;
          }
          break;
      }
      return ticks;
    }
  }
}
