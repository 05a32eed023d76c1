namespace Telbevex.Base.Notifications;

#region Using Directives

using System;
#endregion

/// <summary>
/// An OpenActivityId of zero means there is nothing to open.
/// </summary>
public sealed record ExecutionTeamPopupContent(string Title, string Message, int OpenActivityId)
{
    /// <summary>
    /// True when the notification names a single activity to open.
    /// </summary>
    public bool CanOpenActivity => this.OpenActivityId > 0;
}

/// <summary>
/// Writes the words for the notification a team receives when an
/// activity is assigned to it, in the same pure style as
/// ForegroundPushRules and NotificationPreferenceRules.
/// </summary>
public static class ExecutionTeamPopupText
{
	#region Public Methods

    /// <summary>
	/// Writes a notification's words, and chooses what opening it does.
	/// A title and message that say nothing are replaced with wording
	/// based on the number of activities, and an activity identifier or
	/// count that is not positive is ignored. Only a single activity can
	/// be opened.
	/// </summary>
    public static ExecutionTeamPopupContent Build(string title, string body, int? activityId, int? activityCount)
    {
        int id = activityId is > 0 ? activityId.Value : 0;
        int count = activityCount is > 0 ? activityCount.Value : 0;
        // An identifier with no count counts as one activity, so that one activity can still be
        // opened.
        if (count == 0 && id > 0)
        {
            count = 1;
        }
        // A count above one names no single activity, so nothing opens even when an identifier
        // came with it. For example, id 7 with count 3 opens nothing.
        int openActivityId = id > 0 && count == 1 ? id : 0;
        string messageTitle = !String.IsNullOrWhiteSpace(title) ? title.Trim()
            : count > 1 ? $"{count} activities assigned to your team"
            : "Activity assigned to your team";
        // With no count and no identifier the wording stays plural and points to the Dashboard.
        string messageBody = !String.IsNullOrWhiteSpace(body) ? body.Trim()
            : count > 1 ? $"{count} activities have been assigned to your team. Find them on the Dashboard."
            : count == 1 ? "An activity has been assigned to your team."
            : "Activities have been assigned to your team. Find them on the Dashboard.";
        return new ExecutionTeamPopupContent(messageTitle, messageBody, openActivityId);
    }
	#endregion
}
