namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// What a parked notification tap turns into once the user's teams are known. A plain value,
    /// decided by <see cref="PendingNotificationRules.Resolve"/>.
    /// </summary>
    public sealed record PendingNotificationDecision(PendingNotificationAction Action, int ProjectId, int TeamId, string Reason)
    {
        /// <summary>Nothing to resume.</summary>
        public static PendingNotificationDecision Drop(string reason)
        {
            // A dropped decision carries project and team 0, so callers should look at Action
            // before reading the ids.
            return new PendingNotificationDecision(PendingNotificationAction.Drop, 0, 0, reason);
        }
    }
}
