/*
 * Turns a weekly EVMS time series into two charts: a cumulative-dollar S-curve with planned,
 * actual and earned lines plus sign-off markers, and a CPI/SPI ratio trend. Load is the single
 * entry point. It builds fresh series collections and axis arrays and assigns them through the
 * properties, which raise change notifications so the bound charts redraw. Both charts plot points
 * by their position in the series, and WeekAxis maps each x index back to that point's week start.
 */
using System.Collections.ObjectModel;
using Telbevex.Base.Business.Evms;
using Telbevex.UI.Core.Dashboard;
using Telbevex.WpfInterop;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Telbevex.Desktop.Dashboard.Evms;

public class EvmsScurveChart_VM : Base_VM
{
    private static readonly SKColor BcwsColor = new SKColor( 42, 120, 214 );
    private static readonly SKColor BcwpColor = new SKColor( 27, 175, 122 );
    private static readonly SKColor AcwpColor = new SKColor( 235, 104, 52 );
    private static readonly SKColor AxisColor = SKColors.DimGray;

    private ObservableCollection<ISeries> _scurveSeries = new ObservableCollection<ISeries>();
    public ObservableCollection<ISeries> ScurveSeries
        {
        get => _scurveSeries;
        set { _scurveSeries = value; RaisePropertyChanged( "ScurveSeries" ); }
        }

    private Axis[] _scurveXAxes = Array.Empty<Axis>();
    public Axis[] ScurveXAxes
        {
        get => _scurveXAxes;
        set { _scurveXAxes = value; RaisePropertyChanged( "ScurveXAxes" ); }
        }

    private Axis[] _scurveYAxes = Array.Empty<Axis>();
    public Axis[] ScurveYAxes
        {
        get => _scurveYAxes;
        set { _scurveYAxes = value; RaisePropertyChanged( "ScurveYAxes" ); }
        }

    private ObservableCollection<ISeries> _trendSeries = new ObservableCollection<ISeries>();
    public ObservableCollection<ISeries> TrendSeries
        {
        get => _trendSeries;
        set { _trendSeries = value; RaisePropertyChanged( "TrendSeries" ); }
        }

    private Axis[] _trendXAxes = Array.Empty<Axis>();
    public Axis[] TrendXAxes
        {
        get => _trendXAxes;
        set { _trendXAxes = value; RaisePropertyChanged( "TrendXAxes" ); }
        }

    private Axis[] _trendYAxes = Array.Empty<Axis>();
    public Axis[] TrendYAxes
        {
        get => _trendYAxes;
        set { _trendYAxes = value; RaisePropertyChanged( "TrendYAxes" ); }
        }

    public void Load( EvmsTimeSeries series, IReadOnlyList<EvmsMarker_VM> markers )
        {
        // Null or empty input clears both series collections, but the axis arrays keep whatever
        // Load last assigned.
        if ( series is null || series.Points.Count == 0 )
            {
            ScurveSeries = new ObservableCollection<ISeries>();
            TrendSeries = new ObservableCollection<ISeries>();
            return;
            }

        var points = series.Points;
        // Index i in weeks matches index i in points, so line x values, week axis labels and
        // marker lookups all share one positional scale.
        var weeks = points.Select( p => p.WeekStart ).ToArray();

        // -- S-curve series (cumulative dollars) --
        ObservableCollection<ISeries> scurve = new ObservableCollection<ISeries>
            {
            BuildLine( "Planned (BCWS)", points.Select( p => p.BcwsDollars ), BcwsColor ),
            BuildLine( "Actual (ACWP)", points.Select( p => p.AcwpDollars ), AcwpColor ),
            BuildLine( "Earned (BCWP) — audited", points.Select( p => p.BcwpDollars ), BcwpColor, thickness: 2.5f )
            };

        // sign-off event markers, sitting on the earned-value line they belong to.
        List<ObservablePoint> markerPoints = new List<ObservablePoint>();
        foreach ( EvmsMarker_VM kv in markers )
            {
            // The sign-off time is reduced to its week via WeekOf and matched by exact equality
            // against WeekStart. A marker whose week is outside the series is dropped.
            DateOnly week = EvmsTimePhasing.WeekOf( DateOnly.FromDateTime( kv.SignedAt ) );
            int idx = Array.IndexOf( weeks, week );
            if ( idx >= 0 )
                {
                // Its y value is that week's cumulative BCWP, so the dot lands on the earned-value
                // line.
                markerPoints.Add( new ObservablePoint( idx, points[ idx ].BcwpDollars ) );
                }
            }

        // The scatter series is added only when at least one marker matched a week.
        if ( markerPoints.Count > 0 )
            {
            scurve.Add( new ScatterSeries<ObservablePoint>
                {
                Name = "sign-off event",
                Values = markerPoints,
                GeometrySize = 10,
                Fill = new SolidColorPaint( BcwpColor ),
                Stroke = new SolidColorPaint( SKColors.White ) { StrokeThickness = 2 }
                } );
            }

        // Replacing whole collections, instead of mutating the bound ones, raises one notification
        // per property.
        ScurveSeries = scurve;
        ScurveXAxes = new[] { WeekAxis( weeks ) };
        ScurveYAxes = new[]
            {
            new Axis
                {
                // C0 formats whole-currency labels in the current culture; for example, 1234567.4
                // becomes "$1,234,567" under en-US.
                Labeler = v => v.ToString( "C0" ),
                LabelsPaint = new SolidColorPaint( AxisColor ),
                MinLimit = 0
                }
            };

        // -- trend series (CPI / SPI ratios) --
        ObservableCollection<ISeries> trend = new ObservableCollection<ISeries>
            {
            new LineSeries<double?>
                {
                // The nullable values let a week without a ratio stay null rather than be plotted
                // as zero.
                Name = "CPI",
                Values = points.Select( p => p.Cpi ).ToList(),
                Stroke = new SolidColorPaint( BcwsColor ) { StrokeThickness = 2 },
                Fill = null,
                GeometryFill = null,
                GeometryStroke = null,
                LineSmoothness = 0
                },
            new LineSeries<double?>
                {
                Name = "SPI",
                Values = points.Select( p => p.Spi ).ToList(),
                Stroke = new SolidColorPaint( AcwpColor ) { StrokeThickness = 2 },
                Fill = null,
                GeometryFill = null,
                GeometryStroke = null,
                LineSmoothness = 0
                }
            };
        TrendSeries = trend;
        TrendXAxes = new[] { WeekAxis( weeks ) };
        TrendYAxes = new[]
            {
            new Axis
                {
                // Ratios are shown with two decimals; for example, 0.9537 becomes "0.95".
                Labeler = v => v.ToString( "0.00" ),
                LabelsPaint = new SolidColorPaint( AxisColor )
                }
            };
        }

    /// <summary>
    /// Each call returns a new Axis over the shared weeks array, which Load requests once for each
    /// chart.
    /// </summary>
    private static Axis WeekAxis( DateOnly[] weeks )
        {
        return new Axis
            {
            Labeler = value =>
                {
                // Axis values are point indices, so they are rounded to the nearest week and
                // blanked outside the data; for example, 2.4 becomes index 2 and -1 gives "".
                int i = (int)Math.Round( value );
                return i < 0 || i >= weeks.Length ? "" : weeks[ i ].ToString( "d MMM" );
                },
            LabelsRotation = 45,
            LabelsPaint = new SolidColorPaint( AxisColor )
                {
                SKTypeface = SKTypeface.FromFamilyName( "Segoe UI", SKFontStyle.Normal )
                },
            TextSize = 10,
            MinStep = 1
            };
        }

    /// <summary>
    /// Draws a straight, unfilled line with no point geometry, in the given color and thickness.
    /// ToList evaluates the lazy Select once when the series is built.
    /// </summary>
    internal static LineSeries<double> BuildLine( string name, IEnumerable<double> values, SKColor color, float thickness = 2f )
        {
        return new LineSeries<double>
            {
            Name = name,
            Values = values.ToList(),
            Stroke = new SolidColorPaint( color ) { StrokeThickness = thickness },
            Fill = null,
            GeometryFill = null,
            GeometryStroke = null,
            LineSmoothness = 0
            };
        }
    }
