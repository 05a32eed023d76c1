/*
 * Describes one level of a pivot tree, whose Category, read from the stored B value, decides which
 * caption, help text and settings apply. HasHierarchyDepths and HasScopes tell callers whether the
 * HierarchyDepths string and the Scopes list matter for that category. ResetB switches category by
 * clearing Scopes and writing that category's default depths into the DataRec of the single
 * SystemAtts entry. WithDateType rewrites such a depths string so it holds exactly one date-type
 * token, placed at the front.
 */
namespace Telbevex.Base.Objects.PivotTree
{
    using System;
    using System.Linq;

    using Newtonsoft.Json;

    using System.Collections.Generic;

    using System.Text.Json.Serialization;

    public class PivotTreeLevel : Obj
    {

        /// <summary>
        /// The world source label for the dad (legacy) source.
        /// </summary>
        public const string DadSourceLabel = "dad";
        /// <summary>
        /// The world source label for the kEdge source (see <see cref="DadSourceLabel"/>).
        /// </summary>
        public const string KedgeSourceLabel = "Kedge";

        /// <summary>
        /// Comma-separated hierarchy depths; date-type tokens are the negative
        /// literals -1 to -5.
        /// </summary>
        public string HierarchyDepths
        {
            get
            {
                // Returns null until a DataRec exists; ResetB creates one, and this property has
                // no setter.
                return SystemAtts[(int)SysAttIdx.HierarchyDepths].DataRec?.vString();
            }
        }

        /// <summary>
        /// Returns <paramref name="depths"/> with exactly one date-type token: the
        /// given one at the front (codes -1…-5), any others dropped.
        /// </summary>
        public static string WithDateType(string depths, string dateTypeCode)
        {
            // Codes are compared as exact text, so anything other than "-1" to "-5", such as " -1"
            // with a space, throws ArgumentOutOfRangeException.
            if (!IsDateTypeCode(dateTypeCode))
                throw new System.ArgumentOutOfRangeException(nameof(dateTypeCode), dateTypeCode, "A date type is -1 to -5.");
            // Null depths act as empty; tokens are trimmed, blanks are dropped and every date-type
            // token is removed. Example: "1, -3,,2" with "-1" gives "-1,1,2", and ResetB's AE_Date
            // default "-1,1,3" with "-2" gives "-2,1,3".
            var others = (depths ?? "").Split(',')
                .Select(p => p.Trim())
                .Where(p => p.Length > 0 && !IsDateTypeCode(p));
            return string.Join(',', new[] { dateTypeCode }.Concat(others));
        }

        /// <summary>True for the five date-type tokens -1…-5.</summary>
        private static bool IsDateTypeCode(string token)
            => token == "-1" || token == "-2" || token == "-3" || token == "-4" || token == "-5";

        /// <summary>True when the level's category uses HierarchyDepths.</summary>
        public bool HasHierarchyDepths()
        {
            // Only these four categories return true; ResetB gives AE_Ruleset, World_ViewHierarchy
            // and AE_Date non-empty default depths, while AE_AssignedTeamMembers starts empty.
            switch (B)
            {
                case Category.AE_Ruleset:
                case Category.World_ViewHierarchy:
                case Category.AE_Date:
                case Category.AE_AssignedTeamMembers:
                    return true;
            }
            return false;
        }

        /// <summary>True when the level's category supports scopes.</summary>
        public bool HasScopes()
        {
            // Only these three categories return true; ResetB still clears Scopes on any call when
            // the list is present, whatever this returns.
            switch (B)
            {
                case Category.AE_AttributeValue:
                case Category.World_AttributeValue:
                case Category.World_ViewHierarchy:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Human-readable caption for the level's category. The external-object terms derive from <paramref name="worldSourceLabel"/> — pass <see cref="PivotTreeLevel.DadSourceLabel"/> (default) or <see cref="PivotTreeLevel.KedgeSourceLabel"/>.
        /// </summary>
        public string LevelCaption(string worldSourceLabel = DadSourceLabel)
        {
            // None and AE_UserDrivenEvent have no case and return "Unknown". World_ViewHierarchy
            // treats the dad label apart: "dad" gives "dad Parent Hierarchy", while "Kedge" gives
            // "Kedge Hierarchy".
            switch (B)
            {
                case Category.AE_ActivityStatus:
                    return "Activity Status";
                case Category.AE_Date:
                    return "Activity Date";
                case Category.AE_AttributeValue:
                    return "Activity Attribute Value";
                case Category.AE_ActivityIds:
                    return "Activity ID";
                case Category.AE_AssignedTeamMembers:
                    return "Assigned Team Members";
                case Category.AE_AssignedTeam:
                    return "Assigned Team";
                case Category.AE_CurrentlySittingWith:
                    return "Currently Sitting With";
                case Category.AE_WorkPackage:
                    return "Work Package";
                case Category.AE_Ruleset:
                    return "Activity Type";
                case Category.World_AttributeValue:
                    return worldSourceLabel + " Attribute Value";
                case Category.World_ViewHierarchy:
                    return worldSourceLabel == DadSourceLabel ? "dad Parent Hierarchy" : worldSourceLabel + " Hierarchy";
                case Category.External_LastModified:
                    return worldSourceLabel + " Last Modified";
            }

            return "Unknown";
        }

        /// <summary>
        /// Help text for the level's category. Source-parameterised like <see cref="LevelCaption"/> — pass <see cref="PivotTreeLevel.DadSourceLabel"/> (default) or <see cref="PivotTreeLevel.KedgeSourceLabel"/>.
        /// </summary>
        public string LevelSubCaption(string worldSourceLabel = DadSourceLabel)
        {
            // None, AE_Date, AE_Ruleset, AE_UserDrivenEvent and External_LastModified have no help
            // text here and return "Unknown"; only the two World categories use worldSourceLabel.
            switch (B)
            {
                case Category.AE_ActivityStatus:
                    return "This will group activities based on their current status.";
                case Category.AE_ActivityIds:
                    return "This will create a unique node for each activity, displaying its id.";
                case Category.AE_AssignedTeam:
                    return "Activities will be grouped according to which Execution Team they have been assigned.";
                case Category.AE_CurrentlySittingWith:
                    return "Activities will be grouped according to which Team they are currently awaiting action from.";
                case Category.AE_WorkPackage:
                    return "Activities will be grouped according to the Work Package they have been assigned to.";
                case Category.AE_AssignedTeamMembers:
                    return "Activities will be grouped by which Team Member(s) they have been assigned to.";
                case Category.AE_AttributeValue:
                    return "When grouping by 'Activity attribute values' you must select one or more attributes to group by.";
                case Category.World_AttributeValue:
                    return "When grouping by '" + worldSourceLabel + " attribute values' you must select one or more attributes to group by.";
                case Category.World_ViewHierarchy:
                    return worldSourceLabel == DadSourceLabel
                        ? "When grouping by 'dad hierarchy' you must select one or more views to group by (including the depth of the hierarchy you want to return)."
                        : "When grouping by '" + worldSourceLabel + " hierarchy' you choose one hierarchy (e.g. Locations or Types) and how far down it to group.";
            }

            return "Unknown";
        }


        public enum C_Options
        {
            None = 0,
            AssignedTeamMembers_Name = 9001,
            AssignedTeamMembers_UserCategory = 9002

        }

        /// <summary>
        /// The B property converts by plain cast, so each member's number is the int held in the
        /// base B.
        /// </summary>
        public enum Category
        {
            None = 0,
            AE_AssignedTeam = 1,
            AE_Ruleset = 2,
            World_AttributeValue = 3,
            World_ViewHierarchy = 4,
            AE_Date = 5,
            AE_UserDrivenEvent = 6,
            External_LastModified = 7,
            AE_AttributeValue = 8,
            AE_AssignedTeamMembers = 9,
            AE_ActivityStatus = 10,
            AE_ActivityIds = 11,
            AE_CurrentlySittingWith = 12,
            AE_WorkPackage = 13

        }

        /// <summary>
        /// Index into SystemAtts; the getter adds its single entry at position 0 to match.
        /// </summary>
        public enum SysAttIdx
        {
            /// <summary>
            /// Comma-separated integers whose meaning depends on the (B) category.
            /// </summary>
            HierarchyDepths = 0,
        }


        public override ObjTypes A
        {
            get { return ObjTypes.PivotTreeLevel; }
        }

        /// <summary>
        /// Hides the base B by casting the stored int to and from Category; HasHierarchyDepths,
        /// HasScopes, LevelCaption and LevelSubCaption all switch on it.
        /// </summary>
        public virtual new Category B
        {
            get { return (Category)base.B; }
            set { base.B = (int)value; }
        }
        public List<PivotTreeLevelScope> Scopes { get; set; }


        /// <summary>
        /// Sets the category, clears the scopes and resets the hierarchy depths
        /// to the category's default.
        /// </summary>
        /// <param name="b"></param>
        public void ResetB(Category b)
        {
            // The category is set first; Scopes is cleared in place when present and left null
            // otherwise, so any other holder of the same list sees it emptied.
            B = b;
            if (Scopes != null)
            {
                Scopes.Clear();
            }
            DataAtt DataAtt = SystemAtts[(int)SysAttIdx.HierarchyDepths];
            // Without a DataRec, one is created from the attribute's id, this level's id and an
            // empty string; otherwise the value is blanked, so each category starts from "" before
            // its default is written.
            if (DataAtt.DataRec == null)
            {
                DataAtt.DataRec = new DataRec(DataAtt.id, id, DataAtt.DataTypes.String, "");
            }
            else
            {
                DataAtt.DataRec.v = "";
            }
            // Defaults are AE_Ruleset "-3", World_ViewHierarchy "1,2" and AE_Date "-1,1,3"; every
            // other category keeps the empty string written above.
            switch (b)
            {
                case Category.AE_Ruleset:
                    DataAtt.DataRec.v = "-3";
                    break;
                case Category.World_ViewHierarchy:
                    DataAtt.DataRec.v = "1,2";
                    break;
                case Category.AE_Date:
                    DataAtt.DataRec.v = "-1,1,3";
                    break;
                case Category.AE_AssignedTeamMembers:
                    DataAtt.DataRec.v = "";
                    break;
                case Category.World_AttributeValue:
                    DataAtt.DataRec.v = "";
                    break;


            }

        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    // The single entry sits at index 0 to match SysAttIdx.HierarchyDepths, and the
                    // list is built once per instance on first read.
                    _SystemAtts.Add(new DataAtt { id = 1281, B = (int)this.A, C = DataAtt.DataTypes.String, D = "Hierarchy Depths", E = DataAtt.Category.System });
                }
                return _SystemAtts;
            }
        }
    }
}
