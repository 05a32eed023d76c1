/*
 * Describes a team record on top of Obj, keeping every team-specific value in a lazily built list
 * of system attributes rather than in fields. Each typed property reads or writes the DataRec of
 * one list entry, found by its position through the AttIdx or SysAttIdx enums, so the order of
 * entries in SystemAtts and the enum member order must stay in step. Static helpers check the
 * shape of an activation code and pick the icon, and GetTeamColorRGB turns the stored dashboard
 * color string into three bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Telbevex.Base;
using Base = Telbevex.Base;

namespace Telbevex.Base.Objects
{
    public class Team : Obj
    {
        #region "Constants"
        /// <summary>
        /// Positions into SystemAtts for the fixed attributes. Its first seven members share
        /// positions with SysAttIdx, and in the shown code only those seven are used for indexing.
        /// </summary>
        public enum AttIdx { ActivationCode, NotUsedAnymore, EmailFooterAE, Abbreviation, TeamEmailSubscriptions, IsSchedulingEnabled, DashboardColor, CustomActivityStatus1a, CustomActivityStatus1b, CustomActivityStatus2a, CustomActivityStatus2b, CustomActivityStatus3a, CustomActivityStatus3b, CustomActivityStatus4a, CustomActivityStatus4b, CustomActivityStatus5a, CustomActivityStatus5b, CustomActivityStatus6a, CustomActivityStatus6b, CustomActivityStatus7a, CustomActivityStatus7b };
        /// <summary>
        /// Member order mirrors the list built in SystemAtts entry for entry, so
        /// SysAttIdx.CustomActivityStatus0a is 7 and lands on the entry with id 1321. The custom
        /// status accessors index through this enum.
        /// </summary>
        public enum SysAttIdx { ActivationCode, NotUsedAnymore, EmailFooterAE, Abbreviation, TeamEmailSubscriptions, IsSchedulingEnabled, DashboardColor, CustomActivityStatus0a, CustomActivityStatus0b, CustomActivityStatus1a, CustomActivityStatus1b, CustomActivityStatus2a, CustomActivityStatus2b, CustomActivityStatus3a, CustomActivityStatus3b, CustomActivityStatus4a, CustomActivityStatus4b, CustomActivityStatus5a, CustomActivityStatus5b, CustomActivityStatus6a, CustomActivityStatus6b, CustomActivityStatus7a, CustomActivityStatus7b, CustomActivityStatus8a, CustomActivityStatus8b };
        /// <summary>
        /// 1321 is the id of the first custom activity status entry in SystemAtts; the entries
        /// after it count up by one to 1338 for status 8b.
        /// </summary>
        public const int AttCustomActivityStatus_Min = 1321;
        public const int AttCustomActivityStatus_Max = 1340;
        public enum TeamTypes { None, General};
        public const int NumberOfScopeStates = 9;
        /// <summary>
        /// Required length checked by IsActivationCodeValid.
        /// </summary>
        public const int ActivationCodeLength = 8;
        
#endregion
        #region "Members"
        /// <summary>
        /// Ignored by both System.Text.Json and Newtonsoft, so this id is left out of JSON from
        /// either serializer.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int TeamTelbevexId { get; set; }
        #endregion
        /// <summary>
        /// Returns true only for a non-null string of exactly ActivationCodeLength characters that
        /// Int32.TryParse accepts. For example, "12345678" passes, "1234567" fails on length and
        /// "ABCDEFGH" fails on parsing.
        /// </summary>
        public static bool IsActivationCodeValid(string test)
        {
            // Null is rejected up front because reading Length on it would throw.
            if (test == null)
            {
                return false;
            }
            // Valid is any string that is 8 numeric chars long
            if (test.Length != ActivationCodeLength)
            {
                // Length is checked before parsing, so a longer digit string such as "123456789"
                // is rejected even though it would parse.
                return false;
            }

            Int32 i;
            // Eight decimal digits top out at 99999999, well inside Int32 range, so an all-digit
            // code never fails here through overflow; the parsed value itself is discarded.
            if (!Int32.TryParse(test, out i))
            {
                return false;
            }


            return true;
        }
        /// <summary>
        /// Every TeamTypes value maps to the same icon, so GetIcon returns TeamInternal for both
        /// None and General.
        /// </summary>
        public static AppIcon IconFor(TeamTypes b)
        {
            return AppIcon.TeamInternal;
        }
        public override AppIcon GetIcon()
        {
            return IconFor(B);
        }
        /// <summary>
        /// Returns null when the dashboard color attribute has no record, a null value or an empty
        /// string; otherwise returns a three-element array in red, green, blue order.
        /// </summary>
        public byte[] GetTeamColorRGB()
        {
            // ElementAtOrDefault yields null instead of throwing if the position is past the end
            // of the list.
            DataAtt da = SystemAtts.ElementAtOrDefault<DataAtt>((int)AttIdx.DashboardColor);
            if (da != null)
            {
                if ((da.DataRec != null) && (da.DataRec.v != null) && (da.DataRec.vString().Length > 0))
                {
                    string hex = da.DataRec.vString();

                    // A leading "#" is removed, and when eight digits remain the first two are
                    // treated as alpha and removed. For example, "#FF3366CC" becomes "3366CC",
                    // which yields r=51, g=102, b=204.
                    hex = hex.TrimStart('#');
                    // TrimStart strips every leading '#', not just one. Lengths other than eight
                    // are used as they stand, so a seven-digit value keeps only its first six
                    // digits and a six-digit value is read whole.
                    if (hex.Length == 8)
                    {
                        hex = hex.Remove(0, 2);
                    }
                    
                    // Only the first six remaining digits are read. Fewer than six characters make
                    // Substring throw ArgumentOutOfRangeException, and non-hex characters make
                    // byte.Parse throw FormatException, so a malformed stored color surfaces as an
                    // exception rather than as null.
                    byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                    return new byte[] { r, g, b };
                }
            }
                   
            // Reached when there is no attribute or no non-empty value; callers get null rather
            // than a default color.
            return null;
        }
        #region "Accessors"
        // Base overrides
        public override ObjTypes A
        {
            // Fixes the object type to Team; SystemAtts also stamps this value into the B of each
            // attribute it creates.
            get { return ObjTypes.Team; }
        }
        // SUB-TYPES A -> B
        public virtual TeamTypes B
        {
            // Casts the integer stored in the base class; an int with no matching member comes
            // back as an unnamed TeamTypes value rather than failing.
            get { return (TeamTypes)base.B; }
            set { base.B = (int)value; }
        }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ActivationCode { get { return this.SystemAtts[(int)AttIdx.ActivationCode].DataRec?.vString() ; } set { this.EnsureDataRec((int)AttIdx.ActivationCode); this.SystemAtts[(int)AttIdx.ActivationCode].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? NotUsedAnymore { get { return this.SystemAtts[(int)AttIdx.NotUsedAnymore].DataRec?.vDouble(); } set { this.EnsureDataRec((int)AttIdx.NotUsedAnymore); this.SystemAtts[(int)AttIdx.NotUsedAnymore].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string EmailFooterAE { get { return this.SystemAtts[(int)AttIdx.EmailFooterAE].DataRec?.vString(); } set { this.EnsureDataRec((int)AttIdx.EmailFooterAE); this.SystemAtts[(int)AttIdx.EmailFooterAE].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Abbreviation { get { return this.SystemAtts[(int)AttIdx.Abbreviation].DataRec?.vString(); } set { this.EnsureDataRec((int)AttIdx.Abbreviation); this.SystemAtts[(int)AttIdx.Abbreviation].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string TeamEmailSubscriptions { get { return this.SystemAtts[(int)AttIdx.TeamEmailSubscriptions].DataRec?.vString(); } set { this.EnsureDataRec((int)AttIdx.TeamEmailSubscriptions); this.SystemAtts[(int)AttIdx.TeamEmailSubscriptions].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool? IsSchedulingEnabled { get { return this.SystemAtts[(int)AttIdx.IsSchedulingEnabled].DataRec?.vBoolean(); } set { this.EnsureDataRec((int)AttIdx.IsSchedulingEnabled); this.SystemAtts[(int)AttIdx.IsSchedulingEnabled].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string DashboardColor { get { return this.SystemAtts[(int)AttIdx.DashboardColor].DataRec?.vString(); } set { this.EnsureDataRec((int)AttIdx.DashboardColor); this.SystemAtts[(int)AttIdx.DashboardColor].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus0a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus0a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus0a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus0a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus0b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus0b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus0b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus0b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus1a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus1a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus1a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus1a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus1b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus1b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus1b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus1b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus2a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus2a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus2a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus2a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus2b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus2b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus2b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus2b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus3a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus3a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus3a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus3a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus3b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus3b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus3b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus3b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus4a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus4a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus4a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus4a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus4b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus4b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus4b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus4b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus5a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus5a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus5a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus5a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus5b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus5b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus5b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus5b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus6a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus6a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus6a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus6a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus6b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus6b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus6b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus6b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus7a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus7a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus7a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus7a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus7b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus7b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus7b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus7b].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus8a { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus8a].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus8a); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus8a].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string CustomActivityStatus8b { get { return this.SystemAtts[(int)SysAttIdx.CustomActivityStatus8b].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.CustomActivityStatus8b); this.SystemAtts[(int)SysAttIdx.CustomActivityStatus8b].DataRec.v = value; } }
#endregion
        #region "Methods"
        /// <summary>
        /// Builds the attribute list on first access and caches it in the base field, so later
        /// calls return the same list and records written through the wrappers stay attached.
        /// Entries are looked up by position, so a new attribute must be appended at the end.
        /// Inserting one earlier would shift every later index and make both enums point at the
        /// wrong entries.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (base._SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    // Fixed attributes carry ids 1221 to 1227. B records the owning object type
                    // (Team), and E marks each entry as a system attribute.
                    _SystemAtts.Add(new DataAtt() { id = 1221, B = (int)A, C = DataAtt.DataTypes.String, D = "Activation Code", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1222, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "Not Used Anymore", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1223, B = (int)A, C = DataAtt.DataTypes.String, D = "Email Footer (AE)", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1224, B = (int)A, C = DataAtt.DataTypes.String, D = "Abbreviation", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1225, B = (int)A, C = DataAtt.DataTypes.String, D = "TeamEmailSubscriptions", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1226, B = (int)A, C = DataAtt.DataTypes.Boolean, D = "Scheduling Enabled", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1227, B = (int)A, C = DataAtt.DataTypes.String, D = "Dashboard Color", E = DataAtt.Category.System });
                    // The custom status block starts at AttCustomActivityStatus_Min and continues
                    // with consecutive literal ids, so changing the constant alone would leave a
                    // gap before 1322 or collide with it.
                    _SystemAtts.Add(new DataAtt() { id = AttCustomActivityStatus_Min, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 0a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1322, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 0b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1323, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 1a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1324, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 1b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1325, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 2a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1326, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 2b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1327, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 3a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1328, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 3b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1329, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 4a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1330, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 4b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1331, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 5a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1332, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 5b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1333, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 6a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1334, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 6b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1335, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 7a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1336, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 7b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1337, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 8a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1338, B = (int)A, C = DataAtt.DataTypes.String, D = "Custom Activity Status 8b", E = DataAtt.Category.System });
                }
                // Returns the cached list whether or not it was just built.
                return base._SystemAtts;
            }
        }
        #endregion
    }

}
