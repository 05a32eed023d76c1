using Telbevex.UI.Core.Dashboard;
using Telbevex.UI.Core.Dashboard.Feed;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Data;
using Telbevex.Base.ViewModels.Dashboard;
using System.Collections.ObjectModel;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Dashboard.Feed;

/// <summary>
/// View-model for the dashboard "Recent Activity" card.
///
/// It depends only on <see cref="IDashboardFeed"/>, the small abstraction declared
/// in the UI Core layer. The real implementation is injected, so this view-model
/// can be used with a fake feed.
/// </summary>
public class DashboardFeed_VM : Base_VM
{
    /// <summary>The feed is a small "recent" window, not a full list.</summary>
    public const int PageSize = 300;

    private readonly IDashboardFeed _feed;
    private bool _hasItems;
    private int _unreadCount;
    private int _teamAeId;
    private double _listHeight;
    /// <summary>Bumped on every load so a slower, older load can't overwrite a newer load's rows.</summary>
    private int _loadGeneration;

    public ObservableCollection<DashboardFeedItem> Items { get; } = new ObservableCollection<DashboardFeedItem>();

    /// <summary>The temp table of the active scope this feed was last loaded for. Empty until first load.</summary>
    private string _tempTableRef = string.Empty;
    /// <summary>The rows that fit the list area and are shown.</summary>
    private HashSet<DashboardFeedItem> _shown = new HashSet<DashboardFeedItem>();

    /// <param name="feed">The activity data source.</param>
    public DashboardFeed_VM(IDashboardFeed feed)
    {
        _feed = feed ?? throw new ArgumentNullException(nameof(feed));
        FeedView = CollectionViewSource.GetDefaultView(Items);
        FeedView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DashboardFeedItem.DayGroup)));
        // The filter reads the _shown field on every evaluation. FitRows can therefore swap in a
        // new set and call Refresh without re-attaching the filter.
        FeedView.Filter = row => row is DashboardFeedItem item && _shown.Contains(item);
		// The command's CanExecute follows UnreadCount, so the command is disabled when nothing is
		// unread.
		MarkAllReadCommand = new CommandHandler(
             () => _=MarkAllReadAsync(),           
             () => UnreadCount > 0);
	}


    /// <summary>
    /// Jalnovik-first activity rows, grouped by day for the panel grid's group headers.
    /// Only the rows that fit the list area are shown.
    /// </summary>
    public ICollectionView FeedView { get; }

    public bool HasItems
    {
        get => _hasItems;
        private set
        {
            _hasItems = value;
            RaisePropertyChanged(nameof(HasItems));
            // IsEmpty and FooterText are derived from this value, so bindings to them are notified
            // as well.
            RaisePropertyChanged(nameof(IsEmpty));
            RaisePropertyChanged(nameof(FooterText));
        }
    }

    /// <summary>
    /// Footer line for the feed, built from the number of rows shown.
    /// </summary>
    public string FooterText => RecentActivityRules.Footer(_shown.Count);

    public bool IsEmpty => !_hasItems;

    /// <summary>Shown when the feed has no rows.</summary>
    public string EmptyMessage => "No recent activity in this scope.";
    public int UnreadCount
    {
        get => _unreadCount;
        private set
        {
            _unreadCount = value;
            RaisePropertyChanged(nameof(UnreadCount));
            RaisePropertyChanged(nameof(HasUnread));
        }
    }

    public bool HasUnread => _unreadCount > 0;

    /// <summary>Marks every loaded row read (one round trip, not one per row).</summary>
    public ICommand MarkAllReadCommand { get; }

    /// <summary>
    /// Called by the view every time the dashboard is (re)shown, so a change made while away
    /// is reflected. Reloads the feed for the active scope's temp table.
    /// </summary>
    public async Task Refresh(AllDashboards_VM parent)
    {
        string scope;
        int teamAeId;

        try
        {
            ActivitySubsetDefinition_VM? subset = parent?.get_Subset();

            // With no scope, the refresh returns early and the rows from the last load stay on
            // screen.
            if (subset == null || string.IsNullOrWhiteSpace(subset.TempTableRef))
                return;

            scope = subset.TempTableRef;
            // A team id of 0 is passed when no pivot filter or team limit is available.
            teamAeId = App.CurrentScopeContainer?.CurrentPivotTreeFilter?.limitToTeamAE_id ?? 0;
        }
        catch (Exception)
        {
            // Any failure while reading the scope abandons this refresh silently. No load is
            // attempted.
            return;
        }

        await LoadForAsync(scope, teamAeId);
    }

    /// <summary>Loads the feed for the given scope.</summary>
    public async Task LoadForAsync(string tempTableRef, int teamAeId)
    {
        // A null reference becomes empty, and ReloadAsync then skips the load.
        _tempTableRef = tempTableRef ?? string.Empty;
        _teamAeId = teamAeId;
        await ReloadAsync();
    }
    /// <summary>
    /// Called by the view whenever its list area's height changes. Recalculates how many
    /// rows fit and refreshes what's shown.
    /// </summary>
    public void SetListHeight(double height)
    {
        // Height changes under half a pixel are ignored, so layout jitter doesn't rebuild the
        // visible set and refresh the view. The first call with a height of 0 also returns here,
        // because _listHeight starts at 0.
        if (Math.Abs(height - _listHeight) < 0.5)
            return;

        _listHeight = height;
        FitRows();
    }

    /// <summary>
    /// Turns "<see cref="RecentActivityRules.RowsThatFit"/>" into what's actually
    /// visible: the first rows of the feed, counted against the list height and the
    /// <see cref="DashboardFeedItem.DayGroup"/> headers.
    /// </summary>
    private void FitRows()
    {
        // The day groups are passed in order so the fit calculation can allow for group headers as
        // well as rows.
        int rowsThatFit = RecentActivityRules.RowsThatFit(
            _listHeight,
            Items.Select(i => i.DayGroup).ToList());

        // The shown rows are always a prefix of Items. Because Items is jalnovik-first, the jalnovik
        // rows survive when space is short.
        _shown = new HashSet<DashboardFeedItem>(Items.Take(rowsThatFit));
        FeedView.Refresh();
        RaisePropertyChanged(nameof(FooterText));
    }

    /// <summary>Fires an acknowledgement. No-op if the row is already read. Rolls back on failure.</summary>
    public async Task MarkReadAsync(DashboardFeedItem? item)
    {
        if (item == null || item.IsRead)
            return;

        // Optimistic: mark locally first so the UI responds instantly.
        item.IsRead = true;
        RecountUnread();

        try
        {
            // Persisting one row may send several ids, because a row can carry more than one
            // UdeId.
            await _feed.MarkReadAsync(item.UdeIds.Select(id => (long)id).ToList());
        }
        catch (Exception)
        {
            // Persistence failed. Roll back so the user isn't shown a row as read
            // when it actually isn't.
            item.IsRead = false;
            RecountUnread();
        }
    }

    private async Task MarkAllReadAsync()
    {
        // This snapshot is the exact set flipped to read, so a rollback restores only these rows.
        // Rows that were already read are left alone.
        List<DashboardFeedItem> unread = Items.Where(i => !i.IsRead).ToList();
        if (unread.Count == 0)
            return;

        foreach (DashboardFeedItem item in unread)
            item.IsRead = true;
        RecountUnread();

        try
        {
            // All ids from every unread row go in one call. If any part fails, the whole batch is
            // rolled back.
            await _feed.MarkReadAsync(
                unread.SelectMany(i => i.UdeIds).Select(id => (long)id).ToList());
        }
        catch (Exception ex)
        {
            // Persistence failed. Roll back and tell the user.
            foreach (DashboardFeedItem item in unread)
                item.IsRead = false;
            RecountUnread();
            Display.Notify("Could not mark those as read.", ex.Message, Display2.Category.Error);
        }
    }

    private void RecountUnread()
    {
        int count = 0;
        // The count is taken over every loaded row, not only the shown ones.
        foreach (var item in Items)
            if (!item.IsRead)
                count++;
        UnreadCount = count;
    }


    private async Task ReloadAsync()
    {
        // Nothing loads until a scope has been set. This also leaves the generation unchanged.
        if (string.IsNullOrWhiteSpace(_tempTableRef))
            return;
        // Each load takes a new generation number. After the await, only the jalnovik generation may
        // write Items or report errors. A load that started earlier and finished later is dropped.
        int generation = Interlocked.Increment(ref _loadGeneration);
        try
        {
            Update_Busy_Status(true, "Loading recent activity...");

            IReadOnlyList<DashboardFeedItem> loaded = await _feed.LoadAsync(
                 _tempTableRef,
                 _teamAeId,
                 DashboardFeedFilter.Everything,
                 PageSize);

            // An older generation only ever loses -- drop its results rather than apply them.
            if (generation != _loadGeneration)
                return;
            // The collection is cleared and refilled in place, so the same instance stays bound to
            // FeedView.
            Items.Clear();
            foreach (DashboardFeedItem item in loaded)
                Items.Add(item);

            HasItems = Items.Count > 0;
            RecountUnread();

            // Only the part of the loaded rows that fits the panel is shown,
            // so the visible part is fitted to the list height afterwards.
            FitRows();
        }
        catch (Exception ex)
        {
            // A failure from a superseded load is swallowed, so it can't clear rows a newer load
            // produced.
            if (generation != _loadGeneration)
                return;

            Display.Notify("Could not load recent activity.", ex.Message, Display2.Category.Error);
            Items.Clear();
            HasItems = false;

            // Reset the visible slice for consistency (FooterText etc.) even on error.
            FitRows();
        }
        finally
        {
            // Only the jalnovik load turns busy off. An older load finishing first won't hide the
            // indicator for one still in flight.
            if (generation == _loadGeneration)
                Update_Busy_Status(false);
        }
    }
}
