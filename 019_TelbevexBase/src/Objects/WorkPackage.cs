/*
 * Represents one node of an activity hierarchy: base B holds its Category as project or team, base
 * C holds the parent id, and nine system attributes hold planned and actual start and finish
 * dates, durations, a due date, a completed count and a task code. Typed properties read and write
 * those attributes by SysAttIdx position in a list built once on first access, so Add order and
 * enum order must agree. TaskCode is read-only, checks for a short list or missing record, and
 * turns blank values into null; HasTaskCode derives from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Objects;

/// <summary>
/// A item of the activities hierarchy that is used to group activities
/// Could be 'Project' or 'Team', based on B value
/// </summary>
public class WorkPackage : Obj
{
    public enum Category
    {
        /// <summary>
        /// Stored as an int in base B; any other stored number still casts to Category without
        /// error but matches neither member.
        /// </summary>
        Project = 1,
        Team = 2,
    }

    // Well-known agreement between client and server for which Subject slot holds
    // which well-known value
    public enum SysAttIdx
    {
        /// <summary>
        /// Members are slot positions in SystemAtts, not attribute ids; TaskCode is slot 8, whose
        /// entry carries TaskCodeAttId.
        /// </summary>
        StartDate_planned = 0,
        StartDate_actual,
        DurationInDays_planned,
        DurationInDays_actual,
        FinishDate_planned,
        FinishDate_actual,
        DueDate_planned,
        CompletedCount,
        TaskCode
    }

    public override List<DataAtt> SystemAtts
    {
        get
        {
            if (_SystemAtts == null)
            {
                _SystemAtts = new List<DataAtt>();
                // Add order fixes the slots, and each data type matches its getter: Date slots are
                // read with vDate, Numeric ones with vDouble, the String one with vString.
                _SystemAtts.Add(new DataAtt { id = 1061, B = (int)A, C = DataAtt.DataTypes.Date, D = "Start Date (planned)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1062, B = (int)A, C = DataAtt.DataTypes.Date, D = "Start Date (actual)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1063, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Duration (planned)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1064, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Duration (actual)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1065, B = (int)A, C = DataAtt.DataTypes.Date, D = "Finish Date (planned)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1066, B = (int)A, C = DataAtt.DataTypes.Date, D = "Finish Date (actual)", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1067, B = (int)A, C = DataAtt.DataTypes.Date, D = "Due Date", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = 1068, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Number of Completed Activities", E = DataAtt.Category.System });
                _SystemAtts.Add(new DataAtt { id = TaskCodeAttId, B = (int)A, C = DataAtt.DataTypes.String, D = "P6 Task Code", E = DataAtt.Category.System });
            }
            return _SystemAtts;
        }
    }

    /// <summary>Attribute id for P6 WBS "Task Code" (displayed as AccuPlan Package Code).</summary>
    public const int TaskCodeAttId = 1069;

    /// <summary>
    /// Gets the P6 unique task code from the work package system attribute; null if absent.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string TaskCode
    {
        get
        {
            // Unlike the other accessors, this checks the list length and the record before
            // reading, so a missing code gives null instead of an exception.
            int idx = (int)SysAttIdx.TaskCode;
            if (SystemAtts == null || SystemAtts.Count <= idx)
                return null;
            var rec = SystemAtts[idx].DataRec;
            if (rec == null)
                return null;
            string s = rec.vString();
            // Blank codes become null, so HasTaskCode is false for a whitespace-only value as well
            // as a missing one.
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }
    }

    /// <summary>True when this row carries a non-empty P6 task code.</summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool HasTaskCode => TaskCode is not null;

    public override ObjTypes A => ObjTypes.WorkPackage;

    // id becomes Long, but ignored in C#
    // DataType = Long, BUT hide and ignore it in C#
    // Should be called C
    public virtual new Category B
    {
        // The getter and setter only cast, so this B and base.B share one stored int.
        get => (Category)base.B;
        set => base.B = (int)value;
    }
    public int ParentId
    {
        // ParentId is another name for base C, so writing either changes the other.
        get => base.C;
        set => base.C = value;
    }

    #region Json-mapped properties
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? StartDate_planned
    {
        // Each setter calls EnsureDataRec with the same slot number it then writes to, so that
        // number must match the SysAttIdx value on the same line; getters return null when no
        // record exists.
        get => SystemAtts[(int)SysAttIdx.StartDate_planned].DataRec?.vDate();
        set { EnsureDataRec(0); SystemAtts[(int)SysAttIdx.StartDate_planned].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? StartDate_actual
    {
        get => SystemAtts[(int)SysAttIdx.StartDate_actual].DataRec?.vDate();
        set { EnsureDataRec(1); SystemAtts[(int)SysAttIdx.StartDate_actual].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? DurationInDays_planned
    {
        get => SystemAtts[(int)SysAttIdx.DurationInDays_planned].DataRec?.vDouble();
        set { EnsureDataRec(2); SystemAtts[(int)SysAttIdx.DurationInDays_planned].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? DurationInDays_actual
    {
        get => SystemAtts[(int)SysAttIdx.DurationInDays_actual].DataRec?.vDouble();
        set { EnsureDataRec(3); SystemAtts[(int)SysAttIdx.DurationInDays_actual].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? FinishDate_planned
    {
        get => SystemAtts[(int)SysAttIdx.FinishDate_planned].DataRec?.vDate();
        set { EnsureDataRec(4); SystemAtts[(int)SysAttIdx.FinishDate_planned].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? FinishDate_actual
    {
        get => SystemAtts[(int)SysAttIdx.FinishDate_actual].DataRec?.vDate();
        set { EnsureDataRec(5); SystemAtts[(int)SysAttIdx.FinishDate_actual].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? DueDate_planned
    {
        get => SystemAtts[(int)SysAttIdx.DueDate_planned].DataRec?.vDate();
        set { EnsureDataRec(6); SystemAtts[(int)SysAttIdx.DueDate_planned].DataRec.v = value; }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public double? CompletedCount
    {
        // Read as a double since the slot is Numeric; a count of 5 comes back as 5.0.
        get => SystemAtts[(int)SysAttIdx.CompletedCount].DataRec?.vDouble();
        set { EnsureDataRec(7); SystemAtts[(int)SysAttIdx.CompletedCount].DataRec.v = value; }
    }
    #endregion
}
