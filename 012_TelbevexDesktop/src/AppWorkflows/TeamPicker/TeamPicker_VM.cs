/*
 * A view model for a dialog that lists the current project's teams and lets the user pick one, or
 * several in multi-select mode. LoadAsync fetches the teams, turns each qualifying one into a row
 * sorted by name, and hooks each row's selection event. SearchText filters both RowsView and
 * VisibleRows through the same TeamPickerRules.Matches test. When TreeMessage is set, it replaces
 * the prompt, search box and list. Every derived flag is a computed getter, so RaiseListState
 * re-announces them all together. ShowNoMatch stays false until LoadAsync has finished at least
 * once.
 */
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace Telbevex.Desktop.AppWorkflows.TeamPicker;

/// <summary>
/// Pick one or more of the project teams for an execution requirement.
/// Rows already added to this activity are flagged.
/// </summary>
public sealed class TeamPicker_VM : BaseWithTree_VM
{
    /// <summary>
    /// Filled only in multi-select mode, so in single-select mode no row is ever flagged as already
    /// added.
    /// </summary>
    private readonly HashSet<int> _alreadyAddedAeIds;
    /// <summary>
    /// Set in LoadAsync's finally block, so it becomes true even after a failed load.
    /// </summary>
    private bool _loaded;

    public ObservableCollection<TeamPickerRow_VM> Rows { get; } = [];

    public TeamPicker_VM(Rel_ActivityRuleset_Teams.enRequiredActions context,
                         bool multiSelect,
                         bool allowNone,
                         string noneTooltip,
                         IEnumerable<int> alreadyAddedAeIds)
    {
        Context = context;
        IsMultiSelect = multiSelect;
        AllowNone = allowNone;
        // An empty or whitespace-only tooltip falls back to the default text.
        NoneTooltip = string.IsNullOrWhiteSpace(noneTooltip) ? "Take the execution team off" : noneTooltip;
        // A null id list, or single-select mode, gives an empty set.
        _alreadyAddedAeIds = multiSelect && alreadyAddedAeIds != null ? new HashSet<int>(alreadyAddedAeIds) : [];

        // The copy decides what the title and sentence say.
        Title = TeamPickerRules.Title(context, multiSelect);
        Prompt = TeamPickerRules.Prompt(context, multiSelect);
        Hint = TeamPickerRules.Hint(multiSelect);

        // The filter reads _searchText each time it runs, so it only changes what it shows when
        // RowsView.Refresh is called.
        RowsView = CollectionViewSource.GetDefaultView(Rows);
        RowsView.Filter = o => o is TeamPickerRow_VM r && TeamPickerRules.Matches(r.Name, _searchText);

        // TreeMessage is raised through this object's own PropertyChanged event, so listening here
        // keeps the message-driven flags in step whoever sets it.
        PropertyChanged += OnOwnPropertyChanged;
    }

    public Rel_ActivityRuleset_Teams.enRequiredActions Context { get; }
    public bool IsSignOff => Context == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking;
    public bool IsMultiSelect { get; }
    public bool AllowNone { get; }
    public string NoneTooltip { get; }
    public string NoneLabel => "No team";
    public string Prompt { get; }
    public string Hint { get; }
    public bool HasHint => !string.IsNullOrEmpty(Hint) && !HasMessage;
    public string SearchPlaceholder => "Search teams";

    public ICollectionView RowsView { get; }

    private string _searchText = string.Empty;
    /// <summary>
    /// What you type. In single select, a pick that no longer matches clears
    /// itself, so the list is never left holding a team you cannot see.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            // A null value is stored as an empty string, so Matches never receives null from here.
            _searchText = value ?? string.Empty;
            RaisePropertyChanged(nameof(SearchText));

            // Hidden picks are cleared before Refresh runs. For example, if Alpha is picked and
            // the user types text that Matches rejects for Alpha, Alpha is unticked.
            if (!IsMultiSelect)
                foreach (TeamPickerRow_VM row in Rows.Where(r =>
                            r.IsSelected && !TeamPickerRules.Matches(r.Name, _searchText)))
                    row.IsSelected = false;

            RowsView.Refresh();
            RaiseListState();
        }
    }


    /// <summary>
    /// Each read builds a new list by filtering Rows with the same test the view uses, rather than
    /// reading from RowsView.
    /// </summary>
    public IReadOnlyList<TeamPickerRow_VM> VisibleRows => [.. Rows.Where(r => TeamPickerRules.Matches(r.Name, _searchText))];

    public bool HasMessage => !string.IsNullOrEmpty(TreeMessage);

    /* Lead and detail. A message is split into its lead and its detail so
       the view can show them apart. */
    public string MessageLead => TeamPickerRules.SplitMessage(TreeMessage).Item1;
    public string MessageDetail => TeamPickerRules.SplitMessage(TreeMessage).Item2;
    public bool HasMessageDetail => !string.IsNullOrEmpty(MessageDetail);

    /* A message stands in for the prompt, the search and the list. */
    public bool ShowPrompt => !HasMessage;
    public bool ShowList => !HasMessage;
    public bool ShowSearch => !HasMessage && TeamPickerRules.ShowSearch(Rows.Count);

    /// <summary>
    /// Computed on every read, from the visible count, the total count and the current search text.
    /// </summary>
    public string CountCaption => TeamPickerRules.CountCaption(VisibleRows.Count, Rows.Count, _searchText);

    /// <summary>
    /// Shows only when the project has rows but the search text hides all of them. An unloaded or
    /// empty list never counts as no match.
    /// </summary>
    public bool ShowNoMatch => _loaded && !HasMessage && Rows.Count > 0 && VisibleRows.Count == 0;
    public string NoMatchText => TeamPickerRules.NoMatch(_searchText);

    public bool ShowNone  => AllowNone && !HasMessage;
    public bool ShowCancel => !HasMessage;

    public bool HasSelection => TeamPickerRules.CanPick(Rows.Count(r => r.IsSelected));

    /// <summary>
    /// While a message is shown, accepting stays possible even with nothing picked, so the dialog
    /// can still be closed.
    /// </summary>
    public bool CanAccept => HasMessage || HasSelection;

    /// <summary>
    /// The teams of the ticked rows.
    /// </summary>
    public List<Team> PickedTeams() => Rows.Where(r => r.IsSelected).Select(r => r.Team).ToList();


    public async Task LoadAsync()
    {
        try
        {
            Update_Busy_Status(true, "Loading teams...");
            // Clears any earlier message, such as a previous load failure, before trying again.
            TreeMessage = null;

            List<Tuple3_TeamRel_Client_TeamRel_Project_Team> teams = await Tools.Telbevex.GetTeamsForClientProjectAsync(
                App.CurrentScopeContainer.captu.client.id,
                App.CurrentScopeContainer.captu.project.id,
                true);

            // Unhooks the old rows first, so rows that have been thrown away no longer raise
            // selection updates.
            foreach (TeamPickerRow_VM r in Rows) r.SelectionChanged -= OnRowSelectionChanged;
            Rows.Clear();

            /* The project's teams, one row each, sorted by name. */
            foreach (TeamPickerRow_VM row in (teams ?? [])
                .Where(r => r.Item1 is not null && r.Item3?.rtB == 1)
                .Select(r => new TeamPickerRow_VM(r.Item1, _alreadyAddedAeIds.Contains(r.Item3.rtC)))
                .OrderBy(r => r.Name, System.StringComparer.CurrentCultureIgnoreCase))
            {
                // Only tuples with a non-null Item1 and Item3.rtB equal to 1 become rows. A row is
                // flagged when its Item3.rtC is in _alreadyAddedAeIds.
                row.SelectionChanged += OnRowSelectionChanged;
                Rows.Add(row);
            }

            // Zero rows after filtering is reported as a message instead of an empty list.
            if (Rows.Count == 0)
                TreeMessage = "No teams are enabled on this project. Tick the teams you need in Configure Project, Teams tab.";
        }
        catch (Exception ex)
        {
            // On failure, the message takes the list's place and a notification is shown. Rows may
            // already have been cleared, depending on where the failure happened.
            TreeMessage = TeamPickerRules.LoadFailed(ex.Message);
            Display.Notify("Teams could not be loaded", ex.Message, Display2.Category.Error);
        }
        finally
        {
            _loaded = true;
            Update_Busy_Status(false, "");
            RaiseListState();
        }
    }

    #region State

    /// <summary>
    /// A tick changes only the selection-dependent flags, so only those two are raised.
    /// </summary>
    private void OnRowSelectionChanged(object sender, EventArgs e)
    {
        RaisePropertyChanged(nameof(HasSelection));
        RaisePropertyChanged(nameof(CanAccept));
    }

    private void OnOwnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TreeMessage)) RaiseListState();
    }

    /// <summary>
    /// The derived properties have no backing fields, so each one is raised by name after any
    /// change to the search, the rows or the message.
    /// </summary>
    private void RaiseListState()
    {
        foreach (string p in new[] { nameof(HasMessage), nameof(MessageLead), nameof(MessageDetail), nameof(HasMessageDetail), nameof(ShowPrompt), nameof(HasHint),
                                     nameof(ShowList), nameof(ShowSearch), nameof(CountCaption), nameof(ShowNoMatch),
                                     nameof(NoMatchText), nameof(ShowNone), nameof(ShowCancel), nameof(HasSelection), nameof(CanAccept) })
            RaisePropertyChanged(p);
    }

    #endregion
}
