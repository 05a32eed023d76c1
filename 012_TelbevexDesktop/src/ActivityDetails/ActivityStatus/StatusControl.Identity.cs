using System.Windows;
using Telbevex.UI.Core.ActivityDetails;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus;

/// <summary>
/// Visibility switches for the status card's local rows, so the card can be embedded without
/// its identity block:
///   ShowIdentityRows - Activity Status / Name / Type rows and the status glyph; when hidden the
///     group header reads "Teams" and the Teams label is collapsed;
///   ShowTeamRows - Teams rows; when hidden the group becomes the "Assignment" card, visible
///     only while the view model has detail rows.
/// </summary>
public partial class StatusControl
{
    /// <summary>
    /// Registered default true, so the rows show until a host sets false; the callback runs only on
    /// a value change, so the XAML layout must match the true state.
    /// </summary>
    public static readonly DependencyProperty ShowIdentityRowsProperty =
        DependencyProperty.Register(nameof(ShowIdentityRows), typeof(bool), typeof(StatusControl),
            new PropertyMetadata(true, (d, e) => ((StatusControl)d).ApplyIdentityRows((bool)e.NewValue)));

    public bool ShowIdentityRows
    {
        get => (bool)GetValue(ShowIdentityRowsProperty);
        set => SetValue(ShowIdentityRowsProperty, value);
    }

    /// <summary>
    /// Hiding the identity rows is one-way for the Teams label: its binding is cleared and not
    /// restored when set back to true.
    /// </summary>
    void ApplyIdentityRows(bool show)
    {
        var vis = show ? Visibility.Visible : Visibility.Collapsed;
        rowStatusLabel.Visibility = vis;
        rowStatus.Visibility = vis;
        rowNameLabel.Visibility = vis;
        rowName.Visibility = vis;
        rowTypeLabel.Visibility = vis;
        rowType.Visibility = vis;
        statusGlyph.Visibility = vis;
        grpStatus.Header = show ? "Activity Status" : "Teams";
        if (!show)
        {
            // The binding is cleared before the local set, otherwise the label would keep
            // following its bound source.
            System.Windows.Data.BindingOperations.ClearBinding(rowTeamsLabel, VisibilityProperty);
            rowTeamsLabel.Visibility = Visibility.Collapsed;
        }
    }

    public static readonly DependencyProperty ShowTeamRowsProperty =
        DependencyProperty.Register(nameof(ShowTeamRows), typeof(bool), typeof(StatusControl),
            new PropertyMetadata(true, (d, e) => ((StatusControl)d).ApplyTeamRows((bool)e.NewValue)));

    /// <summary>Shows the Teams rows; when hidden the group turns into the Assignment card.</summary>
    public bool ShowTeamRows
    {
        get => (bool)GetValue(ShowTeamRowsProperty);
        set => SetValue(ShowTeamRowsProperty, value);
    }

    /// <summary>
    /// Order matters when both switches are false: the Assignment header set here overrides the
    /// "Teams" header from ApplyIdentityRows only if this runs later.
    /// </summary>
    void ApplyTeamRows(bool show)
    {
        if (show)
        {
            teamsList.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(StatusViewModel.AreTeamAssignmentsVisible))
            { Converter = (System.Windows.Data.IValueConverter)FindResource("BoolToVis") });
            // Clearing the HasDetailRows binding lets the group show again even with no detail
            // rows.
            System.Windows.Data.BindingOperations.ClearBinding(grpStatus, VisibilityProperty);
            grpStatus.Visibility = Visibility.Visible;
            return;
        }
        System.Windows.Data.BindingOperations.ClearBinding(teamsList, VisibilityProperty);
        teamsList.Visibility = Visibility.Collapsed;
        System.Windows.Data.BindingOperations.ClearBinding(rowTeamsLabel, VisibilityProperty);
        rowTeamsLabel.Visibility = Visibility.Collapsed;
        grpStatus.Header = "Assignment";
        // FallbackValue keeps the Assignment card collapsed until a StatusViewModel DataContext
        // supplies HasDetailRows.
        grpStatus.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(StatusViewModel.HasDetailRows))
        { Converter = (System.Windows.Data.IValueConverter)FindResource("BoolToVis"), FallbackValue = Visibility.Collapsed });
    }
}
