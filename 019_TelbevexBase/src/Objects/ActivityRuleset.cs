/*
 * Describes an activity ruleset: the category stored in B, the teams, template and qualifications
 * tied to it, and settings kept in fourteen system attributes that the SystemAtts getter builds
 * lazily. Typed properties read and write those attributes by their SysAttIdx position. When no
 * DataRec is present they return an empty string, -1, null or Unset. Two static helpers do the
 * recurrence arithmetic: AddRecurringInterval steps a date by one interval, and
 * IncrementRecurringDate repeats that step until the date is later than both today and its start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Telbevex.Base.Business.Evms;

namespace Telbevex.Base.Objects
{
    public class ActivityRuleset : Obj
    {
        /// <summary>
        /// Stored in the base integer B through the typed B property; it is also the type of
        /// ActivityInstance.B.
        /// </summary>
        public enum Category
        {
            None = 0,
            Planned = 1,
            Recurring = 2,
            AdHoc = 4,
            DesignReview = 5,
        }

        // SystemAtts indexes
        public enum SysAttIdx
        {
            /// <summary>
            /// Each value is the list position at which the SystemAtts getter adds the attribute.
            /// The ids are out of order (UserCategoryA at position 4 has id 1049, while
            /// ScopeDescription at position 8 has id 1045), so lookups must go by position.
            /// </summary>
            Verb = 0,
            RecurringInterval = 1,
            DataSignoffs = 2,
            IncludeSavedLayouts = 3,
            UserCategoryA = 4,
            UserCategoryB = 5,
            RecurringDateSpawn = 6,
            RecurringTrigger = 7,
            ScopeDescription = 8,
            RWF = 9,
            EvTechnique = 10,
            RecurringCarryAssignees = 11,
            ValidatorFindings = 12,
            EmptySinceTicks = 13,
        }

        /// <summary>
        /// Members start at 1, so a stored 0 matches none of them.
        /// </summary>
        public enum RecurringDateSpawn
        {
            TriggeredDate_plus_RecurringInterval = 1,
            PlannedDate_plus_RecurringInterval = 2
        }

        public enum RecurringTrigger
        {
            TM_FirstComplete = 1,
            TL_FirstApprove = 2,
            PC_FirstApprove = 3
        }

        /// <summary>
        /// Bimonthly and Biennially come after Annually in numeric order but step two months and
        /// two years. AddRecurringInterval maps each member by name, not by its numeric order.
        /// </summary>
        public enum RecurringIntervals
        {
            Daily = 1,
            Weekly = 2,
            Fortnightly = 3,
            Monthly = 4,
            Quarterly = 5,
            Biannually = 6,
            Annually = 7,
            Bimonthly = 8,
            Biennially = 9
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Verb
        {
            get
            {
                // Reads position 0; a missing DataRec gives an empty string, never null.
                var rec = this.SystemAtts[(int)SysAttIdx.Verb].DataRec;
                if (rec == null) return "";
                return rec.vString();
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public int RecurringInterval
        {
            get
            {
                var rec = this.SystemAtts[(int)SysAttIdx.RecurringInterval].DataRec;
                // -1 marks an unset interval. A stored value is truncated to int, so 4.0 gives 4
                // (Monthly). Cast to RecurringIntervals, -1 matches no case in
                // AddRecurringInterval, which then steps one month.
                if (rec == null) return -1;
                return (int)rec.vDouble();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string ScopeDescription
        {
            get
            {
                var rec = this.SystemAtts[(int)SysAttIdx.ScopeDescription].DataRec;
                // Returns an empty string, not null, when unset.
                if (rec == null) return "";
                return rec.vString();
            }
        }

        /// <summary>
        /// Resource weight factor - convert hours into resource (real dollars for PMs, budget for EVMS). User supplied.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int? RWF
        {
            get
            {
                // The value is read as a string and parsed as an integer. "40" gives 40, while
                // blank text, "40.5" or any other non-integer gives null, and so does a missing
                // DataRec.
                var rec = this.SystemAtts[(int)SysAttIdx.RWF].DataRec;
                if (rec == null) return null;

                var s = rec.vString();
                if (string.IsNullOrWhiteSpace(s)) return null;

                if (int.TryParse(s, out var rwf))
                    return rwf;

                return null;
            }
        }

        /// <summary>Attribute id of the EVMS technique for scope accrual along the ActivityInstance float window.</summary>
        public const int EvmsTechniqueAttId = 1047;

        /// <summary>EVMS technique for scope accrual; Unset when not set.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public EvTechnique EvmsTechnique
        {
            get
            {
                const int idx = (int)SysAttIdx.EvTechnique;
                // Returns Unset for a short list or a missing DataRec. Otherwise the stored double
                // is truncated to int and cast, with no check that the result names a member.
                if (SystemAtts == null || SystemAtts.Count <= idx) return EvTechnique.Unset;
                var rec = SystemAtts[idx].DataRec;
                if (rec == null) return EvTechnique.Unset;
                return (EvTechnique)(int)rec.vDouble();
            }
        }

        /// <summary>
        /// This is the team tasked with actually performing the work of the Activity.
        /// </summary>
        public Team ExecutionTeam { get; set; }

        /// <summary>
        /// These are teams tasked with checking & signing off the work done by the ExecutionTeam.
        /// </summary>
        public List<Team> SignoffTeams { get; set; }

        public ActivityTemplate Template { get; set; }

        /// <summary>
        /// These are the qualifications a user must have to understand how to perform the work.
        /// </summary>
        public List<UserQualificationType> QualificationRequirements { get; set; }

        public override AppIcon GetIcon() { return AppIcon.ExecuteAuto; }

        /// <summary>
        /// Adds an interval of time from the specified date, returns result.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static DateTime AddRecurringInterval(DateTime from, RecurringIntervals interval)
        {
            // Day-based intervals add whole days. Month and year intervals use AddMonths and
            // AddYears, which clamp to the last day of a shorter month, so the 31st stepped
            // Monthly can land on the 30th or earlier.
            switch (interval)
            {
                case RecurringIntervals.Daily:
                    return from.AddDays(1);
                case RecurringIntervals.Weekly:
                    return from.AddDays(7);
                case RecurringIntervals.Fortnightly:
                    return from.AddDays(14);
                case RecurringIntervals.Monthly:
                    return from.AddMonths(1);
                case RecurringIntervals.Bimonthly:
                    return from.AddMonths(2);
                case RecurringIntervals.Quarterly:
                    return from.AddMonths(3);
                case RecurringIntervals.Biannually:
                    return from.AddMonths(6);
                case RecurringIntervals.Annually:
                    return from.AddYears(1);
                case RecurringIntervals.Biennially:
                    return from.AddYears(2);
            }
            // Any interval value outside the enum steps one month, including the -1 that
            // RecurringInterval returns when unset.
            return from.AddMonths(1);
        }

        /// <summary>
        /// Increments a "nextDueDate" until there is a date that is later than today and than the starting date
        /// </summary>
        /// <param name="nextDueDate"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static DateTime IncrementRecurringDate(DateTime nextDueDate, RecurringIntervals interval)
        {
            // from keeps the starting date, so the loop can require the result to be later than it
            // as well as later than today.
            var from = nextDueDate;
            var watchdog = 0;

            // Only the date parts are compared, in local time. Because nextDueDate starts equal to
            // from, the loop always steps at least once. Example: a weekly date 10 days ago steps
            // to 3 days ago, then to 4 days ahead, and that is returned. The watchdog stops after
            // 1000 steps, so a daily date more than 1000 days back can come back still on or
            // before today.
            while ((nextDueDate.Date <= DateTime.Now.Date || nextDueDate.Date <= from.Date) && ++watchdog <= 1000)
            {
                var next = AddRecurringInterval(nextDueDate, interval);
                // Stops when a step does not move the date forward and returns the last value
                // reached.
                if (next <= nextDueDate) break;
                nextDueDate = next;
            }

            return nextDueDate;
        }

        #region BaseClass stuff
        /// <summary>
        /// Reports ActivityRuleset as the object type; the SystemAtts getter stores this value in
        /// each entry's B.
        /// </summary>
        public override ObjTypes A { get { return ObjTypes.ActivityRuleset; } }
        #region - B
        /// <summary>
        /// A plain cast between the base integer B and Category in both directions; unknown
        /// integers pass through unchanged.
        /// </summary>
        public virtual Category B { get { return (Category)base.B; } set { base.B = (int)value; } }
        #endregion
        /// <summary>
        /// Each proxy below reads the DataAtt at its SysAttIdx position and gives null when that
        /// DataAtt has no DataRec. Each setter calls EnsureDataRec before writing v and depends on
        /// a DataRec being there afterwards. These proxies index the list directly, so a list
        /// shorter than the position throws.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? DataSignoffs { get { return this.SystemAtts[(int)SysAttIdx.DataSignoffs].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)SysAttIdx.DataSignoffs); this.SystemAtts[(int)SysAttIdx.DataSignoffs].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? IncludeSavedLayouts { get { return this.SystemAtts[(int)SysAttIdx.IncludeSavedLayouts].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)SysAttIdx.IncludeSavedLayouts); this.SystemAtts[(int)SysAttIdx.IncludeSavedLayouts].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string UserCategoryA { get { return this.SystemAtts[(int)SysAttIdx.UserCategoryA].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.UserCategoryA); this.SystemAtts[(int)SysAttIdx.UserCategoryA].DataRec.v = value; } }
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string UserCategoryB { get { return this.SystemAtts[(int)SysAttIdx.UserCategoryB].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.UserCategoryB); this.SystemAtts[(int)SysAttIdx.UserCategoryB].DataRec.v = value; } }
        /// <summary>
        /// Boolean at position 11; it is null until first set.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? RecurringCarryAssignees { get { return this.SystemAtts[(int)SysAttIdx.RecurringCarryAssignees].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)SysAttIdx.RecurringCarryAssignees); this.SystemAtts[(int)SysAttIdx.RecurringCarryAssignees].DataRec.v = value; } }
        /// <summary>Validator findings text.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ValidatorFindings { get { return this.SystemAtts[(int)SysAttIdx.ValidatorFindings].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.ValidatorFindings); this.SystemAtts[(int)SysAttIdx.ValidatorFindings].DataRec.v = value; } }
        /// <summary>Tick string recording since when the ruleset has been empty.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string EmptySinceTicks { get { return this.SystemAtts[(int)SysAttIdx.EmptySinceTicks].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.EmptySinceTicks); this.SystemAtts[(int)SysAttIdx.EmptySinceTicks].DataRec.v = value; } }
        #region SystemAtts
        /// <summary>
        /// Creates the fourteen system attributes on first read and keeps that list. The order must
        /// match SysAttIdx exactly. The ids are not sequential (1049 and 1050 come before 1045), so
        /// positions, not ids, link each property to its attribute.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (this._SystemAtts == null)
                {
                    this._SystemAtts = new List<DataAtt>();
                    this._SystemAtts.Add(new DataAtt { id = 1041, B = (int)A, C = DataAtt.DataTypes.String, D = "Verb", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1042, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Recurring Interval", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1043, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Data Signoffs", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1044, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Include Saved Layouts", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1049, B = (int)A, C = DataAtt.DataTypes.String, D = "User Category A", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1050, B = (int)A, C = DataAtt.DataTypes.String, D = "User Category B", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1051, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "RecurringDateSpawn", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1052, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "RecurringTrigger", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1045, B = (int)A, C = DataAtt.DataTypes.String, D = "Scope Description", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1046, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "RWF", E = DataAtt.Category.System });
                    // author-selected EVMS technique for scope accrual along the instance float window
                    this._SystemAtts.Add(new DataAtt { id = EvmsTechniqueAttId, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "EV Technique", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1053, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Recurring Carry Assignees", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1054, B = (int)A, C = DataAtt.DataTypes.String, D = "ValidatorFindings", E = DataAtt.Category.System });
                    this._SystemAtts.Add(new DataAtt { id = 1055, B = (int)A, C = DataAtt.DataTypes.String, D = "EmptySinceTicks", E = DataAtt.Category.System });
                }

                return this._SystemAtts;
            }
        }
        #endregion

        #endregion

    }

}
