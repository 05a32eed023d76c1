using System;
using System.Collections.Generic;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Represents a notification to be sent via push notification.
    /// This is a platform-agnostic payload that gets translated by the platform-specific implementation.
    /// </summary>
    public class PushNotificationPayload
    {
        /// <summary>
        /// The notification type (ActivityEvent, AccessRequestReceived, etc.)
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// The notification subtype (ActivityAssigned, ApprovalRequired)
        /// </summary>
        public NotificationSubType NotificationSubType { get; set; }

        /// <summary>
        /// Notification title/header
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Notification body text
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// The project ID this notification relates to
        /// </summary>
        public int ProjectId { get; set; }

        /// <summary>
        /// The specific activity ID if this notification is about a specific activity (0 if not activity-specific)
        /// </summary>
        public int Activity_id { get; set; }

        /// <summary>
        /// The number of activities this notification covers (used for grouped notifications)
        /// </summary>
        public int ActivityCount { get; set; }

        /// <summary>
        /// The event IDs for activity event notifications
        /// </summary>
        public List<int> UserDrivenEvent_ids { get; set; }

        /// <summary>
        /// The execution team this notification concerns, or null.
        /// </summary>
        public int? TeamTelbevexId { get; set; }

        /// <summary>
        /// The access request relationship this notification concerns, or null.
        /// </summary>
        public int? RelId { get; set; }

        /// <summary>
        /// Additional custom data to pass with the notification (varies by notification type)
        /// </summary>
        public Dictionary<string, string> CustomData { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// When the notification was created
        /// </summary>
        public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Where a tap on this notification should take the user: the access request when one is
        /// named, else the activity when one is named, else the project's dashboard.
        /// </summary>
        public string GetDeepLink()
        {
            // An access request wins over an activity: RelId 7 with Activity_id 12 still links to
            // the access request. A null or non-positive RelId falls through.
            if (RelId.HasValue && RelId.Value > 0)
                return AELink.ForAccessRequest(ProjectId, RelId.Value);

            // Activity_id 0 means the notification is not about one activity, so the project-level
            // link is used.
            if (Activity_id > 0)
                return AELink.ForActivity(ProjectId, Activity_id);

            // The fallback for everything else, including grouped notifications. ProjectId is
            // passed as it is, even when it is 0.
            return AELink.ForDashboard(ProjectId);
        }
    }

    /// <summary>
    /// Result of sending a push notification
    /// </summary>
    public class PushNotificationResult
    {
        /// <summary>
        /// Whether the notification was sent successfully
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Number of devices the notification was sent to
        /// </summary>
        public int DeviceCount { get; set; }

        /// <summary>
        /// Error message if the send failed
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Platform-specific tracking ID (e.g., Firebase message ID)
        /// </summary>
        public string TrackingId { get; set; }

        /// <summary>
        /// Additional diagnostic information
        /// </summary>
        public string DiagnosticInfo { get; set; }

        /// <summary>
        /// Device tokens the provider rejected as invalid.
        /// </summary>
        public int InvalidHandleCount { get; set; }
    }
}
