namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

/// <summary>
/// Input record for <see cref="LogAccessTool"/> — pipeline-state-dependent
/// invocation logger. Carries the device/version disclosure.
/// </summary>
/// <param name="DeviceDetails">Free-text device-side description.</param>
/// <param name="VersionInfo">App version string.</param>
/// <param name="ErrorMessage">Captured launch error if the access failed; empty for a clean access.</param>
public sealed record LogAccessInput(
    string DeviceDetails,
    string VersionInfo,
    string ErrorMessage);
