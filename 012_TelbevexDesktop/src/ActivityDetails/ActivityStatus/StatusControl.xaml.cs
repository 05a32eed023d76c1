using Telbevex.UI.Core.ActivityDetails;
using System.Windows;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus;

/// <summary>
/// Activity status card; edits are applied through the view model's Apply... methods only on
/// the explicit button clicks.
/// </summary>
public partial class StatusControl : System.Windows.Controls.UserControl
{
    /// <summary>True when the control and at least one of its cards are visible.</summary>
    public bool HasVisibleCards =>
        Visibility == Visibility.Visible
        && (grpStatus.Visibility == Visibility.Visible
            || grpAdhoc.Visibility == Visibility.Visible
            || grpActualHours.Visibility == Visibility.Visible);

    /// <summary>Raised when the control's or any card's Visibility changes.</summary>
    public event System.EventHandler? CardsChanged;

    /// <summary>True while the Visibility handlers are attached to the control and its cards.</summary>
    bool _watchingCards = true;

    public StatusControl()
    {
        InitializeComponent();
        // VisibilityProperty has no per-instance change event, so a property descriptor watches
        // the control itself and each card.
        var visDescriptor = System.ComponentModel.DependencyPropertyDescriptor
            .FromProperty(System.Windows.UIElement.VisibilityProperty, typeof(System.Windows.UIElement));
        // The handlers are removed on Unloaded and attached again on Loaded, so the descriptor
        // holds the control only while it is loaded.
        foreach (System.Windows.UIElement card in new System.Windows.UIElement[] { this, grpStatus, grpAdhoc, grpActualHours })
            visDescriptor.AddValueChanged(card, OnCardVisibilityChanged);
        Loaded += (s, e) => WatchCards(true);
        Unloaded += (s, e) => WatchCards(false);
        btnApplyCustomDescription.Click += OnBtnApplyCustomDescription_Click;
        btnApplyActualHours.Click += OnBtnApplyActualHours_Click;
        // Both Apply buttons of the Actual Hours card share one handler, so both apply the same
        // fields.
        btnApplyActualHoursLines.Click += OnBtnApplyActualHours_Click;
        btnAddActualHoursRole.Click += OnBtnAddActualHoursRole_Click;
        btnRuleset.Click += OnBtnRuleset_Click;
    }

    void OnCardVisibilityChanged(object? sender, System.EventArgs e) => CardsChanged?.Invoke(this, System.EventArgs.Empty);

    /// <summary>Attach or detach the Visibility handlers of the control and its cards.</summary>
    void WatchCards(bool watch)
    {
        if (watch == _watchingCards) return;
        _watchingCards = watch;
        var visDescriptor = System.ComponentModel.DependencyPropertyDescriptor
            .FromProperty(System.Windows.UIElement.VisibilityProperty, typeof(System.Windows.UIElement));
        foreach (System.Windows.UIElement card in new System.Windows.UIElement[] { this, grpStatus, grpAdhoc, grpActualHours })
        {
            if (watch) visDescriptor.AddValueChanged(card, OnCardVisibilityChanged);
            else visDescriptor.RemoveValueChanged(card, OnCardVisibilityChanged);
        }
        // Changes made while detached were not reported.
        if (watch) OnCardVisibilityChanged(this, System.EventArgs.Empty);
    }

    /// <summary>Add blank role row.</summary>
    async void OnBtnAddActualHoursRole_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The cast throws if DataContext is not a StatusViewModel, and an exception from an async
        // void handler is not caught here.
        await ((StatusViewModel)DataContext).AddActualHoursRoleAsync();
    }

    /// <summary>Apply the Custom Description only on explicit Apply click.</summary>
    async void OnBtnApplyCustomDescription_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        await ((StatusViewModel)DataContext).ApplyCustomDescription();
    }

    /// <summary>
    /// Apply the Actual Hours fields on explicit click; both Apply buttons of the grpActualHours
    /// card route here.
    /// </summary>
    async void OnBtnApplyActualHours_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        await ((StatusViewModel)DataContext).ApplyActualHours();
    }

    /// <summary>Open the RuleSet editor.</summary>
    async void OnBtnRuleset_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        await ((StatusViewModel)DataContext).OpenRulesetEditorAsync();
    }
}
