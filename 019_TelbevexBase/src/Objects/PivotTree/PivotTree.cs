/*
 * Describes a pivot tree as a stored object: it reports its icon and object type, exposes its
 * stored B value as a Category, and holds its Levels and picked type filters. Six settings are
 * kept in a lazily built SystemAtts list rather than in fields. Each typed property reads or
 * writes the DataRec at the list position named by SysAttIdx, so that enum and the order of the
 * Add calls in SystemAtts must stay aligned.
 */
using System.Collections.Generic;

using System.Text.Json.Serialization;

namespace Telbevex.Base.Objects.PivotTree
{
    public class PivotTree : Obj
    {
        public enum Category
        {
            None = 0,
            Project = 1,
            Team = 2,
        }

        public List<PivotTreeLevel> Levels { get; set; }

        public override AppIcon GetIcon()
        {
            return AppIcon.PivotTree;
        }
        public override ObjTypes A
        {
            get { return ObjTypes.PivotTree; }
        }

        /// <summary>
        /// Hides the base B by casting the stored int to and from Category, so an int with no named
        /// member, such as 5, comes back as an unnamed Category value.
        /// </summary>
        public virtual new Category B
        {
            get { return (Category)base.B; }
            set { base.B = (int)value; }
        }

        /// <summary>
        /// Each value is a list index into SystemAtts, and the getter adds entries in this order,
        /// so the sixth Add must stay at LastUsedTicks = 5.
        /// </summary>
        public enum SysAttIdx
        {

            VisibleToMobileDevice = 0,
            LongDescription = 1,
            ActivityTypeFilterMode = 2,
            ActivityTypeFilterIds = 3,
            ValidatorFindings = 4,
            LastUsedTicks = 5,
        }

        /// <summary>
        /// Both System.Text.Json and Newtonsoft skip these properties, so they are not written as
        /// fields of their own; their values sit in the DataRec of the matching SystemAtts entry.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? VisibleToMobileDevice
        {
            // Returns null while the entry has no DataRec; only the setter calls EnsureDataRec
            // with the same index before writing v.
            get { return SystemAtts[(int)SysAttIdx.VisibleToMobileDevice].DataRec?.vBoolean(); }
            set { EnsureDataRec((int)SysAttIdx.VisibleToMobileDevice); SystemAtts[(int)SysAttIdx.VisibleToMobileDevice].DataRec.v = value; }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string LongDescription
        {
            get { return SystemAtts[(int)SysAttIdx.LongDescription].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.LongDescription); SystemAtts[(int)SysAttIdx.LongDescription].DataRec.v = value; }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? ActivityTypeFilterMode
        {
            // The entry is a Numeric attribute, so it is read with vDouble and returned as
            // double?.
            get { return SystemAtts[(int)SysAttIdx.ActivityTypeFilterMode].DataRec?.vDouble(); }
            set { EnsureDataRec((int)SysAttIdx.ActivityTypeFilterMode); SystemAtts[(int)SysAttIdx.ActivityTypeFilterMode].DataRec.v = value; }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ActivityTypeFilterIds
        {
            get { return SystemAtts[(int)SysAttIdx.ActivityTypeFilterIds].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.ActivityTypeFilterIds); SystemAtts[(int)SysAttIdx.ActivityTypeFilterIds].DataRec.v = value; }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ValidatorFindings
        {
            get { return SystemAtts[(int)SysAttIdx.ValidatorFindings].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.ValidatorFindings); SystemAtts[(int)SysAttIdx.ValidatorFindings].DataRec.v = value; }
        }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string LastUsedTicks
        {
            get { return SystemAtts[(int)SysAttIdx.LastUsedTicks].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.LastUsedTicks); SystemAtts[(int)SysAttIdx.LastUsedTicks].DataRec.v = value; }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                // Built once per instance on first access; later reads return the same list, whose
                // DataRec values are what the typed properties change.
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt { id = 1421, B = (int)this.A, C = DataAtt.DataTypes.Boolean, D = nameof(this.VisibleToMobileDevice), E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1422, B = (int)this.A, C = DataAtt.DataTypes.String, D = nameof(this.LongDescription), E = DataAtt.Category.System });
                    // These two entries use literal text where the others use nameof, so renaming
                    // the matching properties does not change them.
                    _SystemAtts.Add(new DataAtt { id = 1423, B = (int)this.A, C = DataAtt.DataTypes.Numeric, D = "Activity type filter", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1424, B = (int)this.A, C = DataAtt.DataTypes.String, D = "Activity type filter picks", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1425, B = (int)this.A, C = DataAtt.DataTypes.String, D = nameof(this.ValidatorFindings), E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1426, B = (int)this.A, C = DataAtt.DataTypes.String, D = nameof(this.LastUsedTicks), E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
        /// <summary>
        /// The activity types picked for this pivot tree's type filter.
        /// </summary>
        public List<PivotTreeTypeFilter.Pick> TypeFilterPicks { get; set; } = new List<PivotTreeTypeFilter.Pick>();
    }
}
