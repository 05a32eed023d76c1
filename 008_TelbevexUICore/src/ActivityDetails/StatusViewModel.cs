using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Features;
using Telbevex.UI.Core.Toolsets;
using System.Diagnostics;
using User = Telbevex.Base.Objects.User;

namespace Telbevex.UI.Core.ActivityDetails
{
    public class StatusViewModel : BusyViewModelBase
    {
        readonly AeToolset _ae;
        readonly TelbevexToolset _telbevex;
        readonly IFileCache _files;
        readonly ISessionContext _session;
        readonly IDialogService _dialogs;
        readonly INotificationService _notifications;
        readonly IActivityNavigator _navigator;

        public string Status_Description1 { get; set; }
        public string Status_Description2 { get; set; }

        /// <summary>
        /// Plain-language due-date sentence; null when the activity has no due date.
        /// </summary>
        public string DueDateSentence { get; private set; }
        public bool HasDueDate => !string.IsNullOrEmpty(DueDateSentence);

        /// <summary>Builds the print-ready sheet for this activity from the already-loaded page
        /// data (no re-query).</summary>
        public Telbevex.Base.ViewModels.ActivityDetails.ActivityDetailsSheet BuildDetailsSheet(int projectTelbevexId)
        {
            return Telbevex.Base.ViewModels.ActivityDetails.ActivityDetailsSheet.Build(_ai, _ar, projectTelbevexId, _ai.UserDrivenEvents, _session.UsernameForId, null);
        }

        void Refresh_DueDateSentence()
        {
            if (_ai.DueDate.HasValue)
            {
                bool completed = _ai.C == ActivityInstance.State.PC_Accepted;
                DateTime? completedDate = null;
                if (completed)
                {
                    // The completion date is the most recent event that moved the activity to
                    // PC_Accepted. It stays null when there is no such event, and a null event list
                    // yields null.
                    var lastCompletion = _ai.UserDrivenEvents?
                        .Where(e => e != null && e.StateAfter == (int)ActivityInstance.State.PC_Accepted)
                        .OrderByDescending(e => e.DateLastModifiedTicks)
                        .FirstOrDefault();
                    if (lastCompletion != null)
                        completedDate = lastCompletion.DateLastModified.ToLocalTime();
                }
                DueDateSentence = DueDateStatus.Sentence(_ai.DueDate.Value, DateTime.Today, completed, completedDate);
            }
            else
            {
                DueDateSentence = null;
            }
            OnPropertyChanged(nameof(DueDateSentence));
            OnPropertyChanged(nameof(HasDueDate));
        }

        /// <summary>
        /// Name of the ruleset that configures this activity.
        /// </summary>
        public string Ruleset_Name { get; set; }
        /// <summary>True for any role that sees the ruleset as plain (non-linked) text.</summary>
        public bool IsRulesetLabelVisible { get; set; }
        /// <summary>True for Project Control (PC) only; shows the ruleset as a link.</summary>
        public bool IsRulesetLinkVisible { get; set; }

        /// <summary>
        /// Activity name surfaced for the header.
        /// </summary>
        public string ActivityName => _afl?.Activity?.D ?? string.Empty;

        public string id { get; set; }

        string _Custom_Description;
        public string Custom_Description
        {
            get => _Custom_Description;
            set
            {
                // The equality guard stops the preview from refreshing when the same text is set
                // again, such as when it is restored from storage.
                if (_Custom_Description != value)
                {
                    _Custom_Description = value;
                    OnPropertyChanged(nameof(Custom_Description));
                    Refresh_CustomPreview(true);
                }
            }
        }

        string _Custom_DescPreview;
        public string Custom_DescPreview
        {
            get => _Custom_DescPreview;
            set
            {
                _Custom_DescPreview = value;
                OnPropertyChanged(nameof(Custom_DescPreview));
            }
        }

        bool _Custom_IsAdhocVisible;
        public bool Custom_IsAdhocVisible
        {
            get => _Custom_IsAdhocVisible;
            set
            {
                _Custom_IsAdhocVisible = value;
                OnPropertyChanged(nameof(Custom_IsAdhocVisible));
            }
        }

        bool _Custom_CanEdit;
        public bool Custom_CanEdit
        {
            get => _Custom_CanEdit;
            set
            {
                _Custom_CanEdit = value;
                OnPropertyChanged(nameof(Custom_CanEdit));
            }
        }

        bool _Custom_IncludeTag;
        public bool Custom_IncludeTag
        {
            get => _Custom_IncludeTag;
            set
            {
                if (_Custom_IncludeTag != value)
                {
                    _Custom_IncludeTag = value;
                    OnPropertyChanged(nameof(Custom_IncludeTag));
                    Refresh_CustomPreview(true);
                }
            }
        }

        /// <summary>
        /// Custom_Desc_DataRec and Custom_ExcludeTag_DataRec read SystemAtts at fixed positions 6
        /// and 3. These indexes throw if the list is shorter, unlike ActualHours_Att, which checks
        /// the length.
        /// </summary>
        DataRec Custom_Desc_DataRec => _ai?.SystemAtts[6].DataRec;
        DataRec Custom_ExcludeTag_DataRec => _ai?.SystemAtts[3].DataRec;

        string _Recurring_Description;
        public string Recurring_Description
        {
            get => _Recurring_Description;
            set
            {
                _Recurring_Description = value;
                OnPropertyChanged(nameof(Recurring_Description));
            }
        }

        string _Recurring_Index;
        public string Recurring_Index
        {
            get => _Recurring_Index;
            set
            {
                _Recurring_Index = value;
                OnPropertyChanged(nameof(Recurring_Index));
            }
        }

        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            set
            {
                _IsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        bool _IsRecurringVisible;
        public bool IsRecurringVisible
        {
            get => _IsRecurringVisible;
            set
            {
                _IsRecurringVisible = value;
                OnPropertyChanged(nameof(IsRecurringVisible));
            }
        }

        /// <summary>
        /// True when the activity is assigned to a user category or to named team members.
        /// </summary>
        public bool ShowTeamMemberAssignments { get; set; }

        public List<User> TeamMemberAssignments { get; set; }

        public string AssignedUserCategory { get; set; }

        /// <summary>True when the activity is assigned to a user category.</summary>
        public bool IsAssignedToCategory => !string.IsNullOrEmpty(AssignedUserCategory);

        /// <summary>True when the activity is assigned to named team members (and not to a category).</summary>
        public bool IsAssignedToTeamMembers => !IsAssignedToCategory && TeamMemberAssignments != null && TeamMemberAssignments.Count > 0;

        /// <summary>The wording shown beside the people icon (category case).</summary>
        public string AssignmentDisplayText => IsAssignedToCategory ? "User Category: " + AssignedUserCategory : null;

        string _QualificationRequirements_Description;
        public string QualificationRequirements_Description
        {
            get => _QualificationRequirements_Description;
            set
            {
                _QualificationRequirements_Description = value;
                OnPropertyChanged(nameof(QualificationRequirements_Description));
            }
        }

        bool _AreQualificationRequirementsVisible;
        public bool AreQualificationRequirementsVisible
        {
            get => _AreQualificationRequirementsVisible;
            set
            {
                _AreQualificationRequirementsVisible = value;
                OnPropertyChanged(nameof(AreQualificationRequirementsVisible));
            }
        }

        public List<TeamAssignmentViewModel> TeamAssignments { get; set; }

        /// <summary>True once the team assignments have been built and there is at least one.</summary>
        bool _AreTeamAssignmentsVisible;
        public bool AreTeamAssignmentsVisible
        {
            get => _AreTeamAssignmentsVisible;
            set
            {
                _AreTeamAssignmentsVisible = value;
                OnPropertyChanged(nameof(AreTeamAssignmentsVisible));
                OnPropertyChanged(nameof(ActiveTeamName));
            }
        }

        /// <summary>Display name of the active team assignment, or null when there is none.</summary>
        public string ActiveTeamName => TeamAssignments?.FirstOrDefault(t => t.IsActiveForThisTeam)?.TeamName;

        /// <summary>
        /// True when at least one of the "other details" rows (assigned-to, qualification requirements,
        /// repeats, last comment) is shown.
        /// </summary>
        public bool HasDetailRows => ShowTeamMemberAssignments || AreQualificationRequirementsVisible || IsRecurringVisible || HasLastComment;

        public bool HasLastComment { get; private set; }

        string _LastComment_Line = string.Empty;
        public string LastComment_Line { get => _LastComment_Line; private set => _LastComment_Line = value; }

        /// <summary>"Author · date" by line for the Last Comment row (empty when none).</summary>
        string _LastComment_Byline = string.Empty;
        public string LastComment_Byline { get => _LastComment_Byline; private set => _LastComment_Byline = value; }

        /// <summary>Full comment text for the Last Comment tooltip (empty when none).</summary>
        string _LastComment_ToolTip = string.Empty;
        public string LastComment_ToolTip { get => _LastComment_ToolTip; private set => _LastComment_ToolTip = value; }

        public string AdhocDescriptionPlaceholder => "Describe what needs doing";
        #region ActivityTombstone

        public async Task LoadLastCommentAsync()
        {
            if (_ai.UserDrivenEvents == null)
            {
                // The events are fetched once and cached on the activity. The due-date sentence
                // and the details sheet reuse them. A fetch failure is logged and leaves the
                // last-comment row unchanged.
                try { _ai.UserDrivenEvents = await _ae.GetUserEventsForActivityAsync(_ai.id, _session.TeamAEId, true); }
                catch (Exception ex) { Trace.TraceWarning($"LoadLastCommentAsync: {ex.Message}"); return; }
            }
            Refresh_LastComment();
        }

        void Refresh_LastComment()
        {
            var last = ActivitySummaryRules.LastComment(_ai.UserDrivenEvents, _session.UsernameForId);
            HasLastComment = last != null;
            LastComment_Line = last?.Line ?? string.Empty;
            // Example byline: "Author · date"; the tooltip adds a blank line and then the full
            // text.
            LastComment_Byline = last == null ? string.Empty : $"{last.Author} · {last.DateText}";
            LastComment_ToolTip = last == null ? string.Empty : $"{last.Author}, {last.DateText}{Environment.NewLine}{Environment.NewLine}{last.FullText}";
            OnPropertyChanged(nameof(LastComment_Line));
            OnPropertyChanged(nameof(LastComment_Byline));
            OnPropertyChanged(nameof(LastComment_ToolTip));
            OnPropertyChanged(nameof(HasLastComment));
            OnPropertyChanged(nameof(HasDetailRows));
        }
        #endregion

        public ActivityInstance ai
        {
            get => _ai;
            set
            {
                _ai = value;
                OnPropertyChanged(nameof(ai));
            }
        }

        /// <summary>
        /// The activity's "Actual Hours" system attribute, or null when the activity's data has none.
        /// </summary>
        DataAtt ActualHours_Att
        {
            get
            {
                const int idx = 7; // System Atts index 7 == the "Actual Hours" row
                var atts = _ai?.SystemAtts;
                return atts != null && atts.Count > idx ? atts[idx] : null;
            }
        }

        string _ActualHours_Entry;
        public string ActualHours_Entry
        {
            get => _ActualHours_Entry;
            set
            {
                if (_ActualHours_Entry != value)
                {
                    _ActualHours_Entry = value;
                    OnPropertyChanged(nameof(ActualHours_Entry));
                }
            }
        }

        DataRec ActualHours_DataRec => ActualHours_Att?.DataRec;

        bool _ActualHours_CanEdit;
        public bool ActualHours_CanEdit
        {
            get => _ActualHours_CanEdit;
            set
            {
                _ActualHours_CanEdit = value;
                OnPropertyChanged(nameof(ActualHours_CanEdit));
            }
        }

        bool _IsActualHoursVisible;
        public bool IsActualHoursVisible
        {
            get => _IsActualHoursVisible;
            set
            {
                _IsActualHoursVisible = value;
                OnPropertyChanged(nameof(IsActualHoursVisible));
            }
        }

        /// <summary>
        /// Fires after an in-place change that refreshes the outer shell (e.g. the toolbar's
        /// activity name).
        /// </summary>
        public event EventHandler RequiresRefresh;

        public ActivityRuleset _ar { get; private set; }
        ActivityInstance _ai;
        ActivityFullyLoaded _afl;
        Team _exec;   // the activity's execution team (Custom_CanEdit check)

        public StatusViewModel(ActivityFullyLoaded afl, AeToolset ae, TelbevexToolset telbevex, IFileCache files, ISessionContext session, IDialogService dialogs, INotificationService notifications, IActivityNavigator navigator)
        {
            _ae = ae;
            _telbevex = telbevex;
            _files = files;
            _session = session;
            _dialogs = dialogs;
            _notifications = notifications;
            _navigator = navigator;

            _afl = afl;
            _ai = afl.Activity;
            _ar = afl.ActivityRuleset;

            id = _ai.id.ToString();
            IsEnabled = true;
            IsVisible = false;

            ActualHoursLines = new ObservableCollection<ActualHoursLine>();
            ActualHoursAddRoles = new ObservableCollection<ActualHoursRoleOption>();
        }

        /// <summary>Opens the activity's ruleset in the editor.</summary>
        public Task OpenRulesetEditorAsync() => _navigator.OpenRulesetEditorAsync(_ar);

        /// <summary>Supplied by the page: whether it has unsaved data changes.</summary>
        public Func<bool> HasUnsavedDataChanges { get; set; }

        /// <summary>Saves the page's pending changes and returns whether the save succeeded; supplied by the view, which owns confirm+save.</summary>
        public Func<Task<bool>> SaveUnsavedDataChangesAsync { get; set; }

        public async Task ApplyCustomDescription()
        {
            // The "lose your unsaved changes" decision is a pure rule; the IO (confirm / save) stays here.
            bool canSave = HasUnsavedDataChanges != null && SaveUnsavedDataChangesAsync != null;
            bool savedOtherChanges = false;
            // Without both page callbacks, canSave is false and HasUnsavedDataChanges is never
            // called.
            switch (ActivitySummaryRules.AdhocApplyFirstStep(canSave, canSave && HasUnsavedDataChanges()))
            {
                case ActivitySummaryRules.AdhocApplyStep.ConfirmDiscardingUnsavedChanges:
                    if (!await _dialogs.ConfirmAsync("Are you sure?", "This action will rename and refresh this activity. If you have made any other unsaved data changes they will be lost."))
                        return;
                    break;
                case ActivitySummaryRules.AdhocApplyStep.SavePageChanges:
                    // A failed or cancelled save aborts the rename before anything is written.
                    if (!await SaveUnsavedDataChangesAsync()) return;
                    savedOtherChanges = true;
                    break;
            }

            ProgressIsIndeterminate = true;
            Update_Busy_Status(isBusy: true, caption: "Saving");

            try
            {
                var ai = _ai;
                DataRec dr = Custom_Desc_DataRec;
                if (dr != null)
                    dr.v = Custom_Description;

                string new_name = ActivitySummaryRules.ResolveAdhocName(Custom_DescPreview);
                // When the resolved name is unchanged, nothing is persisted to the server. Only
                // the local DataRec value was set above.
                if (new_name != ai.D)
                {
                    // The rename is recorded as a user event whose state before and after are both
                    // the current state, so the status does not change.
                    UserDrivenEvent ude = await _ae.CreateUserDrivenEventInstanceAsync((int)ActivityInstance.State.PC_Accepted, 0, (int)ai.C, (int)ai.C, $"Activity renamed from '{ai.D}' to '{new_name}'.", "");
                    Rel_ActivityInstance_UserDrivenEvent rel = new Rel_ActivityInstance_UserDrivenEvent() {
                        idP = ai.id,
                        idC = ude.id
                    };
                    await _ae.CreateRelAsync(rel);

                    // A missing description or exclude-tag row is skipped, so the rename still
                    // completes.
                    if (dr != null)
                        await _ae.UpdateStringByRowIdAsync(dr.idD, Custom_Description);
                    // The stored flag is the inverse of the checkbox: an included tag stores false
                    // in the exclude row.
                    DataRec excludeDr = Custom_ExcludeTag_DataRec;
                    if (excludeDr != null)
                        await _ae.UpdateBoolByRowIdAsync(excludeDr.idD, !Custom_IncludeTag);
                    await _ae.UpdateObjDAsync(ai.id, "", new_name);

                    // The activity's name changed in place; signal the outer shell so the toolbar refreshes.
                    if (RequiresRefresh != null) RequiresRefresh(this, EventArgs.Empty);
                    // A rename returns before the savedOtherChanges branch, so RequiresRefresh
                    // fires exactly once.
                    return;
                }
                if (savedOtherChanges)
                {
                    if (RequiresRefresh != null) RequiresRefresh(this, EventArgs.Empty);
                }
            }
            finally
            {
                Update_Busy_Status(isBusy: false);
            }
        }

        public void PrepareForPublish(bool GetReadyForPdf)
        {
            if (GetReadyForPdf)
            {
                // The adhoc description editor has no place on the printed sheet.
                Custom_IsAdhocVisible = false;
            }
        }

        // Actual Hours: shown and editable while the activity is in progress and the user has team access,
        // unless the feature is gated off.
        void Refresh_ActualHours()
        {
            if (FeatureGate.IsDisabled(AppFeature.ActualHours))
            {
                ActualHours_CanEdit = false;
                IsActualHoursVisible = false;
                return;
            }
            var att = ActualHours_Att;
            // Editing is allowed only while IN_PROGRESS, with team access and an existing
            // attribute row. Hours above 0 keep the row visible read-only after that.
            bool inProgress = _ai.C == ActivityInstance.State.TL_AssignedTo_TM;
            bool hasTeamAccess = TelbevexConstants.HasTeamAccess(_session.CurrentRole);
            ActualHours_CanEdit = att != null && inProgress && hasTeamAccess;
            double hours = att?.DataRec?.vDouble() ?? 0d;
            // Format "0.##" keeps up to two decimals, so 1.5 shows as "1.5" and 2.0 as "2".
            ActualHours_Entry = hours > 0 ? hours.ToString("0.##") : string.Empty;
            IsActualHoursVisible = ActualHours_CanEdit || hours > 0;
        }

        public bool IsActualHoursGridVisible
        {
            get => _IsActualHoursGridVisible;
            set
            {
                _IsActualHoursGridVisible = value;
                OnPropertyChanged(nameof(IsActualHoursGridVisible));
                OnPropertyChanged(nameof(IsActualHoursSingleVisible));
            }
        }
        bool _IsActualHoursGridVisible;

        /// <summary>True when the single-entry display is shown instead of the per-role grid.</summary>
        public bool IsActualHoursSingleVisible => !_IsActualHoursGridVisible;

        public ObservableCollection<ActualHoursLine> ActualHoursLines { get; }

        public sealed class ActualHoursLine : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public int RelId { get; init; }
            public int AssignmentId { get; init; }
            public int RoleId { get; init; }
            public string RoleName { get; init; } = "";
            public double? Booked { get; set; }

            string _entry = "";
            /// <summary>The edited text — two-way bound by the grid rows.</summary>
            public string Entry
            {
                get => _entry;
                set { if (_entry != value) { _entry = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Entry))); } }
            }
        }

        public ObservableCollection<ActualHoursRoleOption> ActualHoursAddRoles { get; }
        public sealed record ActualHoursRoleOption(int Id, string Name);

        public ActualHoursRoleOption ActualHours_SelectedAddRole
        {
            get => _ActualHours_SelectedAddRole;
            set { _ActualHours_SelectedAddRole = value; OnPropertyChanged(nameof(ActualHours_SelectedAddRole)); }
        }
        ActualHoursRoleOption _ActualHours_SelectedAddRole;

        /// <summary>Read-only booked total label for the grid (sum of per-role booked hours).</summary>
        public string ActualHours_BookedTotalDisplay
        {
            get => _ActualHours_BookedTotalDisplay;
            set { _ActualHours_BookedTotalDisplay = value; OnPropertyChanged(nameof(ActualHours_BookedTotalDisplay)); }
        }
        string _ActualHours_BookedTotalDisplay = "";

        /// <summary>The simple-mode (single-line) line, or null when the activity has 0 or 2+ roles.</summary>
        ActualHoursLine SingleLine => ActualHoursLines.Count == 1 ? ActualHoursLines[0] : null;

        // ---- loads the per-role lines and the project roles that can still be added ----
        async Task Refresh_ActualHoursLinesAsync()
        {
            ActualHoursLines.Clear();
            ActualHoursAddRoles.Clear();
            if (FeatureGate.IsDisabled(AppFeature.ActualHours)) // no assignment fetch when the feature is gated off
            {
                IsActualHoursGridVisible = false;
                ActualHours_BookedTotalDisplay = "";
                return;
            }
            // Offline users have no data path; the grid stays hidden.
            if (_session.IsOffline)
            {
                IsActualHoursGridVisible = false;
                ActualHours_BookedTotalDisplay = "";
                return;
            }
            try
            {
                AeToolset ae = _ae;
                var rows = await ae.ListInstanceResourceAssignmentsAsync(_ai.id);
                // Assignments and project roles are fetched only when there is something to show
                // or the user can add roles. A read-only activity with no rows stays empty.
                if (rows.Count > 0 || ActualHours_CanEdit)
                {
                    // The project id falls back from the AE project to the session project and
                    // then to 0.
                    var roles = await ae.GetProjectResourceRolesAsync(_session.ProjectAE?.id ?? _session.Project?.id ?? 0);
                    // Roles with no name are labelled "Role <id>". Rows whose role is not among
                    // the project roles get the same label.
                    var labels = roles.ToDictionary(r => r.id, r => r.D ?? $"Role {r.id}");
                    foreach (var r in rows)
                    {
                        ActualHoursLines.Add(new ActualHoursLine { RelId = r.RelId, AssignmentId = r.AssignmentId, RoleId = r.ResourceRoleId,
                            RoleName = labels.TryGetValue(r.ResourceRoleId, out var n) ? n : $"Role {r.ResourceRoleId}",
                            Booked = r.ActualHours, Entry = r.ActualHours is double h && h > 0 ? h.ToString("0.##") : "" });
                    }
                    // Only roles not already assigned are offered, sorted by name. Each role can
                    // appear at most once per activity.
                    if (ActualHours_CanEdit)
                    {
                        var used = ActualHoursLines.Select(l => l.RoleId).ToHashSet();
                        foreach (var r in roles.Where(r => !used.Contains(r.id)).OrderBy(r => r.D))
                            ActualHoursAddRoles.Add(new ActualHoursRoleOption(r.id, r.D ?? ""));
                    }
                }
            }
            catch { /* swallow fetch failures — the grid stays empty */ }
            // The grid shows only for two or more lines. With one line the single entry box is
            // used, booking through SingleLine.
            IsActualHoursGridVisible = ActualHoursLines.Count > 1;
            double total = ActualHoursLines.Sum(l => l.Booked ?? 0d);
            ActualHours_BookedTotalDisplay = total > 0 ? total.ToString("0.##") : "";
            OnPropertyChanged(nameof(ActualHoursLines));
            OnPropertyChanged(nameof(ActualHoursAddRoles));
        }

        /// <summary>
        /// Persists Actual Hours: books the entry on the single assigned role when there is one,
        /// otherwise writes the "Actual Hours" system attribute; in grid mode every changed line is booked.
        /// </summary>
        public async Task ApplyActualHours()
        {
            var att = ActualHours_Att;
            if (att == null)
            {
                _notifications.Notify("Actual Hours", "This activity's data is from a server that does not yet support EVMS Actual Hours. Please try again once the platform is updated.", NotificationCategory.Error);
                return;
            }
            if (IsActualHoursGridVisible)
            {
                // Grid mode books each changed per-role line; the single entry box is ignored
                // here.
                await ApplyActualHoursLinesAsync(att);
                return;
            }

            // Parsing uses the current culture, so "1,5" is accepted where the comma is the
            // decimal separator. An empty entry fails the parse and is rejected rather than read
            // as zero.
            if (!double.TryParse(ActualHours_Entry, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double hours) || hours < 0)
            {
                _notifications.Notify("Actual Hours", "Enter a valid number of hours (0 or more).", NotificationCategory.Info);
                return;
            }

            Update_Busy_Status(isBusy: true, caption: "Saving Actual Hours");
            try
            {
                var onlyLine = SingleLine; // simple mode: one book row on the already-loaded line
                // With exactly one assigned role the hours are booked against that assignment. The
                // line's previous Booked value goes along with the new value and 3 is both the
                // line value and the total. With no roles, two or more, or an assignment id of 0,
                // the hours go to the system attribute instead.
                if (onlyLine != null && onlyLine.AssignmentId > 0)
                {
                    await _ae.BookActualHoursAsync(_ai.id, new List<BookActualHoursLineInput> { new BookActualHoursLineInput(onlyLine.AssignmentId, hours, onlyLine.Booked) }, hours);
                    onlyLine.Booked = hours;
                }
                else
                {
                await _ae.SetSystemAttNumericAsync(_ai.id, att.id, hours);
                }
                // The cached "Actual Hours" row is updated locally so the display matches without
                // a reload. A missing DataRec is created as a double.
                if (att.DataRec == null)
                    att.DataRec = new DataRec() { dt = DataAtt.DataTypes.Numeric, v = hours };
                else
                    att.DataRec.v = hours;
                // A booked value of 0 shows as an empty box, the same as Refresh_ActualHours does.
                ActualHours_Entry = hours > 0 ? hours.ToString("0.##") : string.Empty;
            }
            finally
            {
                Update_Busy_Status(isBusy: false);
            }
        }

        /// <summary>Books every changed per-role line, then caches the total on the "Actual Hours" row so the single display and the grid agree.</summary>
        async Task ApplyActualHoursLinesAsync(DataAtt att)
        {
            // Parse every line before any server call, so one bad entry ("abc") writes nothing.
            var writes = new List<(ActualHoursLine Line, double Value)>();
            // An empty entry counts as 0. A line with no booking and no entry is therefore
            // skipped, while clearing a booked line writes 0.
            foreach (var line in ActualHoursLines)
            {
                string text = (line.Entry ?? "").Trim();
                double v = 0;
                if (text.Length > 0 && (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out v) || v < 0))
                {
                    _notifications.Notify("Actual Hours", $"'{line.RoleName}': enter a valid number of hours (0 or more).", NotificationCategory.Info);
                    return;
                }
                // A line is written when its value changed, or when a value is entered on a line never booked before.
                bool persist = Math.Abs(v - (line.Booked ?? 0)) > 0.0001;
                // Entering "0" on a never-booked line still writes, so the booking exists on the
                // server even though the value did not change from the implied 0.
                bool firstBooking = text.Length > 0 && line.Booked == null;
                if (!persist && !firstBooking) continue;
                writes.Add((line, v));
            }

            Update_Busy_Status(isBusy: true, caption: "Saving Actual Hours");
            try
            {
                // The total uses the new values of the written lines and the booked values of the rest.
                double total = ActualHoursLines.Sum(l => writes.Any(w => w.Line == l) ? writes.First(w => w.Line == l).Value : (l.Booked ?? 0d));
                if (writes.Count > 0)
                {
                    // Each item carries the line's old Booked value alongside the new one. Booked
                    // is only overwritten after the server call returns.
                    var items = writes.Select(w => new BookActualHoursLineInput(w.Item1.AssignmentId, w.Value, w.Item1.Booked)).ToList();
                    await _ae.BookActualHoursAsync(_ai.id, items, total);
                    foreach (var (line, v) in writes) line.Booked = v;
                }
                // The cached total is written even with no changed lines.
                if (att.DataRec == null)
                    att.DataRec = new DataRec() { dt = DataAtt.DataTypes.Numeric, v = total };
                else
                    att.DataRec.v = total;
                // The grid total and the single entry are set from the same total, so switching
                // displays shows the same number.
                ActualHours_BookedTotalDisplay = total > 0 ? total.ToString("0.##") : "";
                ActualHours_Entry = total > 0 ? total.ToString("0.##") : string.Empty;
            }
            finally
            {
                Update_Busy_Status(isBusy: false);
            }
        }

        /// <summary>Add the chosen role to this activity, then reload the grid.</summary>
        public async Task AddActualHoursRoleAsync()
        {
            var pick = ActualHours_SelectedAddRole;
            if (pick == null) return;
            Update_Busy_Status(isBusy: true, caption: "Adding role...");
            try
            {
                // The new assignment is created with 0 hours, and the current line count is passed
                // as its position, so it goes after the existing lines.
                await _ae.CreateInstanceResourceAssignmentAsync(_ai.id, pick.Id, 0d, ActualHoursLines.Count);
                ActualHours_SelectedAddRole = null;
                await Refresh_ActualHoursLinesAsync();
            }
            finally
            {
                Update_Busy_Status(isBusy: false);
            }
        }

        public async Task Refresh()
        {
            // The view model stays disabled for the whole refresh and becomes visible only at the
            // end.
            IsEnabled = false;

            // only Project Control gets the ruleset as a link
            if (_session.CurrentRole == TelbevexConstants.TelbevexRoles.PC)
            {
                IsRulesetLabelVisible = false;
                IsRulesetLinkVisible = true;
            }
            else
            {
                IsRulesetLabelVisible = true;
                IsRulesetLinkVisible = false;
            }

            Ruleset_Name = _ar.D;

            // The loaded ruleset carries no requirement list; it is read from the ruleset's
            // qualification links (their AE copies), as the activity-type editor stores them.
            _ar.QualificationRequirements ??= (await _ae.GetObjsAsync((await _ae.GetRelMatchesAsync(
                new Rel_ActivityRuleset_UserQualificationType { idP = _ar.id })).Select(r => r.idC).ToList()))
                .OfType<UserQualificationType>().ToList();

            if (_ar.QualificationRequirements != null && _ar.QualificationRequirements.Count > 0)
            {
                QualificationRequirements_Description = string.Join(", ", _ar.QualificationRequirements.Select(q => q.DisplayName));
                AreQualificationRequirementsVisible = true;
            }
            else
            {
                AreQualificationRequirementsVisible = false;
            }

            await Refresh_Recurring();

            await Refresh_TeamsAndDueDates();

            // This passes false so the stored description, tag flag and edit permission are
            // loaded. It relies on _exec, which was set by Refresh_TeamsAndDueDates above.
            Refresh_CustomPreview(false);

            // This must run before the lines fetch, which reads ActualHours_CanEdit.
            Refresh_ActualHours();

            await Refresh_ActualHoursLinesAsync(); // multi-role grid binds the fetched list

            TeamMemberAssignments = _afl.AssignedTeamMembers;
            AssignedUserCategory = _afl.AssignedUserCategory;
            OnPropertyChanged(nameof(TeamMemberAssignments));
            OnPropertyChanged(nameof(AssignedUserCategory));
            OnPropertyChanged(nameof(IsAssignedToCategory));
            OnPropertyChanged(nameof(IsAssignedToTeamMembers));
            OnPropertyChanged(nameof(AssignmentDisplayText));

            ShowTeamMemberAssignments = IsAssignedToCategory || IsAssignedToTeamMembers;
            OnPropertyChanged(nameof(ShowTeamMemberAssignments));
            OnPropertyChanged(nameof(HasDetailRows));

            ActivityStateForAppScope action_desc = _session.GetActivityStateForAppScope(_ai.C);

            Status_Description1 = action_desc?.short_name ?? _ai.C.ToString();
            
            // A missing session user passes 0 as the id.
            Status_Description2 =  AssignedToYouWording.For(action_desc?.long_description, _session.UserAE?.id ?? 0,
                TeamMemberAssignments?.Select(u => u.id),
                IsAssignedToCategory);


            OnPropertyChanged(nameof(Status_Description1));
            OnPropertyChanged(nameof(Status_Description2));

            await LoadLastCommentAsync();
            Refresh_DueDateSentence();

            OnPropertyChanged(nameof(Ruleset_Name));
            OnPropertyChanged(nameof(IsRulesetLabelVisible));
            OnPropertyChanged(nameof(IsRulesetLinkVisible));

            IsEnabled = true;
            IsVisible = true;
        }

        void Refresh_CustomPreview(bool previewTextOnly)
        {
            // Only adhoc rulesets get the custom-description editor.
            if (!ActivitySummaryRules.IsAdhoc(_ar))
            {
                Custom_IsAdhocVisible = false;
                return;
            }

            Custom_IsAdhocVisible = true;
            if (!previewTextOnly)
            {
                // Edit rights depend on the execution team from Refresh_TeamsAndDueDates, where
                // null means there is none.
                Custom_CanEdit = ActivitySummaryRules.CanEditAdhocName(_session.CurrentRole, _session.TeamAE?.id ?? 0, _exec);

                var storedDescription = ActivitySummaryRules.StoredCustomDescription(_ai);
                // An empty stored description leaves any text already typed in place.
                if (storedDescription.Length > 0)
                    Custom_Description = storedDescription;

                Custom_IncludeTag = ActivitySummaryRules.StoredIncludeTag(_ai);
            }

            Custom_DescPreview = ActivitySummaryRules.AdhocNamePreview(_ar.Verb, Custom_IncludeTag, _afl.DadWrapper?.Obj?.D, Custom_Description);
            
        }

        async Task Refresh_Recurring()
        {
            if (_ar.B != ActivityRuleset.Category.Recurring)
            {
                IsRecurringVisible = false;
                return;
            }

            IsRecurringVisible = true;
            // A RecurringInterval of -1 is taken to mean the ruleset's system data is not loaded
            // yet, so it is fetched before the recurrence is read.
            if (_ar.RecurringInterval == -1)
                _ar.SystemAtts = await _ae.GetSystemDataRecsAsync(_ar);

            var rs = ActivitySummaryRules.Recurrence(_ai, _ar);
            Recurring_Description = rs?.Description ?? string.Empty;
            Recurring_Index = rs?.Sequence ?? string.Empty;
        }

        async Task Refresh_TeamsAndDueDates()
        {
            bool hasProcessedProject = false;
            TeamAssignments = new List<TeamAssignmentViewModel>();

            var _sw = new System.Diagnostics.Stopwatch();
            _sw.Start();
            TeamAssignmentViewModel tvm;
            foreach (ActivityAssignmentAndPlan aap in _ai.Assignments)
            {
                tvm = new TeamAssignmentViewModel(_ae, _telbevex, _files, _session);
                await tvm.Init(aap, _ai, _ar);
                TeamAssignments.Add(tvm);
                
                // Any ProcessedProject assignment suppresses the synthetic project assignment
                // below.
                if ((int)aap.Parent.A == (int)ObjTypes.Project)
                    hasProcessedProject = true;
            }

            _exec = ActivitySummaryRules.ExecutionTeam(_ai); // null => no execution team

            System.Diagnostics.Trace.TraceInformation($"Refresh_TeamsAndDueDates - Created TeamAssignmentViewModels: ({_sw.ElapsedMilliseconds}ms)");
            _sw.Restart();

            if (!hasProcessedProject)
            {
                tvm = new TeamAssignmentViewModel(_ae, _telbevex, _files, _session);
                // Without a ProcessedProject assignment (type 601), a synthetic one for the session's
                // project stands in so the assigned-project label still shows.
                ActivityAssignmentAndPlan projAAP = WorkflowSteps.SyntheticProjectAssignment(_session.Project);
                await tvm.Init(projAAP, _ai, _ar);
                TeamAssignments.Add(tvm);

                System.Diagnostics.Trace.TraceInformation($"Refresh_TeamsAndDueDates - Added project ActivityAssignmentAndPlan: ({_sw.ElapsedMilliseconds}ms)");
                _sw.Restart();
            }

            // The first and last flags are set after the synthetic entry is added, so it can be
            // the last one.
            for (int i = 0; i < TeamAssignments.Count; i++)
            {
                TeamAssignments[i].IsFirst = i == 0;
                TeamAssignments[i].IsLast  = i == TeamAssignments.Count - 1;
            }

            OnPropertyChanged(nameof(TeamAssignments));
            // This is set last because its setter also raises ActiveTeamName over the finished
            // list.
            AreTeamAssignmentsVisible = TeamAssignments.Count > 0;
        }
    }
}
