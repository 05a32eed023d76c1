using System;
using System.Collections.Generic;
using System.Data;

using Telbevex.Base.Objects;


namespace Telbevex.Base.DataResults
{
    /// <summary>
    /// ActivityInstance row with its ruleset details.
    /// Ruleset_id is the concrete ruleset id; Seq is the heading sequence number.
    /// </summary>
    public class spPivot_Activities2_Row : ActivityInstance
    {
        public int Ruleset_id { get; set; }
        public long Seq { get; set; }

        public spPivot_Activities2_Row() { }

        /// <summary>
        /// Reads columns o1id to o1e into the inherited fields. Each cast needs its column present,
        /// not null, and of exactly that type. A null, or a 64-bit value where int is cast, throws.
        /// </summary>
        public spPivot_Activities2_Row(DataRow dr)
        {
            this.id = (int)dr["o1id"];
            this.B  = (ActivityRuleset.Category)dr["o1b"];
            this.C  = (State)dr["o1c"];
            this.D  = (string)dr["o1d"];
            this.E  = (int)dr["o1e"];

            this.Ruleset_id = (int)dr["Ruleset_id"];
            // Seq is unboxed as a long, so the column must be 64-bit.
            this.Seq        = (long)dr["Seq"];
        }
    }

    /// <summary>Folder row with its heading dimensions and the Level/isFinalLevel from the Pivot Tree.</summary>
    public class spPivot_Folders2_Row : Folder
    {
        public int Ruleset_b { get; set; }
        public int Ruleset_id { get; set; }
        public long Seq { get; set; }
        public int Level { get; set; }
        public bool isFinalLevel { get; set; }

        public spPivot_Folders2_Row() { }

        public spPivot_Folders2_Row(DataRow dr)
        {
            // A null Attrib_Value leaves D null rather than throwing.
            this.D = dr.IsNull("Attrib_Value") ? null : (string)dr["Attrib_Value"];
            // Ruleset_id, Ruleset_b and Seq are optional columns, and they stay 0 when missing.
            // Seq also stays 0 when null. Level and isFinalLevel must always be there.
            if (dr.Table.Columns.Contains("Ruleset_id")) this.Ruleset_id = (int)dr["Ruleset_id"];
            if (dr.Table.Columns.Contains("Ruleset_b"))  this.Ruleset_b  = (int)dr["Ruleset_b"];
            if (dr.Table.Columns.Contains("Seq") && !dr.IsNull("Seq")) this.Seq = (long)dr["Seq"];
            this.Level        = (int)dr["Level"];
            // isFinalLevel arrives as an int, and only 1 means true.
            this.isFinalLevel = (int)dr["isFinalLevel"] == 1;
        }
    }

    /// <summary>
    /// Row from sp_Pivot_GetStateCounts: an attribute value and the activity states found for it.
    /// </summary>
    public class spPivot_GetStateCounts_Row
    {
        /// <summary>
        /// The value of the activity attribute.
        /// </summary>
        public string Attrib_Value { get; set; }

        public List<int> Activity_State { get; set; }

        public spPivot_GetStateCounts_Row() { }
    }



}
