/*
 * View model for one activity's alert panel. The constructor splits the activity's E flags into
 * status properties and works out whether the session role may clear alerts. Init fills the
 * external history list and the last-acknowledged text. AcknowledgeDesignChange hands the activity
 * to AlertActions, passing itself as the progress host, then raises RequiresRefresh.
 */
using System.Collections.ObjectModel;

using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails;

public class AlertsViewModel : BusyViewModelBase

{
    private readonly ToolDispatcher _tools;
    private readonly AeToolset      _ae;
    private readonly ISessionContext _session;
    private readonly IUiDispatcher  _dispatcher;
    private readonly INotificationService _notifications;
    private readonly ActivityFullyLoaded _afl;

    // Raised after an acknowledge so the parent screen can refresh.
    public event EventHandler RequiresRefresh;

    public ActivityAlert alert { get; private set; }

    public bool CanClearAlert { get; set; }

    private bool _canSeeDetailedInfo;
    public bool CanSeeDetailedInfo { get => _canSeeDetailedInfo; set => SetProperty(ref _canSeeDetailedInfo, value); }

    public string UserComment { get; set; }

    // Alert status derived from the activity's flags at load time.
    public bool IsOrphaned { get; set; }
    public bool IsModified { get; set; }
    public bool IsOutOfScope { get; set; }

    private string _lastModified_AE;
    public string LastModified_AE { get => _lastModified_AE; set => SetProperty(ref _lastModified_AE, value); }
    public string LastModified_SIM { get; set; }
    public ObservableCollection<Tuple<string, string>> ExternalHistoryItems { get; set; }

    // Static delegator; the rule itself lives in
    // Telbevex.Base.ViewModels.ActivityDetails.ActivityAlertRules.
    public static bool NeedsAlert(int E) => ActivityAlertRules.NeedsAlert(E);

    public AlertsViewModel(ActivityFullyLoaded afl, ISessionContext session,
        ToolDispatcher tools, AeToolset ae,
        IUiDispatcher dispatcher, INotificationService notifications)
    {
        _afl = afl;
        _tools = tools;
        _ae = ae;
        _session = session;
        _dispatcher = dispatcher;
        _notifications = notifications;

        // An alert object is built only when E is positive; with E of 0 the property stays null,
        // so bindings must cope with null.
        alert = _afl.Activity.E > 0 ? new ActivityAlert((ActivityAlert.InfoFlag)_afl.Activity.E) : null;
        ExternalHistoryItems = new ObservableCollection<Tuple<string, string>>();

        var flags = ActivityAlertRules.Decompose(_afl.Activity.E);
        IsOrphaned = flags.IsOrphaned;
        IsModified = flags.IsModified;
        IsOutOfScope = flags.IsOutOfScope;

        // Checked once at construction; a later role change in the session is not reflected here.
        CanClearAlert = ActivityAlertRules.CanClearAlert(session.CurrentRole);
    }

    public async Task Init()
    {
        // Reads the upstream history since the last acknowledgement via
        // GetHistorySinceTool and shows the last-acknowledged time.

        if (_afl.WorldMatch == null)
            return;

        // Both guards return before LastModified_AE is set, so the text stays null and the history
        // stays empty.
        if (!_session.SupportsDadOperations)
            return;

        int worldId = _afl.WorldMatch.rtB;
        // The same reviewed-at ticks act as the history cutoff and feed the last-acknowledged text
        // below.
        var aeLastMod = ActivityAlertRules.ReviewedAtTicks(_afl.Activity);

        // Use a tool input type (primitives only). The tool resolves the source-project session internally.
        var result = await _tools.Execute(new GetHistorySinceTool(), new GetHistorySinceInput(worldId, aeLastMod));
        // A failed call and a null result both become an empty list, so the displayed history is
        // simply cleared.
        var results = result.Success ? result.Value ?? new List<Tuple<string, string>>() : new List<Tuple<string, string>>();

        // The bound collection is changed through the UI dispatcher because this code may resume
        // off the UI thread after the await.
        _dispatcher.Invoke(() =>
        {
            ExternalHistoryItems.Clear();
            foreach (var item in results)
                ExternalHistoryItems.Add(item);
        });

        // Last modified -------------------------------------------------------
        LastModified_AE = ActivityAlertRules.LastAcknowledgedText(aeLastMod);
    }

    public async Task AcknowledgeDesignChange()
    {
        try
        {
            var ai = _afl.Activity;
            // ClearForActivitiesAsync reports its own failures and returns false instead of
            // throwing; that result is ignored here.
            await AlertActions.ClearForActivitiesAsync(this,
                new List<ActivityInstance> { ai },
                UserComment ?? "",
                _ae, _tools, _session, _notifications);
        }
        catch (Exception ex)
        {
            // This only catches exceptions that escape ClearForActivitiesAsync's own handling.
            _notifications.NotifyError(ex.Message, ex);
        }
      
        // Raised whether or not clearing succeeded, so the parent refreshes in both cases.
        RequiresRefresh?.Invoke(this, EventArgs.Empty);
    }
}
