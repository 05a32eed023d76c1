using Telbevex.Base.Objects;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Features;
using static Telbevex.Base.Objects.Project;

namespace Telbevex.Desktop.Interop;

/// <summary>
/// Desktop implementation of the unified feature-flag service.
/// <see cref="IFeatureFlags.IsEnabled"/> is true when the user's Settings-stored toggle
/// (or the catalog default) is on, or when the active project's SpecialProject* flags force
/// the feature on.
/// User toggles persist as a semicolon-separated "FeatureName=1|0" string in
/// <c>Properties.Settings.Default.EnabledFeatures</c>; unknown names are dropped on
/// load so a future enum rename doesn't strand stale entries.
/// </summary>
internal sealed class DesktopFeatureFlags : IFeatureFlags
{
    /// <summary>
    /// Project-scoped flags the desktop maps onto its consumers. A feature listed here is
    /// also forced on when the named <see cref="SpecialProjectFlags"/> bit is set on the
    /// active project.
    /// </summary>
    static readonly Dictionary<AppFeature, SpecialProjectFlags> ProjectDrivenFeatures = new()
    {
        { AppFeature.ResourceRoles,                SpecialProjectFlags.IsEvmsEnabled },
        { AppFeature.Evms,                         SpecialProjectFlags.IsEvmsEnabled },
        { AppFeature.ActualHours,                  SpecialProjectFlags.IsEvmsEnabled },
        { AppFeature.EarnedValue,                  SpecialProjectFlags.IsEvmsEnabled },
        { AppFeature.WbsScheduling,                SpecialProjectFlags.IsWbsSchedulingEnabled },
        { AppFeature.Operations,                   SpecialProjectFlags.IsOpsAndMaintenanceProject },
        { AppFeature.ModelWindow,                  SpecialProjectFlags.Is3DModelEnabled }
    };

    readonly Dictionary<AppFeature, bool> _userToggles = new();

    public DesktopFeatureFlags()
    {
        Load();
    }

    /// <summary>
    /// A project flag can force a feature on even when the user has switched it off; the user
    /// toggle can never force it off.
    /// </summary>
    public bool IsEnabled(AppFeature feature)
    {
        // On if the user has it on, or if the project forces it on.
        return IsUserEnabled(feature) || IsForcedOnByProject(feature);
    }

    public bool IsUserEnabled(AppFeature feature)
    {
        // Features with no stored toggle fall back to the catalog default, so ResetToDefaults only
        // needs to clear the map.
        return _userToggles.TryGetValue(feature, out var value) ? value : AppFeatureCatalog.DefaultFor(feature);
    }

    public void SetUserEnabled(AppFeature feature, bool enabled)
    {
        _userToggles[feature] = enabled;
        // Every change writes the settings to disk at once.
        Save();
    }

    public void ResetToDefaults()
    {
        _userToggles.Clear();
        Save();
    }

    public static bool IsForcedOnByProject(AppFeature feature)
    {
        if (!ProjectDrivenFeatures.TryGetValue(feature, out var projectFlag))
            return false;

        // Active project = the one the operator opened or the one carried by the
        // currently bound scope.
        Project? project = AppScopeContainer.Opening?.captu?.project ?? App.CurrentScopeContainer?.cap?.project;

        if (project == null)
            return false;

        // The SpecialProjectFlags bits are stored in the project's C field.
        var flags = (SpecialProjectFlags)project.C;

        // One project bit may turn on more than one feature (IsEvmsEnabled turns on four).
        return flags.HasFlag(projectFlag);
    }

    void Load()
    {
        _userToggles.Clear();

        var raw = Properties.Settings.Default.EnabledFeatures;

        if (string.IsNullOrWhiteSpace(raw))
            return;

        foreach (var pair in raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var kv = pair.Split('=', 2);

            // Entries without an "=" are skipped. Any value other than exactly "1", such as
            // "true", loads as off.
            if (kv.Length != 2) continue;

            if (Enum.TryParse<AppFeature>(kv[0], ignoreCase: true, out var feature)
                && Enum.IsDefined(typeof(AppFeature), feature))
            {
                // If a name appears more than once, the last entry wins.
                _userToggles[feature] = kv[1] == "1";
            }
        }
    }

    void Save()
    {
        // Enum names are written here, which are the same names Load parses back.
        var raw = string.Join(";", _userToggles.Select(kv => $"{kv.Key}={(kv.Value ? "1" : "0")}"));

        Properties.Settings.Default.EnabledFeatures = raw;
        Properties.Settings.Default.Save();
    }
}
