/*
 * Declares the platform notification calls: a plain notification carries a caption and a
 * NotificationCategory, while errors and missing functionality each have their own call.
 */
using System;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Shows user notifications on the platform.
    /// </summary>
    public interface INotificationService
    {
        void Notify(string caption, string content, NotificationCategory category);

        void NotifyError(string content, Exception exception);

        void NotifyFunctionalityMissing();
    }

    public enum NotificationCategory
    {
        Success,
        Info,
        Error,
        FunctionalityMissing
    }
}
