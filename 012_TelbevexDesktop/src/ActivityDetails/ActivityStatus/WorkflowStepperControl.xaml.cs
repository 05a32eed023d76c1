namespace Telbevex.Desktop.ActivityDetails.ActivityStatus;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Material.Icons;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.WpfInterop.Icons;

public partial class WorkflowStepperControl
{
    public WorkflowStepperControl()
    {
        InitializeComponent();
    }
}

/// <summary>
/// Outcome of a workflow step from its flags (current step, commit, activate) and its action,
/// status name and book sequence; missing or non-matching values count as false / null.
/// </summary>
public class StepOutcomeConverter : IMultiValueConverter
{
    public object? Convert(object?[] values, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // The binding order is fixed: current step, commit, activate, action, status name, book
        // sequence. A short array or a null value reads as false or null, so this never throws on
        // an unresolved binding.
        bool onCurrentStep = values.Length > 0 && values[0] is bool b0 && b0;
        bool isCommit = values.Length > 1 && values[1] is bool b1 && b1;
        bool isActivate = values.Length > 2 && values[2] is bool b2 && b2;

        // The `as` cast turns non-string values into null, so these must be bound as strings.
        string? action = values.Length > 3 ? values[3] as string : null;
        string? statusName = values.Length > 4 ? values[4] as string : null;
        string? bookSequence = values.Length > 5 ? values[5] as string : null;
        return ActivityHeaderRules.StepOutcome(onCurrentStep, isCommit, isActivate, action, statusName, bookSequence);
    }

    public object?[] ConvertBack(object? value, System.Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        => throw new System.NotSupportedException();
}
