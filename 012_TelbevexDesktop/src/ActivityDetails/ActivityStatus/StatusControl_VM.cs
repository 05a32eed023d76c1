/*
 * Builds the status panel for one loaded activity. The constructor takes the activity and ruleset
 * from the fully loaded wrapper, and Refresh then fills the ruleset, qualification, recurring,
 * team assignment, custom ad hoc name and state text in a fixed order. Refresh_TeamsAndDueDates
 * must run before Refresh_CustomPreview(false), because it records the responsible team in _exec,
 * and that team decides whether team supervisors and external users may edit the ad hoc
 * description. The Custom_Description and Custom_IncludeTag setters recompute only the preview
 * name. ApplyCustomDescription writes the description, the tag flag, an audit event and the new
 * name through the AE pipe, then raises RequiresRefresh so the owner reloads.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Ext.ADO;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.WpfInterop;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Base.TelbevexConstants;
using Binding = System.Windows.Data.Binding;

namespace Telbevex.Desktop.ActivityDetails.ActivityStatus
{
    public class StatusControl_VM : Base_VM
    {
        public string Status_Description1 { get; set; }
        public string Status_Description2 { get; set; }
        public string Ruleset_Name { get; set; }
        public Visibility Ruleset_LabelVisibility { get; set; }
        public Visibility Ruleset_LinkVisibility { get; set; }
        /// <summary>
        /// Falls back to an empty string when either the wrapper or its activity is null, so a
        /// binding never receives null.
        /// </summary>
        public string ActivityName
        {
            get
            {
                return _afl?.Activity?.D ?? string.Empty;
            }
        }
        public string id { get; set; }
        #region Custom stuff that probably shouldn't be here
        private string _Custom_Description;
        /// <summary>
        /// Acts only when the value really changes, then rebuilds just the preview text. When
        /// Refresh_CustomPreview(false) assigns this property, the setter re-enters
        /// Refresh_CustomPreview(true) before the outer call finishes.
        /// </summary>
        public string Custom_Description
        {
            get
            {
                return _Custom_Description;
            }
            set
            {
                if (_Custom_Description != value)
                {
                    _Custom_Description = value;
                    RaisePropertyChanged("Custom_Description");
                    Refresh_CustomPreview(true);
                }
            }
        }

        private string _Custom_DescPreview;
        public string Custom_DescPreview
        {
            get
            {
                return _Custom_DescPreview;
            }
            set
            {
                _Custom_DescPreview = value;
                RaisePropertyChanged("Custom_DescPreview");
            }
        }

        private bool _Custom_IsAdhocVisible;
        public bool Custom_IsAdhocVisible
        {
            get
            {
                return _Custom_IsAdhocVisible;
            }
            set
            {
                _Custom_IsAdhocVisible = value;
                RaisePropertyChanged("Custom_IsAdhocVisible");
            }
        }

        private bool _Custom_CanEdit;
        public bool Custom_CanEdit
        {
            get
            {
                return _Custom_CanEdit;
            }
            set
            {
                _Custom_CanEdit = value;
                RaisePropertyChanged("Custom_CanEdit");
            }
        }
        /// <summary>
        /// Holds the inverse of the stored exclude-tag flag; ApplyCustomDescription writes
        /// !Custom_IncludeTag back. A change also rebuilds the preview, since it decides whether
        /// the tag appears in the name.
        /// </summary>
        private bool _Custom_IncludeTag;
        public bool Custom_IncludeTag
        {
            get
            {
                return _Custom_IncludeTag;
            }
            set
            {
                if (_Custom_IncludeTag != value)
                {
                    _Custom_IncludeTag = value;
                    RaisePropertyChanged("Custom_IncludeTag");
                    Refresh_CustomPreview(true);
                }
            }
        }
        #endregion

        #region Recurring stuff
        private string _Recurring_Description;
        public string Recurring_Description
        {
            get
            {
                return _Recurring_Description;
            }
            set
            {
                _Recurring_Description = value;
                RaisePropertyChanged("Recurring_Description");
            }
        }

        private string _Recurring_Index;
        public string Recurring_Index
        {
            get
            {
                return _Recurring_Index;
            }
            set
            {
                _Recurring_Index = value;
                RaisePropertyChanged("Recurring_Index");
            }
        }

        /// <summary>
        /// Starts false in the constructor and becomes true only at the end of a successful
        /// Refresh.
        /// </summary>
        private bool _IsVisible;
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        private Visibility _Recurring_Visibility;
        public Visibility Recurring_Visibility
        {
            get
            {
                return _Recurring_Visibility;
            }
            set
            {
                _Recurring_Visibility = value;
                RaisePropertyChanged("Recurring_Visibility");
            }
        }
        #endregion

        #region User comments and qualification requirements
        /// <summary>
        /// These auto-properties raise no notifications themselves; Refresh raises them explicitly
        /// after assigning.
        /// </summary>
        public Visibility TeamMemberAssignmentsVisibility { get; set; }
        public List<User> TeamMemberAssignments { get; set; }
        public string AssignedUserCategory { get; set; }
        /// <summary>
        /// A category assignment takes precedence. With a category "X" and two team members,
        /// IsAssignedToCategory is true and IsAssignedToTeamMembers is false.
        /// </summary>
        public bool IsAssignedToCategory => !string.IsNullOrEmpty(AssignedUserCategory);
        public bool IsAssignedToTeamMembers => !IsAssignedToCategory && TeamMemberAssignments != null && TeamMemberAssignments.Count > 0;
        /// <summary>
        /// Null whenever there is no category, so team-member-only assignments get no text here.
        /// </summary>
        public string AssignmentDisplayText => IsAssignedToCategory ? $"User Category: {AssignedUserCategory}" : null;

        private string _QualificationRequirements_Description;
        public string QualificationRequirements_Description
        {
            get
            {
                return _QualificationRequirements_Description;
            }
            set
            {
                _QualificationRequirements_Description = value;
                RaisePropertyChanged("QualificationRequirements_Description");
            }
        }
        private Visibility _QualificationRequirements_Visibility;
        public Visibility QualificationRequirements_Visibility
        {
            get
            {
                return _QualificationRequirements_Visibility;
            }
            set
            {
                _QualificationRequirements_Visibility = value;
                RaisePropertyChanged("QualificationRequirements_Visibility");
            }
        }
        #endregion
        public List<TeamAssignment_VM> TeamAssignments { get; set; }

        private Visibility _TeamAssignmentsVisibility;
        public Visibility TeamAssignmentsVisibility
        {
            get
            {
                return _TeamAssignmentsVisibility;
            }
            set
            {
                _TeamAssignmentsVisibility = value;
                RaisePropertyChanged("TeamAssignmentsVisibility");
            }
        }
        /// <summary>
        /// Raised after a successful rename, with null event args; DataRowsAndActivityStatus_VM
        /// forwards it to its own listeners.
        /// </summary>
        public event EventHandler RequiresRefresh;

        /// <summary>
        /// Null when _ai is null; otherwise this is the record in the ad hoc description slot of
        /// the activity's system attributes.
        /// </summary>
        private DataRec Custom_Desc_DataRec
        {
            get
            {
                return _ai?.SystemAtts[ActivityInstance.ATPos_AdhocActivityDescription].DataRec;
            }
        }
        private DataRec Custom_ExcludeTag_DataRec
        {
            get
            {
                return _ai?.SystemAtts[ActivityInstance.ATPos_ExcludeTagInActName].DataRec;
            }
        }

        private ActivityInstance _ai;

        public ActivityInstance ai //this is public on purpose
        {
            get { return _ai; }
            set { _ai = value; RaisePropertyChanged("ai"); }
        }

        /// <summary>
        /// Taken from the loaded wrapper in the constructor; Refresh_Recurring may replace its
        /// SystemAtts later.
        /// </summary>
        public ActivityRuleset _ar { get; private set; }
        private CachedImages _ci;

        private ActivityFullyLoaded _afl;
        /// <summary>
        /// Set by Refresh_TeamsAndDueDates to a Team that is the parent of a Responsible
        /// assignment; when several qualify, the last one in the loop wins.
        /// </summary>
        private Team _exec;

        /// <summary>
        /// Dereferences afl and afl.Activity directly, so neither may be null.
        /// </summary>
        public StatusControl_VM(ActivityFullyLoaded afl)
        {
            _afl = afl;
            _ai = afl.Activity;
            _ar = afl.ActivityRuleset;

            _ci = new CachedImages();
            id = _ai.id.ToString();

            IsEnabled = true;
            IsVisible = false;
        }

        /// <summary>
        /// Asks for confirmation first, because the owner's refresh discards other unsaved edits.
        /// The busy state is cleared in finally, and exceptions are not caught here, so they reach
        /// the caller.
        /// </summary>
        public async Task ApplyCustomDescription()
        {
            var msg = Display2.QuestionDialog("Are you sure?", "This action will rename and refresh this activity. If you have made any other unsaved data changes they will be lost.");
            if (msg != MessageBoxResult.Yes) { return; }

            this.ProgressIsIndeterminate = true;
            Update_Busy_Status(true, "Saving");
            try
            {
                ActivityInstance ai = _ai;
                ActivityRuleset ar = _ar;
                string name_optNumOptDescr = "";

                // Changes only the local record value; the server copy is written further down,
                // and only when the name changes.
                Custom_Desc_DataRec.v = Custom_Description;
                // It is this transformed preview, not the raw preview, that is compared with ai.D
                // and stored as the new name.
                string new_name = Module1.ReturnSQLString(Custom_DescPreview);

                // When the transformed preview equals the current name, no server call is made and
                // no refresh is requested.
                if (new_name != ai.D)
                {
                    // Records the audit event first and links it to the activity, so the rename
                    // shows in the activity's history.
                    UserDrivenEvent evt = await UnsortedCalls.CreateUserDrivenEventInstance(GeneralContext.pipeAE, AuditHistoryEvent_ActivityRenamed, 0, ai.C, ai.C, $"Activity renamed from '{ai.D}' to '{new_name}'.");
                    Rel_ActivityInstance_UserDrivenEvent rel = new Rel_ActivityInstance_UserDrivenEvent() { idP = ai.id, idC = evt.id };
                    await RelCalls.Create(GeneralContext.pipeAE, rel);
                    await DataRecCalls.UpdateString(GeneralContext.pipeAE, Custom_Desc_DataRec.idD, Custom_Description);
                    await DataRecCalls.UpdateBool(GeneralContext.pipeAE, Custom_ExcludeTag_DataRec.idD, !Custom_IncludeTag);
                    await ObjCalls.UpdateD(GeneralContext.pipeAE, ai.id, name_optNumOptDescr, new_name);
                    RequiresRefresh?.Invoke(this, null);
                }
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// Only hides the ad hoc section when preparing for PDF; passing false leaves the current
        /// visibility unchanged.
        /// </summary>
        public void PrepareForPublish(bool GetReadyForPdf)
        {
            if (GetReadyForPdf)
            {
                Custom_IsAdhocVisible = false;
            }
        }


        /// <summary>
        /// IsEnabled stays false if any step throws, because it is set back to true only at the
        /// end.
        /// </summary>
        public async Task Refresh()
        {
            IsEnabled = false;
            // PMSuper users see the ruleset as a link; every other role sees a plain label.
            if (App.CurrentRole == Telbevex.Base.TelbevexConstants.TelbevexRoles.PMSuper)
            {
                this.Ruleset_LabelVisibility = Visibility.Collapsed;
                this.Ruleset_LinkVisibility = Visibility.Visible;
            }
            else
            {
                this.Ruleset_LabelVisibility = Visibility.Visible;
                this.Ruleset_LinkVisibility = Visibility.Collapsed;
            }

            Ruleset_Name = _ar.D;

            // For example, two requirements with display names "A" and "B" give "A, B". With none,
            // only the visibility changes and the old description text stays.
            if (_ar.QualificationRequirements != null && _ar.QualificationRequirements.Count > 0)
            {
                QualificationRequirements_Description = string.Join(", ", _ar.QualificationRequirements.Select(q=>q.DisplayName));
                QualificationRequirements_Visibility = Visibility.Visible;
            }
            else
            {
                QualificationRequirements_Visibility = Visibility.Collapsed;
            }

            await Refresh_Recurring();


            // Must finish before Refresh_CustomPreview(false), which reads the _exec value this
            // call sets.
            await Refresh_TeamsAndDueDates();

            Refresh_CustomPreview(false);

            TeamMemberAssignments = _afl.AssignedTeamMembers;
            AssignedUserCategory = _afl.AssignedUserCategory;

            // Raised by hand because the assignment properties are plain auto-properties or
            // expression-bodied ones.
            RaisePropertyChanged("TeamMemberAssignments");
            RaisePropertyChanged("AssignedUserCategory");
            RaisePropertyChanged("IsAssignedToCategory");
            RaisePropertyChanged("IsAssignedToTeamMembers");
            RaisePropertyChanged("AssignmentDisplayText");
            // Shown when either a category or at least one team member is assigned.
            TeamMemberAssignmentsVisibility = (IsAssignedToCategory || IsAssignedToTeamMembers)
                ? Visibility.Visible : Visibility.Collapsed;
            RaisePropertyChanged("TeamMemberAssignmentsVisibility");

            // Looks up the state by the activity's C value; the long description is wrapped in
            // brackets on the second line.
            ActivityStateForAppScope asfas = App.CurrentScopeContainer.GetActivityStateForAppScope(_ai.C);
            Status_Description1 = asfas.short_name;
            Status_Description2 = "(" + asfas.long_description + ")";

            IsEnabled = true;
            IsVisible = true;
        }
        /// <summary>
        /// Returns early and hides the ad hoc section for any ruleset category other than Ad_Hoc.
        /// Passing false also recomputes edit rights and reloads the description and tag flag from
        /// the stored records; passing true rebuilds only the preview text.
        /// </summary>
        private void Refresh_CustomPreview(bool previewTextOnly)
        {
            if (_ar.B != ActivityRuleset.Category.Ad_Hoc)
            {
                Custom_IsAdhocVisible = false;
                return;
            }
            else
            {
                Custom_IsAdhocVisible = true;
            }

            if (previewTextOnly == true)
            {
                //dont pull from the database again...
            }
            else
            {
                Custom_CanEdit = false;
                TelbevexRoles role = App.CurrentRole;

                // Admin and PMSuper can always edit. TmSuper and ExternalUser can edit only when
                // the current team is the responsible team, and every other role cannot.
                switch (role)
                {
                    case TelbevexRoles.Admin:
                    case TelbevexRoles.PMSuper:
                        Custom_CanEdit = true;
                        break;
                    case TelbevexRoles.TmSuper:
                    case TelbevexRoles.ExternalUser:
                        if (_exec != null && GeneralContext.teamAE.id == _exec.id)
                        {
                            Custom_CanEdit = true;
                        }
                        break;
                }//end switch
                // The && binds tighter than ||, so the description loads when an editor has a
                // non-null value or when the stored string is non-empty. A non-editor with an
                // empty stored string leaves Custom_Description untouched.
                if (Custom_Desc_DataRec != null && (Custom_CanEdit == true && Custom_Desc_DataRec.v != null || Custom_Desc_DataRec.vString().Length > 0))
                {
                    Custom_Description = Custom_Desc_DataRec.vString();
                }

                // The tag is included unless the exclude flag is present and true; a missing
                // record or a null value counts as included.
                if (Custom_ExcludeTag_DataRec == null || Custom_ExcludeTag_DataRec.v == null || Custom_ExcludeTag_DataRec.vBoolean() == false)
                {
                    Custom_IncludeTag = true;
                }
                else
                {
                    Custom_IncludeTag = false;
                }
            }

            // Uses the name of the linked object only when the tag is wanted and a SimWrapper
            // exists; otherwise the tag stays null.
            string tag = null;
            if (Custom_IncludeTag == true)
            {
                if (_afl.SimWrapper != null)
                {
                    tag = _afl.SimWrapper.Obj.D;
                }
            }

            string description = null;
            // An empty description is passed as null, the same as no description.
            if (Custom_Description != null && Custom_Description.Length > 0)
            {
                description = Custom_Description;
            }
            Custom_DescPreview = ActivityInstance.GetAdhocName(_ar.Verb, tag, description);
        }

        /// <summary>
        /// Hides the recurring section for any category other than Recurring; otherwise it reads
        /// the enabled flag, index and last-performed date from the activity's system attributes.
        /// </summary>
        private async Task Refresh_Recurring()
        {
            if (_ar.B != ActivityRuleset.Category.Recurring)//category
            {
                Recurring_Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                // the ruleset is sometimes loaded without its system attributes
                if (_ar.RecurringInterval == -1)
                {
                    _ar.SystemAtts = await ObjCalls.GetSystemDataRecs(GeneralContext.pipeAE, _ar);
                }
                
                Recurring_Visibility = Visibility.Visible;
            }

            DataRec enabled_DR = _ai.SystemAtts[ActivityInstance.ATPos_Recurring_Enabled].DataRec;
            DataRec Index_DR = _ai.SystemAtts[ActivityInstance.ATPos_Recurring_Index].DataRec;
            DataRec LastPerformedExecution_DR = _ai.SystemAtts[ActivityInstance.ATPos_Recurring_LastPerformed].DataRec;

            // Read after the possible reload above, so -1 is replaced by the real interval when
            // the attributes load.
            int interval = _ar.RecurringInterval;
            string intervalName;

            // Maps codes 1 to 7 to names; for example, 4 gives "Monthly", and any other value,
            // including -1, gives "unknown".
            switch (interval)
            {
                case 1: intervalName = "Daily"; break;
                case 2: intervalName = "Weekly"; break;
                case 3: intervalName = "Fortnightly"; break;
                case 4: intervalName = "Monthly"; break;
                case 5: intervalName = "Quarterly"; break;
                case 6: intervalName = "Bi-annually"; break;
                case 7: intervalName = "Annually"; break;
                default: intervalName = "unknown"; break;
            }

            // An enabled recurrence without a last-performed date gets an extra warning line; a
            // disabled one is described as completed.
            if (enabled_DR.vBoolean() == true)
            {
                if (LastPerformedExecution_DR.vDate() == null)
                {
                    Recurring_Description = "This is a recurring activity that recurs '" + intervalName + "'." + Environment.NewLine + "There has been a problem determining when this activity is next scheduled to occur";
                }
                else
                {
                    Recurring_Description = "This is a recurring activity that recurs '" + intervalName + "'.";
                }
            }
            else
            {
                Recurring_Description = "This is a '" + intervalName + "' recurring activity that has been completed.";
            }

            Recurring_Index = Index_DR.vString();

        }

        /// <summary>
        /// Replaces TeamAssignments with a new list, awaiting each TeamAssignment_VM's Init in
        /// turn, and notes whether any assignment's parent is of the project type.
        /// </summary>
        private async Task Refresh_TeamsAndDueDates()
        {
            bool hasProcessedProject = false;

            TeamAssignments = new List<TeamAssignment_VM>();

            // Used only for the timing trace messages.
            Stopwatch _sw = new Stopwatch();
            _sw.Start();

            TeamAssignment_VM tvm;

            foreach (ActivityAssignmentAndPlan aap in _ai.Assignments)
            {
                tvm = new TeamAssignment_VM();
                await tvm.Init(aap, _ai, _ar);
                TeamAssignments.Add(tvm);

                // Compares the parent's A value, cast to int, with the project constant, so the
                // project is added only once below.
                if ((int)aap.Parent.A == TelbevexConstants.AssUnassArngAudiT__Project)
                {
                    hasProcessedProject = true;
                }

                // Only a Responsible assignment whose parent is a Team sets _exec; other parents
                // are ignored.
                if (aap.Assignment.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.Responsible)
                {
                    if (aap.Parent is Team)
                    {
                        _exec = (Team)aap.Parent;
                    }
                }
            }
            Trace.TraceInformation($"Refresh_TeamsAndDueDates - Created TeamAssignment_VMs: ({_sw.ElapsedMilliseconds}ms)");
            _sw.Restart();

            // The synthesized entry has null Plan and Assignment, so TeamAssignment_VM.Init
            // receives a project-only row.
            if (hasProcessedProject == false)
            {
                //we need to always add the project, if it didn't already exist within the assignments

                ActivityAssignmentAndPlan aap = new ActivityAssignmentAndPlan()
                {
                    Parent = GeneralContext.proj,
                    Plan = null,
                    Assignment = null
                };

                tvm = new TeamAssignment_VM();
                await tvm.Init(aap, _ai, _ar);
                TeamAssignments.Add(tvm);
                Trace.TraceInformation($"Refresh_TeamsAndDueDates - Added project ActivityAssignmentAndPlan: ({_sw.ElapsedMilliseconds}ms)");
                _sw.Restart();
            }
        }
    }
}
