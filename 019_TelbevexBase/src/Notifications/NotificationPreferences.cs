using System.Collections.Generic;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Response containing a user's notification preferences
    /// </summary>
    public class NotificationPreferencesResponse
    {
        /// <summary>
        /// Starts empty rather than null, so callers can iterate a fresh response without a null
        /// check.
        /// </summary>
        public List<NotificationPreferenceItem> Preferences { get; set; } = new List<NotificationPreferenceItem>();
    }

    /// <summary>
    /// A single notification preference item
    /// </summary>
    public class NotificationPreferenceItem
    {
        /// <summary>
        /// The notification type (ActivityEvent, AccessRequestReceived, etc.)
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// The notification subtype, meaningful only for notification types whose prefs row carries
        /// one (currently just ActivityEvent).
        /// </summary>
        public NotificationSubType NotificationSubType { get; set; }

        /// <summary>
        /// Display name for the UI (e.g., "Activity Events", "Access Request Responses")
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Description for the UI explaining what this notification is for
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The icon to display (Material icon name or similar)
        /// </summary>
        public string IconKind { get; set; }

        /// <summary>
        /// Whether the notification is enabled for this user
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets the canonical list of all notification type definitions with their display info.
        /// </summary>
        public static List<NotificationPreferenceItem> GetAllDefinitions()
        {
            // A new list and new items on every call, so a caller that sets IsEnabled changes only
            // its own copy.
            return new List<NotificationPreferenceItem>
            {
                new NotificationPreferenceItem
                {
                    // These rows leave NotificationSubType at its default value; only the rows in
                    // GetSubTypeDefinitions set it. Every type starts enabled.
                    NotificationType = NotificationType.ActivityEvent,
                    DisplayName = "Activity Events",
                    Description = "Receive notifications for activity events: activities assigned to you and approvals you need to give.",
                    IconKind = "BellRing",
                    IsEnabled = true
                },
                new NotificationPreferenceItem
                {
                    NotificationType = NotificationType.AssignedToExecutionTeam,
                    DisplayName = "Execution Team Assignments",
                    Description = "Receive notifications when activities have been allocated by the project to your team to execute (Team Leaders and Administrators only).",
                    IconKind = "AccountGroup",
                    IsEnabled = true
                },
                new NotificationPreferenceItem
                {
                    NotificationType = NotificationType.AccessRequestReceived,
                    DisplayName = "Access Requests Received",
                    Description = "Receive notifications when someone requests access to your teams or projects.",
                    IconKind = "AccountKey",
                    IsEnabled = true
                },
                new NotificationPreferenceItem
                {
                    NotificationType = NotificationType.AccessRequestResponded,
                    DisplayName = "Access Request Responses",
                    Description = "Receive notifications when your access request has been approved or denied.",
                    IconKind = "AccountCheck",
                    IsEnabled = true
                }
            };
        }

        /// <summary>
        /// Gets the canonical list of per-NotificationSubType preference rows the UI can render.
        /// Currently scoped to ActivityEvent subtypes (Assigned-to-me and Approval Required).
        /// </summary>
        public static List<NotificationPreferenceItem> GetSubTypeDefinitions()
        {
            // Both rows are ActivityEvent; they split that one type by subtype, and the type-level
            // ActivityEvent row stays in GetAllDefinitions.
            return new List<NotificationPreferenceItem>
            {
                new NotificationPreferenceItem
                {
                    // Type and subtype together identify a row, since the two rows share the same
                    // type.
                    NotificationType = NotificationType.ActivityEvent,
                    NotificationSubType = NotificationSubType.ActivityAssigned,
                    DisplayName = "Assigned to me",
                    Description = "An activity is assigned to you.",
                    IconKind = "AccountArrowRight",
                    IsEnabled = true
                },
                new NotificationPreferenceItem
                {
                    NotificationType = NotificationType.ActivityEvent,
                    NotificationSubType = NotificationSubType.ApprovalRequired,
                    DisplayName = "Approvals needed",
                    Description = "An activity is waiting for you to approve or review it.",
                    IconKind = "CheckDecagram",
                    IsEnabled = true
                }
            };
        }
    }
}
