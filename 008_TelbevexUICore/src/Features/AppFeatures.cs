using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.Features;

/// <summary>Display metadata for one <see cref="AppFeature"/>, for Configure Project's panel.</summary>
/// <param name="ProjectDrivenNote">
/// Null for an ordinary feature. Non-null for one a project's own flags force on over this
/// user's setting: the note is the reason shown in the panel, rather than a control a user
/// is invited to operate and find does nothing.
/// </param>
public sealed record AppFeatureInfo(
    AppFeature Feature,
    string Title,
    string Description,
    string Surfaces,
    bool DefaultEnabled,
    string? ProjectDrivenNote = null);

/// <summary>
/// The one place defaults and display metadata for application features live.
/// </summary>
public static class AppFeatureCatalog
{
    /// <summary>Every feature's display metadata, in the order the panel lists them.</summary>
    public static IReadOnlyList<AppFeatureInfo> All { get; } = new List<AppFeatureInfo>
    {
        new(AppFeature.ResourceRoles,
            Title: "Resource Roles",
            Description: "The project's resource-role catalogue — the roles and rates earned value is costed against.",
            Surfaces: "Configure Project -> Resource Roles.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'EVMS enabled', whatever this toggle says."),

        new(AppFeature.Evms,
            Title: "EVMS",
            Description: "Earned Value Management authoring — the earned-value technique on an activity type, and the per-activity planned-value position.",
            Surfaces: "Edit Activity Type -> EVMS tab; Activity Details -> Planned Value tab.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'EVMS enabled', whatever this toggle says."),

        new(AppFeature.ActualHours,
            Title: "Actual Hours",
            Description: "Booking actual labour hours against an activity (the ACWP basis for earned value).",
            Surfaces: "Activity Details -> Details tab -> 'Actual Hours (EVMS)' panel.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'EVMS enabled', whatever this toggle says."),

        new(AppFeature.DependencyMaps,
            Title: "Dependency Maps",
            Description: "Dependency / PERT map authoring and the derived schedule it feeds.",
            Surfaces: "Dashboards -> Dependency Maps tab; Schedule tab -> 'Open in Dependency Maps'; Work Package right-click -> Dependencies.",
            DefaultEnabled: false),

        new(AppFeature.EarnedValue,
            Title: "Earned Value",
            Description: "The Earned Value dashboard — planned vs earned vs actual, S-curve and drill-down.",
            Surfaces: "Dashboards -> Earned Value tab.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'EVMS enabled', whatever this toggle says."),

        new(AppFeature.Operations,
            Title: "Operations",
            Description: "The Operations & Maintenance dashboard — ageing buckets, forecast months and the O&M KPI strip.",
            Surfaces: "Dashboards -> Operations tab.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'Ops & Maintenance Mode', whatever this toggle says."),

        new(AppFeature.WbsScheduling,
            Title: "Schedule",
            Description: "The work-breakdown schedule lens — work-package planned windows and the derived activity dates.",
            Surfaces: "Dashboards -> Schedule tab.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged 'WBS scheduling enabled', whatever this toggle says."),

        new(AppFeature.TempTableDiagnostics,
            Title: "Temp Tables",
            Description: "Developer diagnostics: the temp tables the pipeline is tracking, which every dashboard count and spreadsheet row set is read from.",
            Surfaces: "The 'Temp tables' chip beside Scope and Filter.",
            DefaultEnabled: false),

        new(AppFeature.ModelWindow,
            Title: "3D model",
            Description: "The project's 3D model coloured by signed progress, as a page on the main window's left rail. Uses your Desktop sign-in; no second sign-in.",
            Surfaces: "Left rail -> '3D model' tab.",
            DefaultEnabled: false,
            ProjectDrivenNote: "Always on for a project flagged '3D model enabled', whatever this toggle says."),

        new(AppFeature.ConfigProblems,
            Title: "Platform Health",
            Description: "A warning badge on Activity Types, pivot trees and saved scopes the nightly check found a problem with, and a list of them all. Report only: nothing is blocked or fixed for you.",
            Surfaces: "Activity Types tree, Scopes tree and Pivot Trees list (badge); Configure Project -> Platform Health.",
            DefaultEnabled: false),

        new(AppFeature.RequirementsWorkflow,
            Title: "Requirements workflow",
            Description: "The requirements-workflow (RWF) field on an Activity Type's properties.",
            Surfaces: "Activity Type designer -> Properties.",
            DefaultEnabled: false),
    };

    /// <summary>The metadata for <paramref name="feature"/>. Throws ArgumentOutOfRangeException if the feature is not in the catalogue.</summary>
    public static AppFeatureInfo Get(AppFeature feature)
        => All.FirstOrDefault(f => f.Feature == feature)
           ?? throw new ArgumentOutOfRangeException(nameof(feature), feature, "Feature is not in AppFeatureCatalog.All.");

    /// <summary>The release default for <paramref name="feature"/>.</summary>
    public static bool DefaultFor(AppFeature feature) => Get(feature).DefaultEnabled;
}

/// <summary>
/// The single seam features query for "is this on?", so no file in this codebase
/// performs its own settings lookup for one.
///
/// The provider is Telbevex.UI.Core.Services.FeatureFlags; this static forwarder is what
/// Telbevex.UI.Core.Services installs at construction, and is what keeps FeatureGate free of
/// any reference to the Services namespace (see ARCHITECTURE/law/UI_CORE_ENGINE_SPLIT.md:
/// Telbevex.UI.Core.Services owns Preferences / IPreferences / FeatureFlags).
///
/// Uninstalled (tests, tooling, any other entry point that never runs a Services
/// initializer) it falls back to the release catalogue and never touches a settings store.
/// </summary>
public static class FeatureGate
{
    /// <summary>
    /// Null until Install runs, and IsEnabled then falls back to AppFeatureCatalog.DefaultFor, so
    /// an uninstalled gate never reads a settings store. A later Install replaces the provider
    /// outright. Nothing here synchronises the field, so installing is meant to happen before
    /// features are queried.
    /// </summary>
    private static IFeatureFlags? _flags;

    /// <summary>Installs the provider. Called once, by the Services ModuleInitializer.</summary>
    public static void Install(IFeatureFlags flags) => _flags = flags;

    /// <summary>The installed provider, or null when none is installed (tests, tooling).</summary>
    public static IFeatureFlags? Provider => _flags;

    /// <summary>Whether <paramref name="feature"/> is currently on.</summary>
    public static bool IsEnabled(AppFeature feature) => _flags?.IsEnabled(feature) ?? AppFeatureCatalog.DefaultFor(feature);

    /// <summary>The opposite of <see cref="IsEnabled"/>, for readability at call sites.</summary>
    public static bool IsDisabled(AppFeature feature) => !IsEnabled(feature);
}

/// <summary>
/// The engine's fallback <see cref="IFeatureFlags"/>: every member of
/// <see cref="AppFeatureCatalog.All"/> at its release default, and never reads or writes a
/// settings store. Telbevex.UI.Core.Services installs FeatureFlags over this at construction.
/// </summary>
public sealed class ReleaseDefaultFeatureFlags : IFeatureFlags
{
    /// <inheritdoc />
    public bool IsEnabled(AppFeature feature) => AppFeatureCatalog.DefaultFor(feature);

    /// <inheritdoc />
    public bool IsUserEnabled(AppFeature feature) => AppFeatureCatalog.DefaultFor(feature);

    /// <inheritdoc />
    public void SetUserEnabled(AppFeature feature, bool enabled) { }

    /// <inheritdoc />
    public void ResetToDefaults() { }
}
