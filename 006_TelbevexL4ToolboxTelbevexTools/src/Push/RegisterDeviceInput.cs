/*
 * Input and result records for push device registration; Platform is a bare int, and DeviceId and
 * DeviceName are optional.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Push;

public sealed record RegisterDeviceInput(
    string DeviceToken,
    int    Platform,
    string? DeviceId,
    string? DeviceName);

public sealed record DeviceRegistrationResult(
    bool    Success,
    string? NotificationHubRegistrationId,
    string? ErrorMessage);
