using System;
using System.Collections.Generic;
using System.ComponentModel;

using Telbevex.Base.ViewModels.Dashboard;

namespace Telbevex.UI.Core.Dashboard.Feed
{
    /// <summary>
    /// Copilot feed (I-9). <b>UI-internal</b> presentation object — deliberately NOT a
    /// SDK <c>…Def</c>/<c>…Row</c> (decision F-UI, 2026-04-26): one row of a feed needs a
    /// hotspot + an icon + a timestamp, which is UI in every dimension, so its home is
    /// <c>Telbevex.UI.Core</c>, not a shared DEF.
    /// </summary>
    public sealed class DashboardFeedItem : INotifyPropertyChanged
    {
        private bool _isRead;


        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>I-4.2 — true when the event group is a collapsed bulk run (more than one Activity).</summary>
        public bool IsBulk => ActivityCount > 1;

        /// <summary>I-4.2 — display text for the activity-name open-link; empty when there is no single Activity to open (a multi-Activity bulk run).</summary>
        public string OpenText => !IsBulk && ActivityId > 0 ? ActivityName ?? string.Empty : string.Empty;

        /// <summary>I-4.2 — true when there is one Activity to open.</summary>
        public bool HasOpenLink => !string.IsNullOrWhiteSpace(OpenText);

        /// <summary>
        /// Built without a null check, so a null ActivityName yields just "Open ".
        /// </summary>
        public string OpenToolTip => "Open " + ActivityName;


        /// <summary>
        /// I-27 — the headline with the leading performer-name token removed, for the row
        /// renderer's separate hover name-link. Derived from <see cref="Actor"/> and the
        /// pure <see cref="RecentActivityRules.SplitActor(string,string)"/>, so the split —
        /// and the name attributed to the link — cannot drift.
        /// </summary>
        public string HeadlineAfterActor => RecentActivityRules.SplitActor(Headline, Actor).Item2;

        /// <summary>I-27 — the leading performer-name token removed from <see cref="Headline"/>
        /// (see <see cref="HeadlineAfterActor"/>).</summary>
        public string HeadlineActor => RecentActivityRules.SplitActor(Headline, Actor).Item1;

        /// <summary>I-29 — true when the actor-change detail includes a team, so <c>DashboardView</c> stacks the detail rows.</summary>
        public bool HasTeam => !string.IsNullOrWhiteSpace(TeamName);

        /// <summary>The originating UDE_ID.</summary>
        public int UdeId { get; init; }

        /// <summary>I-9.7 — the originating UDE_ID(s); a bulk item carries all its members'.</summary>
        public IReadOnlyList<int> UdeIds { get; init; } = System.Array.Empty<int>();

        /// <summary>I-9.9 — what the event is about; <see cref="KindLabel"/> gives its human-readable meaning.</summary>
        public FeedEventKind Kind { get; init; }

        /// <summary>Human-readable label for the event's <see cref="Kind"/> (the bullet tooltip).</summary>
        public string KindLabel => Kind switch
        {
            FeedEventKind.StatusChange   => "Status change",
            FeedEventKind.Approval       => "Approval",
            FeedEventKind.Assignment     => "Assignment",
            FeedEventKind.TeamChange     => "Execution team change",
            FeedEventKind.CategoryChange => "User category change",
            FeedEventKind.Created        => "Created",
            FeedEventKind.Updated        => "Updated details",
            FeedEventKind.Alert          => "Alert",
            FeedEventKind.Comment        => "Comment",
            _                            => "Activity",
        };

        /// <summary>Who the event is ABOUT (emphasis bold; scope only).</summary>
        public string Actor    { get; init; } = string.Empty;

        /// <summary>The example: what happened.</summary>
        public string Headline { get; init; } = string.Empty;

        /// <summary>The example: the Activity / context (after a middle-dot separator).</summary>
        public string Subline  { get; init; } = string.Empty;

        /// <summary>The example: the detail (colored chip).</summary>
        public string Detail   { get; init; } = string.Empty;

        /// <summary>The execution team for a TeamChange event; empty otherwise. Rendered as its own detail row and only when non-empty.</summary>
        public string TeamName { get; init; } = string.Empty;

        /// <summary>I-9.6 — how many Activities the item covers; more than one makes it a bulk item.</summary>
        public int ActivityCount       { get; init; }

        /// <summary>I-9.6 — the item's Activity count with the per-Activity visibility filter applied.</summary>
        public int ActivityCountInScope { get; init; }

        /// <summary>I-20.2 — how many of the item's ActivityCount require action FROM YOU (awaiting your approval, or a rejection only you can fix) — when &gt; 0 the row carries an attention mark.</summary>
        public int ActionableCount { get; init; }

        /// <summary>I-4.2 — true when this item should render the "Needs you" attention mark.</summary>
        public bool NeedsYou => ActionableCount > 0;

        /// <summary>ACT_ID of the Activity the event links; used as the stable Activity identity of the item.</summary>
        public int? ActivityId { get; init; }

        /// <summary>"Event(s)" name row-text (I-4.2), captured at load.</summary>
        public string? ActivityName { get; init; }

        /// <summary>I-9.4 — relative age from the captured occurrence instant; empty when unknown. Display-only: goes stale while the feed is open (no tick — honest limitation).</summary>
        public string AgeText => FeedTimeRules.AgeText(OccurredAt, System.DateTime.Now);

        /// <summary>I-9.9 bonus — day-band label for messages_all; empty when the instant is unknown.</summary>
        public string DayGroup
            => FeedTimeRules.DayGroup(OccurredAt, System.DateTime.Today);

        /// <summary>I-9.7 — opening the item marks every group member read (single panel marks its one instance).</summary>
        public bool IsRead
        {
            get => _isRead;
            set
            {
                // Setting the same value is a no-op, so marking an already-read item raises no
                // notifications.
                if (_isRead == value) return;
                _isRead = value;
                OnPropertyChanged();
                // IsUnread has no field of its own, so it must be raised alongside IsRead or the
                // unread styling would lag.
                OnPropertyChanged(nameof(IsUnread));
            }
        }

        /// <summary>Inverse of <see cref="IsRead"/>; raised together so the unread emphasis toggles in one binding pass.</summary>
        public bool IsUnread => !_isRead;

        /// <summary>Key the feed is ordered by.</summary>
        public long SortKey { get; init; }

        /// <summary>The instant the event happened — the source of <see cref="AgeText"/>/<see cref="DayGroup"/>.</summary>
        public DateTime? OccurredAt { get; init; }
    }
}
