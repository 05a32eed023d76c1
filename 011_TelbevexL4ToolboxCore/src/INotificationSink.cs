namespace Telbevex.L4.Toolbox.Core;

using System;

/// <summary>
/// Single seam for all user-facing notifications. Production impl routes to DropNotification
/// (error / success) on the AE UI; tests inject a fake that records calls and lets busy-gating
/// invariants run without touching AE.
/// </summary>
public interface INotificationSink
{
    /// <summary>
    /// The dispatcher always passes the caption "Error" with the Error category.
    /// </summary>
    void Notify(string caption, string content, NotificationCategory category);
}

/// <summary>
/// The dispatcher only ever uses Error. Success and Info are for callers' own notices.
/// </summary>
public enum NotificationCategory
{
    Success,
    Info,
    Error
}
