using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels.Dashboard;
using Telbevex.L4.Toolbox.AE.Tools.Dashboards;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>
    /// Loads recent change events through the AE toolset and joins related events into dashboard
    /// feed lines.
    /// </summary>
    public sealed class UdeDashboardFeed : IDashboardFeed
    {
        
        private readonly AeToolset _tools;
        private readonly Func<int, string>? _stateName;

        /// <param name="tools">The open AE toolset (the caller owns its lifetime).</param>
        /// <param name="stateName">Resolves a case-state id to its name; null keeps the numeric wording.</param>
        public UdeDashboardFeed(AeToolset tools, Func<int, string>? stateName = null)
        {
            _tools = tools ?? throw new ArgumentNullException(nameof(tools));
            _stateName = stateName;
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<DashboardFeedItem>> LoadAsync(string tempTableRef, int teamAeId, DashboardFeedFilter filter, int maxCount, CancellationToken cancellationToken = default)
        {
            // A missing temp-table reference or a non-positive maxCount returns an empty list
            // without calling the toolset.
            if (string.IsNullOrWhiteSpace(tempTableRef) || maxCount <= 0) return Array.Empty<DashboardFeedItem>();
            
            // The last argument narrows the query to events that need the user, so the filter is
            // applied at the source.
            var rows = await _tools.GetRecentUdeFeedAsync(tempTableRef, teamAeId, maxCount, filter == DashboardFeedFilter.NeedsYou);

            // The facts of every row decide which rows are joined into one batch.
            var facts = rows.Select(r => new FeedEventFacts(ComposeActor(r), r.SystemComment, r.Comment, r.ActivityCount,
                FeedTimeRules.LocalWhen(r.ChangeTicks, r.ChangeDateTime))).ToList();

            // The indices in a batch point back into rows, so facts must be built from rows in the
            // same order.
            var items = new List<DashboardFeedItem>();
            foreach (var batch in RecentActivityRules.JoinBatches(facts))
            {
                // Cancellation is checked between batches only; the query call above is not given
                // the token.
                cancellationToken.ThrowIfCancellationRequested();
                // The number of lines is capped at 50 no matter how large maxCount is, because
                // joined batches may hold many rows each.
                if (items.Count == 50) break;
                items.Add(ToItem(batch.Select(i => rows[i]).ToList())); 
            }
            return items;
        }

        /// <inheritdoc />
        public Task<int> MarkReadAsync(IReadOnlyList<long> udeIds, CancellationToken cancellationToken = default)
            => udeIds == null || udeIds.Count == 0 ? Task.FromResult(0) : _tools.MarkFeedReadAsync(udeIds);

        /// <summary>
        /// One feed line for a batch of events.
        /// <para>
        /// <b>Headline</b> is what happened, with the person leading, as composed by
        /// <see cref="FeedEventClassifier.Compose"/>; without a composed title the stored sentence
        /// (or the comment) is shown.
        /// </para>
        /// <para>
        /// <b>Subline</b> holds the activity name, the person when the headline does not already name them,
        /// the team and the comment.
        /// </para>
        /// <para>
        /// <b>Detail</b> holds the activity name or the scope note, the person when not named, and the comment text.
        /// </para>
        /// </summary>
        private DashboardFeedItem ToItem(IReadOnlyList<RecentUdeFeedItem> events)
        {
            // The first event of a batch supplies the wording, time, sort key, team and ids. The
            // others add only counts, read state and UdeIds.
            var r = events[0];
            var actor = ComposeActor(r);
            var activityCount = events.Sum(e => e.ActivityCount);
            var scopeCount = events.Sum(e => e.ActivityCountInScope);
            // The activity name is used only when exactly one activity is in scope.
            var named = scopeCount == 1 ? events.FirstOrDefault(e => e.ActivityCountInScope == 1) : null;
            // The summed counts let Compose write "5 activities" for a joined batch instead of the
            // first row's own scope.
            var pres = FeedEventClassifier.Compose(r.SystemComment, r.Comment, r.StateBefore, r.StateAfter, _stateName,
                actor, activityCount, scopeCount, named?.ActivityName);
            
            // Headline: fallback to stored wording.
            var recognised = false;
            string headline;
            // Titles are capped at 110 characters, so a title of 115 characters becomes its first
            // 109 characters followed by "…".
            if (pres.Title != null)
                headline = Trim(pres.Title, 110);
            else if (!string.IsNullOrWhiteSpace(r.SystemComment))
                // The stored sentence (avoid a full stop at the end)
                headline = StripTrailingStop(Trim(r.SystemComment!, 110));
            else
            {
                headline = StripTrailingStop(Trim(r.Comment ?? string.Empty, 110));
                // When the comment itself is the headline, it is flagged so that it is not
                // repeated in the subline and detail.
                recognised = true;
            }

            // Secondary lines: activity, person, team and comment context.
            var headlineParts = new List<string>();
            var detailParts = new List<string>();
            // The activity name shows in the subline, but shows in the detail only when it is not
            // already linked by a positive ActivityId within a batch.
            if (named is { ActivityName.Length: > 0 })
            {
                headlineParts.Add(named.ActivityName!);
                if (activityCount <= 1 || named.ActivityId is not > 0)
                    detailParts.Add(named.ActivityName!);
            }
            var scopeNote = RecentActivityRules.ScopeNote(scopeCount, activityCount);
            if (scopeNote.Length > 0 && named == null)
                detailParts.Add(scopeNote);
            // A case-insensitive substring test decides this, so an actor such as "System" whose
            // name appears inside the headline is not repeated.
            if (headline.IndexOf(actor, StringComparison.OrdinalIgnoreCase) < 0)
            {
                headlineParts.Add(actor);
                detailParts.Add(actor);
            }
            if (!string.IsNullOrWhiteSpace(r.TeamAeName))
                headlineParts.Add(r.TeamAeName!);
            if (!recognised && !string.IsNullOrWhiteSpace(r.Comment))
            {
                headlineParts.Add(Trim(r.Comment!, 90));
                detailParts.Add(RecentActivityRules.CommentText(r.Comment)!);
            }

            // The line counts as read only when every joined event is read. UdeIds carries all the
            // ids so that MarkReadAsync can mark the whole batch.
            return new DashboardFeedItem
            {
                UdeId = r.UdeId,
                UdeIds = events.Select(e => e.UdeId).ToList(),
                Actor = actor,
                OccurredAt = FeedTimeRules.LocalWhen(r.ChangeTicks, r.ChangeDateTime),
                SortKey = r.ChangeTicks ?? r.ChangeDateTime?.Ticks ?? 0L,
                Headline = headline,
                Subline = string.Join(" · ", headlineParts),
                Detail = string.Join(" · ", detailParts),
                TeamName = r.TeamAeName?.Trim() ?? string.Empty ,
                Kind = pres.Kind,
                ActivityCount = activityCount,
                ActivityCountInScope = scopeCount,
                ActionableCount = events.Sum(e => e.ActionableCount),
                ActivityId = named?.ActivityId,
                ActivityName = named?.ActivityName,
                IsRead = events.All(e => e.IsRead),
            };
        }

        /// <summary>
        /// The name is used first, then "User &lt;id&gt;" for a positive id, and "System"
        /// otherwise.
        /// </summary>
        private static string ComposeActor(RecentUdeFeedItem r) => !string.IsNullOrWhiteSpace(r.Username) ? r.Username! : (r.UserTelbevexId > 0 ? "User " + r.UserTelbevexId : "System");

        private static string StripTrailingStop(string s) => s.EndsWith(".", StringComparison.Ordinal) && !s.EndsWith("..", StringComparison.Ordinal) ? s[..^1] : s;

        private static string Trim(string s, int max)
        {
            s = s.Replace('\r', ' ').Replace('\n', ' ').Trim();
            // The result is at most max characters, with the ellipsis counting as one of them.
            return s.Length <= max ? s : s[..(max - 1)].TrimEnd() + "…";
        }
    }
}
