using System.Collections.Generic;
using System.Linq;

using Telbevex.Base.CompositeObjects.Tuples;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// What the Submit email dialog decides, pulled out of the view so it can be tested.
    /// One relationship row per team member; a member reached twice contributes one row.
    /// </summary>
    public static class SubmitEmailRules
    {
        /// <summary>
        /// The rows to prefill, one per team member.
        ///
        /// Repeats of a member are dropped, keyed on the member rather than on the pair:
        /// of repeats one row is queued, and Always is preferred over the row already
        /// queued. Disabled rows and rows with no address are dropped.
        /// </summary>
        public static List<Tuple2_UserRel_Email_Parent_User> RowsForSubmit(IEnumerable<Tuple2_UserRel_Email_Parent_User> subs)
        {
            var kept = new List<Tuple2_UserRel_Email_Parent_User>();
            if (subs == null)
            {
                return kept;
            }

            // Maps a member id to that member's index in kept, so a later Always row can replace
            // the queued row in its first position.
            var seen = new Dictionary<int, int>();
            foreach (var row in subs)
            {
                // Rows with no member, a Disabled subscription or a blank address never reach
                // seen. A later valid row for the same member can still be queued.
                if (row?.Item1 == null
                    || row.Item2?.rtC == Rel.Rel_Email_Parent_User.enSubscriptionType.Disabled
                    || string.IsNullOrWhiteSpace(Email(row)))
                {
                    continue;
                }

                // The first valid row for a member fixes that member's position in the list. Later
                // rows can only replace it and never add a second row.
                if (!seen.TryGetValue(row.Item1.id, out var atCount))
                {
                    seen[row.Item1.id] = kept.Count;
                    kept.Add(row);
                }
                else if (IsAlways(row) && !IsAlways(kept[atCount]))
                {
                    kept[atCount] = row;
                }
            }

            return kept;
        }

        public static bool IsAlways(Tuple2_UserRel_Email_Parent_User row) =>
            row?.Item2?.rtC == Rel.Rel_Email_Parent_User.enSubscriptionType.Always;

        /// <summary>
        /// What the box starts as: ticked for Always subscriptions.
        /// </summary>
        public static bool IsPreChecked(Tuple2_UserRel_Email_Parent_User row) => IsAlways(row);

        /// <summary>
        /// A missing relationship counts as Optional, so the reader can toggle it. Always rows are
        /// locked ticked and Disabled rows are locked off.
        /// </summary>
        public static bool IsToggleable(Tuple2_UserRel_Email_Parent_User row)
        {
            var type = row?.Item2?.rtC ?? Rel.Rel_Email_Parent_User.enSubscriptionType.Optional;
            return type != Rel.Rel_Email_Parent_User.enSubscriptionType.Always
                   && type != Rel.Rel_Email_Parent_User.enSubscriptionType.Disabled;
        }

        /// <summary>
        /// Empty rather than null, so Token never contains the text "null".
        /// </summary>
        public static string UserName(Tuple2_UserRel_Email_Parent_User row) => row?.Item1?.D ?? string.Empty;

        /// <summary>
        /// The address this row is for: the person's own email, system data record 4.
        /// </summary>
        public static string Email(Tuple2_UserRel_Email_Parent_User row) => row?.Item1?.GetSystemDataRec(4)?.vString() ?? string.Empty;

        /// <summary>
        /// The row's token: email first, name after it.
        /// </summary>
        public static string Token(Tuple2_UserRel_Email_Parent_User row) => Token(Email(row), UserName(row));

        /// <summary>
        /// The same token written direct from an email and a name.
        /// </summary>
        public static string Token(string email, string name) => email + "|" + name;
    }
}
