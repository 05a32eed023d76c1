using System.Globalization;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.UI.Core.Features;
using Xunit;

namespace Telbevex.Tests.UICore;

/// <summary>The view models' rules that run without WPF.</summary>
public class ViewModelRulesTests
{
    [Fact]
    public void Busy_status_disables_while_busy_and_switches_between_indeterminate_and_counted_progress()
    {
        var vm = new BusyViewModelBase { IsEnabled = true };

        vm.Update_Busy_Status(true, "Saving");
        Assert.Equal((true, false, true, true, "Saving"), (vm.IsBusy, vm.IsEnabled, vm.IsProgressVisible, vm.ProgressIsIndeterminate, vm.ProgressCaption));

        vm.Update_Busy_Status(true, "Clearing 3/10", 3, 10);
        Assert.Equal((false, 3, 10), (vm.ProgressIsIndeterminate, vm.ProgressIncrementalValue, vm.ProgressIncrementalMaximum));

        vm.Update_Busy_Status(false, null);
        Assert.Equal((false, true, false, "Clearing 3/10"), (vm.IsBusy, vm.IsEnabled, vm.IsProgressVisible, vm.ProgressCaption));
    }

    [Theory]
    [InlineData(EvTechnique.ZeroHundred, ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL, "0 h", "0 / 100")]
    [InlineData(EvTechnique.ZeroHundred, ActivityInstance.State.PC_Accepted, "247.5 h", "0 / 100")]
    [InlineData(EvTechnique.FiftyFifty, ActivityInstance.State.TL_AssignedTo_TM, "123.75 h", "50 / 50")]
    [InlineData(EvTechnique.PercentComplete, ActivityInstance.State.TM_DoneAndAwaitingCheckBy_TL, "148.5 h", "% Complete")]
    [InlineData(EvTechnique.LOE, ActivityInstance.State.PC_Created, "247.5 h", "Level of effort")]
    [InlineData(EvTechnique.Unset, ActivityInstance.State.PC_Accepted, "247.5 h", "0 / 100")]
    public void Evms_card_earns_the_sample_plan_by_technique_and_sign_off_state(EvTechnique technique, ActivityInstance.State state, string ev, string label)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var vm = new ActivityEvmsViewModel(null!);

        vm.ShowSample(100, technique, state);

        // The sample plans 1.5 × 120 = 180 h and 120 / (32 / 18) = 67.5 h.
        Assert.Equal(("247.5 h", ev, "100 h", label), (vm.PvHoursDisplay, vm.EvHoursDisplay, vm.AcHoursDisplay, vm.TechniqueDisplay));
        Assert.False(vm.IsEditable);
    }

    [Fact]
    public void Evms_card_indices_follow_earned_over_actual_and_planned()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var vm = new ActivityEvmsViewModel(null!);

        vm.ShowSample(99, EvTechnique.FiftyFifty, ActivityInstance.State.TL_AssignedTo_TM);

        Assert.Equal(("1.25", "0.50", "Success", "Error"), (vm.CpiDisplay, vm.SpiDisplay, vm.CpiStatusKey, vm.SpiStatusKey));
        Assert.Equal("198 h", vm.EacDisplay);
        Assert.Equal("-123.75 h", vm.SvDisplay);
    }

    sealed class Flags : IFeatureFlags
    {
        public readonly HashSet<AppFeature> On = new();
        public bool IsEnabled(AppFeature feature) => On.Contains(feature);
        public bool IsUserEnabled(AppFeature feature) => On.Contains(feature);
        public void SetUserEnabled(AppFeature feature, bool enabled) { if (enabled) On.Add(feature); else On.Remove(feature); }
        public void ResetToDefaults() => On.Clear();
    }

    [Fact]
    public void Feature_gate_uses_the_release_defaults_for_every_feature_until_a_provider_is_installed()
    {
        foreach (AppFeature f in Enum.GetValues<AppFeature>())
            Assert.Equal(AppFeatureCatalog.DefaultFor(f), new ReleaseDefaultFeatureFlags().IsEnabled(f));

        var flags = new Flags();
        FeatureGate.Install(flags);
        flags.SetUserEnabled(AppFeature.ActualHours, true);

        Assert.True(FeatureGate.IsEnabled(AppFeature.ActualHours));
        Assert.True(FeatureGate.IsDisabled(AppFeature.Evms));
        Assert.Equal(Enum.GetValues<AppFeature>().Length, AppFeatureCatalog.All.Select(i => i.Feature).Distinct().Count());
    }
}
