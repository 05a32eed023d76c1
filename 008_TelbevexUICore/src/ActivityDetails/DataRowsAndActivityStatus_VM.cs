/*
 * Builds an activity's layout in two ordered steps. Init_1_Status stores the loaded activity and
 * builds and refreshes the status panel, then Init_2_Data builds the paginated data sections from
 * that stored activity. Refresh requests raised by the status panel are raised again as this
 * object's RequiresRefresh, so one owner can rebuild the whole layout. Properties and methods that
 * reach the panels dereference them without checks, so the matching init step must have run first.
 */
using System.Collections.ObjectModel;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.ActivityDetails.Data;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.UI.Core.ActivityDetails;

/// <summary>
/// Encapsulates the main activity layout: status panel plus
/// paginated data sections.
/// </summary>
public class DataRowsAndActivityStatus_VM : BusyViewModelBase
{
    private readonly AeToolset              _ae;
    private readonly TelbevexToolset             _telbevex;
    private readonly IFileCache             _files;
    private readonly ISessionContext        _session;
    private readonly IDialogService         _dialogs;
    private readonly INotificationService   _notifications;
    private readonly IActivityNavigator     _navigator;
    private readonly IUserSettings          _settings;

    /// <summary>
    /// Stored by Init_1_Status and handed to the sections in Init_2_Data.
    /// </summary>
    private ActivityFullyLoaded? _afl;
    private ActivityInstance?    _ai;
    private ActivityRuleset?     _ar;

    public PaginatedDataSections_VM? sections_vm { get; set; }
    public StatusViewModel? status_vm { get; set; }
    /// <summary>
    /// Reads through sections_vm, so reading it before Init_2_Data throws a NullReferenceException.
    /// </summary>
    public ObservableCollection<PaginatedDataSection_VM> SectionsAfterStep1Split
        => sections_vm!.SectionsAfterStep1Split;

    public event EventHandler? RequiresRefresh;

    public DataRowsAndActivityStatus_VM(
        AeToolset              ae,
        TelbevexToolset             telbevex,
        IFileCache             files,
        ISessionContext        session,
        IDialogService         dialogs,
        INotificationService   notifications,
        IActivityNavigator     navigator,
        IUserSettings          settings)
    {
        _ae            = ae;
        _telbevex           = telbevex;
        _files         = files;
        _session       = session;
        _dialogs       = dialogs;
        _notifications = notifications;
        _navigator     = navigator;
        _settings      = settings;
    }

    /// <summary>
    /// Builds and loads the status panel.  Must run before
    /// <see cref="Init_2_Data"/>.
    /// </summary>
    public async Task Init_1_Status(ActivityFullyLoaded afl)
    {
        _afl = afl;
        _ai  = afl.Activity;
        _ar  = afl.ActivityRuleset;

        // Times the status build for the trace log only and does not affect the result.
        var _sw = new System.Diagnostics.Stopwatch();
        _sw.Start();
        System.Diagnostics.Trace.TraceInformation("Status start");

        try
        {
            status_vm = new StatusViewModel(afl, _ae, _telbevex, _files, _session, _dialogs, _notifications, _navigator);
            // Subscribing before the first Refresh means a refresh request raised during that call
            // is already forwarded.
            status_vm.RequiresRefresh += ChildControlHasAskedForFullRefresh;
            await status_vm.Refresh();
        }
        catch (Exception ex)
        {
            _notifications.Notify("Error", ex.Message, NotificationCategory.Error);
            // The error is shown and then rethrown, so the caller's load also fails. If Refresh
            // threw, status_vm still holds the new panel.
            throw;
        }

        System.Diagnostics.Trace.TraceInformation($"Status finish and took ({_sw.ElapsedMilliseconds}ms)");
        _sw.Restart();
    }

    public async Task Init_2_Data(bool IsEditable, bool initCellsInBackground, bool? showLastEditInfo = null)
    {
        var _sw = new System.Diagnostics.Stopwatch();
        _sw.Start();
        System.Diagnostics.Trace.TraceInformation("DataPanel Init - Start ");

        // An explicit showLastEditInfo wins, and null falls back to the user setting. _afl is set
        // only by Init_1_Status.
        sections_vm = new PaginatedDataSections_VM(_afl!, showLastEditInfo ?? _settings.ShowLastEditInfo, _session, _settings);
        // Editability is assigned before the step-1 call that fills the sections.
        sections_vm.IsEditable = IsEditable;
        await sections_vm.Init_Step1_Set_UnPaginated_Sections(initCellsInBackground);

        System.Diagnostics.Trace.TraceInformation($"DataPanel Init - Finish and took ({_sw.ElapsedMilliseconds}ms)");
        _sw.Restart();
    }

    // ── Publish prep ──────────────────────────────────────────────────────────

    /// <summary>
    /// Passes <paramref name="GetReadyForPdf"/> on to the status panel.
    /// </summary>
    public void PrepareForPublish(bool GetReadyForPdf)
    {
        // Throws if Init_1_Status has not built the panel.
        status_vm!.PrepareForPublish(GetReadyForPdf);
    }

    /// <summary>
    /// Raises property-change notifications for the status panel and the
    /// data sections.
    /// </summary>
    public async Task RefreshUIAsync()
    {
        // Bindings re-read both properties and pick up panels replaced by a later init call.
        OnPropertyChanged(nameof(status_vm));
        OnPropertyChanged(nameof(SectionsAfterStep1Split));
    }

    private void ChildControlHasAskedForFullRefresh(object? sender, EventArgs e)
    {
        // This object replaces the child's sender, and EventArgs.Empty replaces its event args.
        RequiresRefresh?.Invoke(this, EventArgs.Empty);
    }
}
