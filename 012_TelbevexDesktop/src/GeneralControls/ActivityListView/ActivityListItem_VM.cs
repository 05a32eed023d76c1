/*
 * Builds one display row for an activity instance: the constructor works out a state icon, an
 * alert icon and an overdue icon once, and the other properties compute their text from the held
 * instance each time they are read. The state icon comes from the app scope's activity state for
 * the instance's C value. The alert icon comes from its E value. The overdue icon comes from its
 * due date. The last-modified time is kept separately and only shapes the two LastModified texts.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.GeneralControls.ActivityListView;

public class ActivityListItem_VM
{
    /// <summary>
    /// Name, id, TypePath, DueDate, DueShort and IsOverdue are expression-bodied and read this
    /// instance on every access, so they show its current values rather than a snapshot.
    /// </summary>
    public ActivityInstance _ai { get; set; }
    public UserDrivenEvent? _ude { get; set; }
    /// <summary>
    /// A null or DateTime.MinValue value means no modification time is known, and both LastModified
    /// texts then come out empty.
    /// </summary>
    private DateTime? _DateLastModified;
    public ActivityListItem_VM(ActivityInstance ai, DateTime? dateLastModified, CachedImages ci)
    {
        _ai = ai;
        _DateLastModified = dateLastModified;

        // Create state icon.
        var state = App.CurrentScopeContainer?.GetActivityStateForAppScope(ai.C);
        // When no state comes back, including when App.CurrentScopeContainer is null, IconKind and
        // IconBrush keep their clipboard icon and grey fallback defaults.
        if (state != null)
        {
            var style = state.IconStyle();
            this.IconKind  = style.Kind;

            this.IconBrush = state.StateBrush();
        }

        // Only a positive E shows the alert icon. Zero or a negative value leaves AlertIconVisible
        // false and the alert kind and brush unset. The value is cast to ActivityAlert.InfoFlag,
        // and that alert supplies the RGB colour.
        if (ai.E > 0)
        {
            var alert = new ActivityAlert((ActivityAlert.InfoFlag)ai.E);
            this.AlertIconKind = Telbevex.WpfInterop.Icons.IconCatalog.KindFor(Telbevex.Base.Objects.AppIcon.ReportAlerts);

            var brush = new SolidColorBrush(Color.FromRgb(alert.colorR, alert.colorG, alert.colorB));
            // Freezing makes the brush immutable, so WPF can share it and use it from any thread.
            brush.Freeze();
            this.AlertIconBrush = brush;
            this.AlertIconVisible = true;
        }

        if (ai.DueDate != null)
        {
            // Only the date parts are compared, so an item due today is not yet overdue, while one
            // due yesterday is, whatever its time of day.
            if (ai.DueDate.Value.Date < DateTime.Today)
            {
                this.OverdueIconKind = MaterialIconKind.ClockAlertOutline;
                this.OverdueIconBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                ((SolidColorBrush)this.OverdueIconBrush).Freeze();
                this.OverdueIconVisible = true;
            }
        }

        if (_ude != null)
        {
            LatestComments = _ude.UserComment;
            LatestCommentsVisibility = Visibility.Visible;
        }
        else
        {
            LatestCommentsVisibility = Visibility.Hidden;
        }
    }
    public string Name => _ai.D;
    public string id => _ai.id.ToString();

    public string TypePath => Telbevex.Base.ViewModels.LinkedData.RelatedActivityRules.TypePathLine(_ai?.TypePath, _ai?.D);
    public bool HasTypePath => TypePath != null;

    public MaterialIconKind IconKind { get; set; } = MaterialIconKind.ClipboardText;
    public System.Windows.Media.Brush IconBrush { get; set; } = Telbevex.WpfInterop.Icons.ActivityStateIconExtensions.GreyFallbackBrush();
    public MaterialIconKind AlertIconKind { get; set; }
    public System.Windows.Media.Brush AlertIconBrush { get; set; }
    public bool AlertIconVisible { get; set; } = false;
    public MaterialIconKind OverdueIconKind { get; set; }
    public System.Windows.Media.Brush OverdueIconBrush { get; set; }
    public bool OverdueIconVisible { get; set; } = false;
    /// <summary>
    /// Humanize gives relative wording. LastModifiedExact instead uses the current culture's "g"
    /// pattern, a short date with a short time.
    /// </summary>
    public string LastModified => _DateLastModified == null || _DateLastModified == DateTime.MinValue ? "" : RelativeTime.Humanize(_DateLastModified);
    public string LastModifiedExact => _DateLastModified == null || _DateLastModified == DateTime.MinValue ? "" : $"Last modified {_DateLastModified.Value.ToString("g")}";
    public string DueDate => _ai.DueDate != null ? $"Due: {_ai.DueDate.Value.ToString("d")}" : "";
    public string LatestComments { get; set; }
    public Visibility LatestCommentsVisibility { get; set; }

    /// <summary>
    /// Short due text for the Status-tab list.
    /// </summary>
    public string DueShort => Telbevex.Base.ViewModels.Dashboard.StatusTabLayoutRules.DueText(_ai.DueDate, DateTime.Today);

    /// <summary>
    /// Both DueShort and IsOverdue pass today's date on every read, so their results move on as
    /// days pass without the item being rebuilt.
    /// </summary>
    public bool IsOverdue => Telbevex.Base.ViewModels.Dashboard.StatusTabLayoutRules.IsOverdue(_ai.DueDate, DateTime.Today);
}
