/*
 * Models one activity instance: an Obj whose B holds an ActivityRuleset.Category and whose C holds
 * a workflow State. Typed properties keep their values in a fixed list of ten system attributes
 * that the SystemAtts getter builds on first read. Each proxy reads or writes the DataAtt at the
 * position named by SysAttIdx, so the list order and the enum values must stay in step. The
 * assignment list drives two methods: one tests whether a team must complete the instance, and the
 * other moves C into a sign-off state for a checking team. GetStateDescription turns a State into
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.Objects
{
    public class ActivityInstance : Obj
    {
        #region State
        /// <summary>
        /// Stored in the base integer C through the C property. GetStateDescription maps each
        /// member to text, and UpdateStateToAccomodateCheckingStatus sets C to one of the two
        /// SIGNOFF members.
        /// </summary>
        public enum State
        {
            None = 0,
            PC_Created = 1,
            TL_AssignedTo_TM = 2,
            TM_DoneAndAwaitingCheckBy_TL = 3,
            TM_FlaggedFor_TL = 4,
            TL_EscalatedTo_PC = 5,
            PC_NeedsFinalApproval = 6,
            PC_Accepted = 7,
            FailedAndFlagged_TL = 8,
            TL_FailedAndReturnedTo_TM = 9,
            PC_AllocatedTo_TL = 10,
            TL_ExecutionTeamApprovedNeedsCheckingTeams = 11,
            SIGNOFF_FutureSignOff = 12,
            SIGNOFF_ThisTeamNeedsToSignOff = 13,
            NeedsToBeReviewedAgain_TL = 15,
            ToBeDeleted = 16
        }

        public const int highest_state_index = 18;
        #region attributes
        /// <summary>
        /// Backing list for InstanceAtts; it is null until first read.
        /// </summary>
        protected List<DataAtt> _InstanceAtts;
        /// <summary>
        /// These are positions in the SystemAtts list, not attribute ids. Each value must equal the
        /// index at which the SystemAtts getter adds the matching DataAtt; for example DueDate = 8
        /// is the ninth entry, whose id is 1029. Reordering either side maps a property to the
        /// wrong attribute without any error.
        /// </summary>
        public enum SysAttIdx
        {
            IsRecurring=0,
            RecurringDueDate=1,
            RecurringInstance=2,
            CustomExcludeTag=3,
            ExportedAtTimestamp=4,
            ReviewedAtTimestamp=5,
            CustomDescription=6,
            ActualHours=7,
            DueDate=8,      // DataRec.Date=due date
            DueDateSource=9 // matches DueDateSources int @ v.Double
        }

        /// <summary>Reserved DataRec row ids for the due date system attributes.</summary>
        public const int DueDateAttId       = 1029;
        /// <summary>
        /// Used as the id of the entry at position 9; DueDateAttId is the id of the entry at
        /// position 8.
        /// </summary>
        public const int DueDateSourceAttId = 1030;

        /// <summary>
        /// Kept as a number in the DueDateSource attribute's DataRec and read back by the
        /// DueDateSource property; a missing record reads as Unset.
        /// </summary>
        public enum DueDateSources
        {
            Unset=0,
            Derived=1,
            Overridden=2,
            Standalone=3
        }

        #endregion attributes
        #region - B
        /// <summary>
        /// Exposes the base integer B as an ActivityRuleset.Category by a plain cast both ways, so
        /// an integer outside the enum is kept as it is.
        /// </summary>
        public virtual ActivityRuleset.Category B { get { return (ActivityRuleset.Category)base.B; } set { base.B = (int)value; } }
        #endregion

        #region - C
        /// <summary>
        /// The same cast wrapper over the base integer C, typed as State.
        /// </summary>
        public virtual ActivityInstance.State C { get { return (ActivityInstance.State)base.C; } set { base.C = (int)value; } }
        #endregion

        #region InstAtts
        /// <summary>
        /// Never returns null; setting null makes the next read create an empty list.
        /// </summary>
        public virtual List<DataAtt> InstanceAtts { get { if (_InstanceAtts == null) _InstanceAtts = new List<DataAtt>(); return _InstanceAtts; } set { _InstanceAtts = value; } }
        #endregion
        #region localOnly
        public int? Execution_teamTelbevex_id { get; set; }

        /// <summary>Last user-driven event on this instance.</summary>
        public int LastUserDrivenEvent_id { get; set; }

        public long? LastModifiedDateTicks { get; set; }

        #region Chronos / cascade planning
        public long? DueDate_planned { get; set; }
        public long? FinishDate_planned { get; set; }
        public long? FinishDate_actual { get; set; }
        public long? StartDate_planned { get; set; }
        #endregion
        #endregion

        public string TypePath { get; set; }

        #region today-board derived properties
        /// <summary>Planned due date from SystemAtts[DueDate].DataRec.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? DueDate
        {
            get
            {
                // Reads by position, not by id. A list with fewer than nine entries gives null
                // instead of an out-of-range exception, and so does a missing DataRec.
                const int idx = (int)SysAttIdx.DueDate;
                if (SystemAtts == null || SystemAtts.Count <= idx) return null;
                return SystemAtts[idx].DataRec?.vDate();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public DueDateSources DueDateSource
        {
            get
            {
                const int idx = (int)SysAttIdx.DueDateSource;
                if (SystemAtts == null || SystemAtts.Count <= idx) return DueDateSources.Unset;
                var rec = SystemAtts[idx].DataRec;
                if (rec == null) return DueDateSources.Unset;
                // The stored double is cast to int, which drops any fraction, and then to the
                // enum. So 2.0 and 2.9 both read as Overridden, and a number outside the enum is
                // returned unchecked.
                return (DueDateSources)(int)rec.vDouble();
            }
        }

        /// <summary>
        /// Null means no assignments; IsThisMyExecutionTeam then returns false and
        /// UpdateStateToAccomodateCheckingStatus leaves C unchanged.
        /// </summary>
        public List<ActivityAssignmentAndPlan> Assignments { get; set; }
        /// <summary>User-driven event history.</summary>
        public List<UserDrivenEvent> UserDrivenEvents { get; set; }

        #endregion

        public static string GetAdhocName(string verb, string xo_D, string custom)
        {
            // Builds "verb:" and then appends xo_D and custom, each after a space, when they are
            // present; custom is also skipped when it is empty. With verb Inspect, xo_D Pump and
            // custom null, the result is "Inspect: Pump". A null verb still leaves the leading
            // colon.
            var s = $"{verb}:";
            if (xo_D != null) s += $" {xo_D}";
            if (custom != null && custom.Length > 0) s += $" {custom}";
            return s;
        }

        public override AppIcon GetIcon() { return AppIcon.Activity; }

        #region UI Methods
        /// <summary>
        /// Several states share one label; for example PC_AllocatedTo_TL and TL_AssignedTo_TM both
        /// read In Progress. A value with no case falls to Enum.ToString, which gives the member
        /// name or, for a value with no member such as 14, the digits.
        /// </summary>
        public static string GetStateDescription(ActivityInstance.State c)
        {
            switch (c)
            {
                case State.PC_Created:
                    return "New";
                case State.PC_AllocatedTo_TL:
                case State.TL_AssignedTo_TM:
                    return "In Progress";
                case State.PC_Accepted:
                    return "Accepted";
                case State.TM_FlaggedFor_TL:
                case State.FailedAndFlagged_TL:
                    return "Flagged (awaiting action from Team Leader)";
                case State.TL_EscalatedTo_PC:
                    return "Flagged (awaiting action from Project Controller)";
                case State.TL_FailedAndReturnedTo_TM:
                    return "Rejected and returned to Team Member(s).";
                case State.PC_NeedsFinalApproval:
                    return "Done (requires final approval by Project Controller)";
                case State.TM_DoneAndAwaitingCheckBy_TL:
                    return "Done (requires checking from Team Leader)";
                case State.TL_ExecutionTeamApprovedNeedsCheckingTeams:
                    return "Approved (awaiting checking teams)";
                case State.SIGNOFF_ThisTeamNeedsToSignOff:
                    return "Requires sign-off by your team";
                case State.SIGNOFF_FutureSignOff:
                    return "Not ready for sign-off";
                case State.NeedsToBeReviewedAgain_TL:
                    return "Requires re-review (design changed)";
                case State.ToBeDeleted:
                    return "Marked for deletion";
                case State.None:
                    return "None";
                default:
                    return c.ToString();
            }
        }

        /// <summary>
        /// Whether the given team is assigned to complete this instance:
        /// </summary>
        public bool IsThisMyExecutionTeam(int current_teamAE_id)
        {
            // With no assignment list the team cannot be the one that completes the instance.
            if(this.Assignments == null) return false;

            foreach (var item in this.Assignments)
            {
                // All three must hold: the assignment requires completion, its parent is a Team,
                // and that team's id matches. The first assignment that meets them settles the
                // answer.
                if (item.Assignment.rtB == Rel.Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion && item.Parent is Team && item.Parent.id == current_teamAE_id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the State of the instance:
        /// </summary>
        public void UpdateStateToAccomodateCheckingStatus(int current_teamAE_id)
        {
            // With no assignments, the state is left as it is.
            if(this.Assignments == null) return;

            //
            // if there are teams on the instance that need to take action to move it forward, then the forward 
            // motion should be occuring in another part of the program - just exit from this routine
            //
            foreach (var item in this.Assignments)
            {
                // All four conditions must hold together. A completion assignment for this team in
                // any other status does not stop the method, so the checking pass below still
                // runs.
                if (item.Assignment.rtB == Rel.Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion 
                    && item.Assignment.rtC == Rel.Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team 
                    && item.Parent is Team 
                    && item.Parent.id == current_teamAE_id)
                {
                    return;
                }
            }

            //
            // if there are any teams on the instance that need to do a futureSignoff, and this team is one of them, the instance is in that state.
            //
            foreach (var item in this.Assignments)
            {
                // Assignments are scanned in list order. The first checking assignment for this
                // team whose status is one of the two handled values decides C, and a checking
                // assignment in any other status is skipped. If none qualifies, C keeps its
                // previous value.
                if (item.Assignment.rtB == Rel.Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking && item.Parent is Team  && item.Parent.id == current_teamAE_id)
                {
                    if(item.Assignment.rtC == Rel.Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team)
                    {
                        this.C = State.SIGNOFF_FutureSignOff;
                        return;
                    }
                    else if(item.Assignment.rtC == Rel.Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team)
                    {
                        this.C = State.SIGNOFF_ThisTeamNeedsToSignOff;
                        return;
                    }
                }
            }

            return;
        }

        #endregion
        #endregion

        #region BaseClass stuff
        /// <summary>
        /// Reports ActivityInstance as the object type; the SystemAtts getter stores this value in
        /// each entry's B.
        /// </summary>
        public override ObjTypes A { get { return ObjTypes.ActivityInstance; } }
        /// <summary>
        /// Each proxy below reads the DataAtt at its SysAttIdx position and returns null when that
        /// DataAtt has no DataRec. Each setter calls EnsureDataRec and then writes v, so it depends
        /// on a DataRec being there afterwards. Unlike DueDate, these proxies index the list
        /// directly, so a list with too few entries throws.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? IsRecurring { get { return this.SystemAtts[(int)SysAttIdx.IsRecurring].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)SysAttIdx.IsRecurring); this.SystemAtts[(int)SysAttIdx.IsRecurring].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? RecurringDueDate { get { return this.SystemAtts[(int)SysAttIdx.RecurringDueDate].DataRec?.vDate(); } set { this.EnsureDataRec((int)SysAttIdx.RecurringDueDate); this.SystemAtts[(int)SysAttIdx.RecurringDueDate].DataRec.v = value; } }
        /// <summary>
        /// Stored in a Numeric attribute and read back as a double.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? RecurringInstance { get { return this.SystemAtts[(int)SysAttIdx.RecurringInstance].DataRec?.vDouble(); } set { this.EnsureDataRec((int)SysAttIdx.RecurringInstance); this.SystemAtts[(int)SysAttIdx.RecurringInstance].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? CustomExcludeTag { get { return this.SystemAtts[(int)SysAttIdx.CustomExcludeTag].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)SysAttIdx.CustomExcludeTag); this.SystemAtts[(int)SysAttIdx.CustomExcludeTag].DataRec.v = value; } }
        /// <summary>
        /// This value, like ReviewedAtTimestamp, is stored and returned as a plain string; nothing
        /// in this class parses it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ExportedAtTimestamp { get { return this.SystemAtts[(int)SysAttIdx.ExportedAtTimestamp].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.ExportedAtTimestamp); this.SystemAtts[(int)SysAttIdx.ExportedAtTimestamp].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ReviewedAtTimestamp { get { return this.SystemAtts[(int)SysAttIdx.ReviewedAtTimestamp].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.ReviewedAtTimestamp); this.SystemAtts[(int)SysAttIdx.ReviewedAtTimestamp].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomDescription { get { return this.SystemAtts[(int)SysAttIdx.CustomDescription].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomDescription); this.SystemAtts[(int)SysAttIdx.CustomDescription].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? ActualHours { get { return this.SystemAtts[(int)SysAttIdx.ActualHours].DataRec?.vDouble(); } set { this.EnsureDataRec((int)SysAttIdx.ActualHours); this.SystemAtts[(int)SysAttIdx.ActualHours].DataRec.v = value; } }
        #region SystemAtts
        /// <summary>
        /// Builds the ten system attributes once, on first read, and returns the same list
        /// afterwards. Entries are added in SysAttIdx order with ids 1021 to 1030. Each entry gets
        /// this object's type in B and the System category in E.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (this._SystemAtts == null)
                {
                    this._SystemAtts = new List<DataAtt>();
                    this._SystemAtts.Add(new DataAtt { id = 1021, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Is Recurring", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1022, B = (int)A, C = DataAtt.DataTypes.Date, D = "Recurring Due Date", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1023, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Recurring Instance", E = DataAtt.Category.System });
                    //if we want to exlude this, then set this attribute to "true". Defaults to null, so not set = false.
                    this._SystemAtts.Add(new DataAtt { id = 1024, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Custom Exclude Tag", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1025, B = (int)A, C = DataAtt.DataTypes.String, D = "ExportedAtTimestamp", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1026, B = (int)A, C = DataAtt.DataTypes.String, D = "Reviewed At Timestamp", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1027, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Description", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1028, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Actual Hours", E = DataAtt.Category.System });
                    // The ninth entry; DueDate reads its DataRec as a date.
                    this._SystemAtts.Add(new DataAtt { id = DueDateAttId, B = (int)A, C = DataAtt.DataTypes.Date, D = "Due Date", E = DataAtt.Category.System });
                    // v.Double = DueDateSources enum value; read via DueDateSource proxy
                    this._SystemAtts.Add(new DataAtt { id = DueDateSourceAttId, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Due Date Source", E = DataAtt.Category.System });
                }

                return this._SystemAtts;
            }
        }
        #endregion
        #endregion
    }
}
