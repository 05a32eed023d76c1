using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using System.Linq;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    /// Helpers that resolve users and email subscribers for a change set.
    /// </summary>
    public static class ChangeSetFunctions
    {
        /// <summary>
        /// Maps users to their AE-side ids in input order. Throws as soon as a user still has no
        /// cached AE user after the batch load.
        /// </summary>
        public static async Task<List<int>> ResolveAeUserIdsAsync(List<User> telbevexUsers)
        {
            var results = new List<int>();
            // Null or empty input gives an empty list, not null.
            if (telbevexUsers == null || telbevexUsers.Count == 0)
                return results;

            // Batch-load any Telbevex user IDs not already in the AE scope cache
            var newTelbevexIds = telbevexUsers.Where(u => App.CurrentScopeContainer.CachedAEUsers.All(x => x.C != u.id))
                                    .Select(u => u.id).ToList();
            // The cache is refreshed only for ids it lacks, in a single batched call.
            if (newTelbevexIds.Count > 0)
                await Tools.AE.UpdateCachedAEUsersAsync(newTelbevexIds);

            foreach (var u in telbevexUsers)
            {
                var match = App.CurrentScopeContainer.CachedAEUsers.FirstOrDefault(x => x.C == u.id);
                if (match == null)
                    throw new Exception($"'{u.D}' has no AE-side user in this project — cannot assign. " +
                                        "(They may not have opened the project yet; ask a project controller to check their access.)");
                results.Add(match.id);
            }
            return results;
        }

        /// <summary>
        /// Returns a subscriber row for each approved user of the project or of the team,
        /// with their email subscription for the alert type where one exists.
        /// When availableOnly is true, only subscriptions with an rtC of 0 to 3 are matched.
        /// </summary>
        public static async Task<List<ParentEmailSubscriberRow>?> GetValidSubRows(
            Rel_Email_Parent_User.enAlertType alertType, int proj_or_teamTelbevex_id, int proj_or_teamAE_id,
            bool isProject, bool availableOnly)
        {
            // Returns null when no team or member rels are found, or when a team id is not
            // positive.
            List<Rel>? telbevex_rels = null;
            if (isProject)
                telbevex_rels = await Tools.Telbevex.GetChildMatchesAsync(Base.Rel.RelTypes.Project_User, new List<int> { proj_or_teamTelbevex_id });
            else if (proj_or_teamTelbevex_id > 0)
                telbevex_rels = await Tools.Telbevex.GetChildMatchesAsync(Base.Rel.RelTypes.Team_User, new List<int> { proj_or_teamTelbevex_id });
            if (telbevex_rels == null || telbevex_rels.Count == 0)
                return null;

            // find users in rel list (roleB == user)
            var telbevex_user_ids = new List<int>();
            foreach (var r in telbevex_rels)
            {
                    // Only approved memberships (rtB 1) are kept; any other rtB value is skipped.
                    if (r.rtB != 1)    
                        continue;
                    // Duplicate user ids are kept only once.
                    if (!telbevex_user_ids.Contains(r.idC))
                        telbevex_user_ids.Add(r.idC);
            }
            var telbevex_users = await Tools.Telbevex.LoadUsersAsync(telbevex_user_ids);

            // check that we have AE-side users we can reference when making assignments
            var present_aeb_user_ids = telbevex_user_ids; // choose all
            var unknown_aeb_user_ids = new List<int>();
            if (present_aeb_user_ids != null && present_aeb_user_ids.Count > 0)
                foreach (var m_telbevex_user_id in present_aeb_user_ids)
                    if (App.CurrentScopeContainer.CachedAEUsers.FirstOrDefault(x => x.C == m_telbevex_user_id) == null)
                        unknown_aeb_user_ids.Add(m_telbevex_user_id);

            if (telbevex_users != null && telbevex_users.Count > 0)
                foreach (var item in telbevex_users)
                    if (App.CurrentScopeContainer.CachedAEUsers.FirstOrDefault(x => x.C == item.id) == null)
                        unknown_aeb_user_ids.Add(item.id);

            // Refreshes the cache before the lookups below, so users loaded just now can be
            // matched.
            if (unknown_aeb_user_ids.Count > 0)
                await Tools.AE.UpdateCachedAEUsersAsync(unknown_aeb_user_ids);

            var relTypes_tenant_and_me = new List<int> { 43 };

            List<int>? typeCodes = null;
            // With availableOnly false, typeCodes stays null and subscriptions of every rtC are
            // kept.
            if (availableOnly)
            {
                typeCodes = new List<int> { 0, 1, 2, 3 };
            }

            var tm_sub_rels = (await Tools.AE.GetRelChildMatchesAsTier1Async(proj_or_teamAE_id, relTypes_tenant_and_me, null, null))
                .Where(t => t.rel0 != null && t.rel0.rtB == (int)alertType)
                .Where(t => typeCodes == null || typeCodes.Contains(t.rel0!.rtC))
                .ToList();

            // all users have email to aeb settings - create the uber list
            var allParents = new List<ParentEmailSubscriberRow>();
            foreach (var tm_telbevex in telbevex_users)
            {
                var cached_tm_ae = App.CurrentScopeContainer.CachedAEUsers.FirstOrDefault(x => x.C == tm_telbevex.id);

                // having telbevex user we manufacture the 'email' dumb attributes to use in the email subscribing model
                Rel_Email_Parent_User? to_email = null;
                if (cached_tm_ae != null)
                {
                    // Writes the user's email into the cached AE user's SystemAtts slot 4,
                    // changing the shared cache entry.
                    cached_tm_ae.SystemAtts[4].DataRec = new DataRec { dt = Base.Objects.DataAtt.DataTypes.String, v = tm_telbevex.Email };
                    var match = tm_sub_rels.Where(q => q.rel0.idC == cached_tm_ae.id).ToList();
                    if (match.Count > 0 && match.Count > 0)
                    {
                        // When several subscriptions match, only the first is used.
                        var x = match[0];
                        if (x != null)
                            to_email = (Rel_Email_Parent_User)x.rel0;
                    }
                }
                // Every loaded user gets a row; users with no AE match or no subscription have
                // null fields.
                allParents.Add(new ParentEmailSubscriberRow { telbevexUser = tm_telbevex, aeUser = cached_tm_ae, email_parent_user = to_email, alertType = alertType });
            }
            return allParents;
        }
    }
}
