using System;
using System.Windows.Media;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.TeamsBreakdown
{
    /// <summary>Display-only helpers for the teams breakdown <i>overview</i> layout: formatting of the percent
    /// labels</summary>
    public static class TeamsOverviewFormat
    {
        /// <summary>
        /// Any non-zero share that rounds to 0 shows as "&lt;1%", so a small slice never reads as
        /// nothing. For example, 1 of 300 gives "&lt;1%", and 1 of 3 gives "33%".
        /// </summary>
        public static string Percent(int part, int total)
        {
            if (total <= 0 || part <= 0)
                return "0%";
            int pct = (int) Math.Round(100.0 * part / total);
            return pct == 0 ? "<1%" : $"{pct}%";
        }

        /// <summary>
        /// Unlike Percent, this returns 0 for a share that rounds down, and it does not clamp a
        /// negative part.
        /// </summary>
        public static int PercentValue(int part, int total)
            => total <= 0 ? 0 : (int) Math.Round(100.0 * part / total);
    }


    /// <summary>One slice of a breakdown bar, carrying the brush it is to be drawn with and its own hover text</summary>
    public sealed class BarSegment_VM
    {
        public string Name          { get; }
        public int    Count         { get; }
        // The slices are sized by count and fill the part of the bar assigned to them, so a slice's width is
        // its share of the bar — named Weight, as it is bound as the column width's proportional weight
        public double Weight        { get => Count; }
        public Brush  Brush         { get; }
        public string PercentDisplay { get; }
        public string ToolTipText    { get; }

        public BarSegment_VM(string name, int count, int total, Brush brush)
        {
            Name  = name;
            Count = count;
            Brush = brush;
            PercentDisplay = TeamsOverviewFormat.Percent(count, total);
            ToolTipText    = $"{name}\n{count:N0} activities · {PercentDisplay}";
        }
    }


    /// <summary>A key figure of the breakdown summary panel: a soft rounded square filled in
    /// its colour (when there is one) behind a big headline number, with an optional usage
    /// meter, below a muted caption</summary>
    public sealed class KpiTile_VM : Base_VM
    {
        /// <summary>How a KPI tile wears the shared panel background: plain, highlighted as a warning,
        /// or highlighted as a danger</summary>
        public enum Stripe { None, Warning, Danger }

        public string Label       { get; init; } = "";
        public string Value       { get; init; } = "";
        public string ValueSuffix { get; init; } = "";
        public string Sub         { get; init; } = "";

        /// <summary>The figure's colour disc, when it has one</summary>
        public Brush Swatch       { get; init; }
        public bool  HasSwatch    => Swatch is not null;

        /// <summary>Which shade of the panel stripe to wear, <see cref="Stripe"/></summary>
        public Stripe  Accent     { get; init; }
        public bool    IsWarning  => Accent == Stripe.Warning;
        public bool    IsDanger   => Accent == Stripe.Danger;

        /// <summary>The usage meter's 0–100 level, when the KPI has one</summary>
        public double? MeterPercent { get; init; }
        public bool    HasMeter     => MeterPercent.HasValue;

        /// <summary>How wide the meter's solid part is, within the 0–100 track it is drawn over</summary>
        public double MeterWidth     => MeterPercent.HasValue ? Math.Clamp(MeterPercent.Value, 0.0, 100.0) : 0.0;
        public double MeterRemainder => 100.0 - MeterWidth;

        public bool CanOpenInSpreadsheet { get; }
        public System.Windows.Input.ICommand OpenSpreadsheetCommand { get; }

        public KpiTile_VM(TeamsBreakdown_VM parent, Func<System.Threading.Tasks.Task> open, bool canOpen)
        {
            // The command's CanExecute follows this flag, so a tile with no open action stays
            // disabled.
            CanOpenInSpreadsheet    = open != null && canOpen;
            OpenSpreadsheetCommand  = new CommandHandler(async () => { if (open != null) await parent.RunOpenAsync(open); },
                                                         () => CanOpenInSpreadsheet);
        }
    }
}
