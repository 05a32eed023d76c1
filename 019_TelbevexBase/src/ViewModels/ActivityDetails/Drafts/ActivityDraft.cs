using System.Collections.Generic;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts
{
    /// <summary>
    /// Identifies a draft: which user, about which project, working on which activity.  A user can have
    /// several drafts — one per activity they may be editing — so the user alone is not a key.
    /// </summary>
    public readonly record struct ActivityDraftKey(int UserTelbevexId, int ProjectId, int ActivityId)
    {
        /// <summary>
        /// All three ids must be positive; a zero or negative part means the key names no real
        /// draft and should not be stored or looked up.
        /// </summary>
        public bool IsValid => UserTelbevexId > 0 && ProjectId > 0 && ActivityId > 0;

        public override string ToString() => $"user {UserTelbevexId} / project {ProjectId} / activity {ActivityId}";
    }

    /// <summary>
    /// One attribute of a draft: its value before editing and the value the user had entered.
    /// </summary>
    public sealed record ActivityDraftField(int AttId, string BaseValue, string DraftValue);

    /// <summary>
    /// A user's saved, unfinished edits to an activity.
    /// </summary>
    public sealed record ActivityDraft(
        ActivityDraftKey Key,
        int TypeId,
        string ActivityName,
        System.DateTime StartedUtc,
        System.DateTime SavedUtc,
        long? ServerLastModifiedTicks,
        IReadOnlyList<ActivityDraftField> Fields)
    {
        /// <summary>
        /// Versions the saved shape of a draft, so stored drafts written under a different shape
        /// can be told apart from current ones.
        /// </summary>
        public const int FormatVersion = 1;
    }
}
