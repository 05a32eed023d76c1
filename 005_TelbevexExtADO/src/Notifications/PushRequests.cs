using Telbevex.Base.Notifications;

namespace Telbevex.Ext.ADO.Notifications
{
    /// <summary>
    /// A device asking to receive push notifications, as PushNotificationService.RegisterDeviceAsync reads it.
    /// </summary>
    public class DeviceRegistrationRequest
    {
        public string DeviceId { get; set; }
        public string DeviceToken { get; set; }
        public DevicePlatform Platform { get; set; }
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Turns one or more notification types on or off for a user (PushNotificationService.UpdateNotificationPreference).
    /// </summary>
    public class NotificationPreferenceUpdateRequest
    {
        public NotificationType NotificationType { get; set; }
        public bool IsEnabled { get; set; }
    }
}
