using Telbevex.UI.Core.Features;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Resolves whether an <see cref="AppFeature"/> is enabled, and persists the device-level overrides.
    /// </summary>
    public interface IFeatureFlags
    {
        /// <summary>
        /// Whether the feature is on, resolving the full chain, server included.
        /// </summary>
        bool IsEnabled(AppFeature feature);

        /// <summary>
        /// Client-only resolver (the device user setting, else the compiled default).
        /// </summary>
        bool IsUserEnabled(AppFeature feature);

        /// <summary>Device-level override; persisted.</summary>
        void SetUserEnabled(AppFeature feature, bool enabled);

        /// <summary>Clears all device-level overrides (the "reset to defaults" action).</summary>
        void ResetToDefaults();
    }
}
