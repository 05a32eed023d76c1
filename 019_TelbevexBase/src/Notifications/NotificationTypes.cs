using System;

namespace Telbevex.Base.Notifications;

/// <summary>
/// Access-request response action.
/// </summary>
public enum AccessRequestAnswerKind {
   /// <summary>
   /// DenyAndBlock is a separate member from Deny, not a combination of flags.
   /// </summary>
   Approve,
   Deny,
   DenyAndBlock,
}

/// <summary>
/// Device platform. The numbers are the server's platform values.
/// </summary>
public enum DevicePlatform : int {
   /// <summary>
   /// These values are sent to the server, so they must stay unchanged.
   /// </summary>
   Android = 1,
   iOS = 2,
}

/// <summary>
/// <see cref="NotificationType"/>'s companion — a subtype is meaningful only
/// within its type.
/// </summary>
[Flags]
public enum NotificationSubType {
   /// <summary>
   /// All is 15, the OR of the four event bits 1, 2, 4 and 8.
   /// </summary>
   None = 0,
   ActivityAssigned = 1,
   ActivityStatusChanged = 2,
   CommentAdded = 4,
   ApprovalRequired = 8,
   /// <summary>
   /// Configured (128) lies outside All, so testing for All never includes it.
   /// </summary>
   All = 15,
   Configured = 128,
}

/// <summary>
/// The notification types a user can independently turn on/off.
/// </summary>
[Flags]
public enum NotificationType {
   /// <summary>No notifications.</summary>
   None = 0,

   /// <summary>An activity event notification.</summary>
   ActivityEvent = 1,

   /// <summary>Assignment to an execution team.</summary>
   AssignedToExecutionTeam = 2,
   /// <summary>
   /// Powers of two so the types combine as flags. All (15) is the OR of bits 1 through 8.
   /// </summary>
   AccessRequestReceived = 4,
   AccessRequestResponded = 8,

   /// <summary>Every notification type except <c>Configured</c>.</summary>
   All = 15,
   /// <summary>Not a notification type itself — marks that the user has configured where to receive notifications.</summary>
   Configured = 128,
}

/// <summary>
/// What to do with a pending notification.
/// </summary>
public enum PendingNotificationAction {
   /// <summary>
   /// Explicit numbers starting at 0, so Drop is the default value.
   /// </summary>
   Drop = 0,
   Dispatch = 1,
   OpenTeamThenDispatch = 2,
}

/// <summary>
/// Push registration cleanup step.
/// </summary>
public enum PushCleanupStep {
   /// <summary>
   /// Explicit numbers from 0, so NoSession is the default value.
   /// </summary>
   NoSession = 0,
   AlreadySignedOut = 1,
   NothingStored = 2,
   Unregister = 3,
}

/// <summary>
/// Outcome of unregistering from push notifications.
/// </summary>
public enum PushUnregisterOutcome {
   /// <summary>
   /// Unregistered is 0 and therefore the default. The failure outcomes are numbered last.
   /// </summary>
   Unregistered = 0,
   NothingToUnregister = 1,
   SkippedSignedOut = 2,
   Failed = 3,
   TimedOut = 4,
}
