/*
 * Defines a project object whose settings are stored as system attributes. A list of 27 attribute
 * definitions is built once on first access, and each typed property reaches its entry by list
 * position through SysAttIdx. Getters read values through DataRec, and setters call EnsureDataRec
 * before writing. PlanSource and P6ProgressWeights read attributes 1210 and 1218 with bounds and
 * null guards and fall back to defaults. Feature switches are bits of SpecialProjectFlags held in
 * the inherited C value. Static helpers build and check ten-character activation codes, and
 * IsDadEnabled tests the world connection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Telbevex.Base.Business.Xer;
using static Telbevex.Base.Objects.Project;

namespace Telbevex.Base.Objects {
    public class Project : Obj {
        /// <summary>
        /// Shadows the inherited B with a plain pass-through to base.B, so reads and writes use the
        /// same storage as the base class; no enum conversion is applied here, unlike Root.
        /// </summary>
        public new virtual int B {
            get { return base.B; }
            set { base.B = value; }
        }

        /// <summary>
        /// Tells whether the teams (on, say mobile devices, which don't have write access credentials for raw imports) are allowed to pull back approved items to ActivityExchange.
        /// If False, only "approved=false" items will be downloaded by teams.
        /// </summary>
        public bool TeamsMayPullBackApproved => ((SpecialProjectFlags)C).HasFlag(SpecialProjectFlags.TeamsMayPullBackApproved);

        /// <summary>
        /// Attribute 1210. Returns the planning source for this project.
        /// Falls back to AeNative if the attribute is missing or has an unrecognized value.
        /// </summary>
        [JsonIgnore]
        public PlanSources PlanSource {
            get {
                // SysAttIdx.PlanSource is 25, the position of the id-1210 entry in SystemAtts;
                // lookups go by list position, never by id.
                const int PlanSourceAttIdx = (int)SysAttIdx.PlanSource;
                // Returns AeNative rather than indexing out of range when the list is null or
                // shorter than 26 entries; the list built below has 27, so the guard passes when
                // that override is used.
                if (SystemAtts == null || SystemAtts.Count <= PlanSourceAttIdx) {
                    return PlanSources.AeNative;
                }

                var rec = SystemAtts[PlanSourceAttIdx].DataRec;
                // An entry with no DataRec also yields AeNative.
                if (rec == null) {
                    return PlanSources.AeNative;
                }

                // The value is stored as a double and the int cast truncates toward zero: 1.0 or
                // 1.7 becomes 1 (P6Planned), 0.4 becomes 0 (AeNative).
                int val = (int)rec.vDouble();
                // Enum.IsDefined rejects numbers with no named member, so a stored 2 or -1 falls
                // back to AeNative instead of yielding an unnamed PlanSources value.
                return Enum.IsDefined(typeof(PlanSources), val)
                    ? (PlanSources)val
                    : PlanSources.AeNative;
            }
        }

        /// <summary>Shorthand: true when PlanSource == P6Planned.</summary>
        [JsonIgnore]
        public bool IsP6Planned => PlanSource == PlanSources.P6Planned;

        /// <summary>
        /// Attribute 1218. Returns the P6 progress-weight configuration stored on the
        /// project. Falls back to the Default weights when the attribute is missing,
        /// empty or unreadable.
        /// </summary>
        [JsonIgnore]
        public ProgressWeights P6ProgressWeights
        {
            get
            {
                // SysAttIdx.P6ProgressWeights is 26, the position of the id-1218 entry.
                const int Att = (int)SysAttIdx.P6ProgressWeights;
                // Same bounds guard as PlanSource, returning Default when the list is null or too
                // short.
                if (SystemAtts == null || SystemAtts.Count <= Att) return ProgressWeights.Default;
                var rec = SystemAtts[Att].DataRec;
                if (rec == null) return ProgressWeights.Default;
                // The attribute holds JSON text; a null result from FromJson falls back to
                // Default. This result alone cannot show whether Default was stored or
                // substituted, which is what HasCustomP6ProgressWeights answers.
                var parsed = ProgressWeights.FromJson(rec.vString());
                return parsed ?? ProgressWeights.Default;
            }
        }

        /// <summary>True when the project has explicitly stored a readable P6 progress-weight
        /// configuration.</summary>
        [JsonIgnore]
        public bool HasCustomP6ProgressWeights
        {
            get
            {
                const int Att = (int)SysAttIdx.P6ProgressWeights;
                if (SystemAtts == null || SystemAtts.Count <= Att) return false;
                // The null-conditional leaves s null when the entry has no DataRec, and the
                // whitespace check then reports no custom weights.
                var s = SystemAtts[Att].DataRec?.vString();
                // Both must hold: non-blank text and a non-null parse. Whenever this is true,
                // P6ProgressWeights returns the parsed weights rather than Default.
                return !string.IsNullOrWhiteSpace(s) && ProgressWeights.FromJson(s) != null;
            }
        }

        /// <summary>
        /// Id range for custom activity status attributes; the definitions in SystemAtts use ids
        /// 1301 through 1316 within it.
        /// </summary>
        public const int AttCustomActivityStatus_Min = 1301;

        public const int AttCustomActivityStatus_Max = 1320;

        /// <summary>
        /// Also the exclusive upper bound of the activation-code prefix; with the lower bound
        /// FixedAeRootId - 9000 = 1000, every prefix has exactly four digits.
        /// </summary>
        public const int FixedAeRootId = 10000;

        /// <summary>
        /// Used directly as the id of the Plan Source entry in SystemAtts, and
        /// P6ProgressWeightsAttId likewise for the weights entry.
        /// </summary>
        public const int PlanSourceAttId = 1210;

        public const int P6ProgressWeightsAttId = 1218;

        /// <summary>
        /// Four prefix digits plus six project-id digits from GenerateActivationCode make this
        /// length, which IsActivationCodeValid requires.
        /// </summary>
        public const int ActivationCodeLength = 10;

        /// <summary>
        /// Members take implicit values in declaration order, Active = 0 through Demo = 7, so
        /// inserting or moving a member renumbers every member after it.
        /// </summary>
        public enum ProjectStates {
            Active, // 0
            UnderMaintenance, // 1
            BehindOnPaymentsWarning,
            Inactive_LockedByActivityExchange,
            Inactive_CanBeReactivated,
            Inactive_ClosedAndHidden,
            ReadOnly,
            Demo
        }

        /// <summary>
        /// Each value is the position of an attribute in the SystemAtts list, not its id: positions
        /// 0-8 hold ids 1201-1209, 9-24 hold 1301-1316, 25 holds 1210 and 26 holds 1218. Every
        /// typed accessor indexes the list with these values, so this enum and the order of Add
        /// calls must stay in step.
        /// </summary>
        public enum SysAttIdx {
            ActivationCode = 0,
            ExpiryDateTicks,
            ApiAddressMobile,
            ApiAddressDesktopAE,
            ApiAddressDesktopEX,
            DataSourceUrlPrefix,
            LastSynchedWithSIMWhenLastModified,
            /// <summary>
            /// Occupies position 7 (id 1208) so later members keep their numbers.
            /// </summary>
            Reserved_1208,
            EmailFooterAE,

            // *** Do NOT reorder these lines. If you insert new ones
            // *** it will mess up the SysAttIds and make the application malfunction for customers
            // *** whose current datastores are laid out with the existing numbers. Thank you.
            //
            CustomActivityStatus0a,
            CustomActivityStatus0b,
            CustomActivityStatus1a,
            CustomActivityStatus1b,
            CustomActivityStatus2a,
            CustomActivityStatus2b,
            CustomActivityStatus3a,
            CustomActivityStatus3b,
            CustomActivityStatus4a,
            CustomActivityStatus4b,
            CustomActivityStatus5a,
            CustomActivityStatus5b,
            CustomActivityStatus6a,
            CustomActivityStatus6b,
            CustomActivityStatus7a,
            CustomActivityStatus7b,
            PlanSource,              // 25 - Attribute 1210: planning source enum (AeNative = 0, P6Planned = 1)
            P6ProgressWeights,       // 26 - Attribute 1218: percent-complete-type weights snapshot (JSON)
        }

        /// <summary>
        /// A second numbering that matches SysAttIdx only up to EmailFooterAE = 8, with no member
        /// at 7. From 9 it starts at CustomActivityStatus1a, so AttIdx.CustomActivityStatus1a is 9
        /// while SysAttIdx.CustomActivityStatus1a is 11, and it ends at CustomActivityStatus8b =
        /// 24. The two enums cannot be swapped for these members.
        /// </summary>
        public enum AttIdx {
            ActivationCode = 0,
            ExpiryDateTicks,
            ApiAddressMobile,
            ApiAddressDesktopAE,
            ApiAddressDesktopEX,
            DataSourceUrlPrefix,
            LastSynchedWithSIMWhenLastModified,
            EmailFooterAE = 8,

            // *** Do NOT reorder these lines. If you insert new ones
            // *** it will mess up the SysAttIds and make the application malfunction for customers
            // *** whose current datastores are laid out with the existing numbers. Thank you.
            CustomActivityStatus1a = 9,
            CustomActivityStatus1b,
            CustomActivityStatus2a,
            CustomActivityStatus2b,
            CustomActivityStatus3a,
            CustomActivityStatus3b,
            CustomActivityStatus4a,
            CustomActivityStatus4b,
            CustomActivityStatus5a,
            CustomActivityStatus5b,
            CustomActivityStatus6a,
            CustomActivityStatus6b,
            CustomActivityStatus7a,
            CustomActivityStatus7b,
            CustomActivityStatus8a,
            CustomActivityStatus8b,
        }

        /// <summary>
        /// Each member is one distinct bit so several combine in one int; TeamsMayPullBackApproved
        /// casts the inherited C value to this type and tests bit 0x1000 with HasFlag, so a C of
        /// 0x1008 reports true.
        /// </summary>
        [Flags]
        public enum SpecialProjectFlags {
            None = 0,
            UsesAlternateAPIs = 0x1,
            IsSystemMaintenanceEnabled = 0x2,
            AllowADO = 0x4,
            IsWbsSchedulingEnabled = 0x8,
            IsExportToDADEnabled = 0x10,
            UpdateDetectedAndNowRequiresMaintenance = 0x20,
            IsOpsAndMaintenanceProject = 0x40,
            IsOnPremises = 0x80,
            IsPlatformV2 = 0x100,
            IsEvmsEnabled = 0x200,
            IsAvailableToFenratorApi = 0x400,
            Is3DModelEnabled = 0x800,
            TeamsMayPullBackApproved = 0x1000
        }

        /// <summary>
        /// These are the numbers attribute 1210 holds; PlanSource maps any other number to
        /// AeNative.
        /// </summary>
        public enum PlanSources {
            AeNative = 0,
            P6Planned = 1,
        }

        /// <summary>
        /// Newtonsoft.Json skips this and dbWorld when serializing, whereas dbInfoActivityExchange
        /// and dbInfoWorld carry no JsonIgnore and are included.
        /// </summary>
        [JsonIgnore]
        public object dbAE { get; set; }

        [JsonIgnore]
        public object dbWorld { get; set; }

        public DbConnInfo dbInfoActivityExchange { get; set; }

        public DbConnInfo dbInfoWorld { get; set; }

        public override AppIcon GetIcon() {
            return AppIcon.Project;
        }

        /// <summary>
        /// Checks shape only: a non-null string of exactly ActivationCodeLength characters that
        /// long.TryParse accepts; the parsed number is discarded. Every code from
        /// GenerateActivationCode passes.
        /// </summary>
        public static bool IsActivationCodeValid(string test) {
            if (test == null || test.Length != ActivationCodeLength) {
                return false;
            }
            if (!long.TryParse(test, out _)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Joins the four-digit prefix with the last six digits of the project id. Example:
        /// projectId 42 with prefix 5317 gives "000042" and so "5317000042"; projectId 1234567
        /// keeps only "234567", so ids differing only above the sixth digit share a suffix.
        /// </summary>
        public static string GenerateActivationCode(int projectId, Random random = null) {
            // A supplied Random makes output repeatable, for example with a fixed seed; otherwise
            // the cryptographic generator is used. Both upper bounds are exclusive, so the prefix
            // lies in 1000..9999.
            var prefix = random != null
                ? random.Next(FixedAeRootId - 9000, FixedAeRootId)
                : RandomNumberGenerator.GetInt32(FixedAeRootId - 9000, FixedAeRootId);
            // Widening to long before Math.Abs avoids the OverflowException that Math.Abs throws
            // for int.MinValue; "D6" pads to at least six digits, so the ^6.. slice always has six
            // characters.
            var stringId = Math.Abs((long)projectId).ToString("D6");
            return $"{prefix}{stringId[^6..]}";
        }


        /// <summary>
        /// True only when a world connection exists and its B value is DAD_v13 or DAD_v14; a null
        /// dbInfoWorld returns false before B is read.
        /// </summary>
        public bool IsDadEnabled()
        {
            if (dbInfoWorld == null) return false;
            return dbInfoWorld.B is DbConnInfo.Category.DAD_v13 or DbConnInfo.Category.DAD_v14;
        }

        /// <summary>
        /// Returns ObjTypes.Project for every instance.
        /// </summary>
        public override ObjTypes A {
            get { return ObjTypes.Project; }
        }

        /// <summary>
        /// This and the following typed accessors are excluded from both System.Text.Json and
        /// Newtonsoft serialization; their values live in SystemAtts entries. Each getter returns
        /// null when the entry has no DataRec, and each setter calls EnsureDataRec first because it
        /// then writes through DataRec without a null check.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string ActivationCode {
            get { return SystemAtts[(int)SysAttIdx.ActivationCode].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.ActivationCode);
                SystemAtts[(int)SysAttIdx.ActivationCode].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string ExpiryDateTicks {
            get { return SystemAtts[(int)SysAttIdx.ExpiryDateTicks].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.ExpiryDateTicks);
                SystemAtts[(int)SysAttIdx.ExpiryDateTicks].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string ApiAddressMobile {
            get { return SystemAtts[(int)SysAttIdx.ApiAddressMobile].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.ApiAddressMobile);
                SystemAtts[(int)SysAttIdx.ApiAddressMobile].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string ApiAddressDesktopAE {
            get { return SystemAtts[(int)SysAttIdx.ApiAddressDesktopAE].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.ApiAddressDesktopAE);
                SystemAtts[(int)SysAttIdx.ApiAddressDesktopAE].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string ApiAddressDesktopEX {
            get { return SystemAtts[(int)SysAttIdx.ApiAddressDesktopEX].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.ApiAddressDesktopEX);
                SystemAtts[(int)SysAttIdx.ApiAddressDesktopEX].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string DataSourceUrlPrefix {
            get { return SystemAtts[(int)SysAttIdx.DataSourceUrlPrefix].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.DataSourceUrlPrefix);
                SystemAtts[(int)SysAttIdx.DataSourceUrlPrefix].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public double? LastSynchedWithSIMWhenLastModified {
            // Position 6 (id 1207) is defined Numeric, so the getter reads it with vDouble, giving
            // null when no record exists.
            get { return SystemAtts[(int)SysAttIdx.LastSynchedWithSIMWhenLastModified].DataRec?.vDouble(); }
            set {
                EnsureDataRec((int)SysAttIdx.LastSynchedWithSIMWhenLastModified);
                SystemAtts[(int)SysAttIdx.LastSynchedWithSIMWhenLastModified].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public bool? Reserved_1208 {
            // Position 7 (id 1208) is defined Boolean and read through vBoolean.
            get { return SystemAtts[(int)SysAttIdx.Reserved_1208].DataRec?.vBoolean(); }
            set {
                EnsureDataRec((int)SysAttIdx.Reserved_1208);
                SystemAtts[(int)SysAttIdx.Reserved_1208].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string EmailFooterAE {
            get { return SystemAtts[(int)SysAttIdx.EmailFooterAE].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.EmailFooterAE);
                SystemAtts[(int)SysAttIdx.EmailFooterAE].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus0a {
            // Position 9, id 1301: the first of sixteen string slots, paired a and b for 0 to 7,
            // ending at id 1316 in position 24.
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus0a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus0a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus0a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus0b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus0b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus0b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus0b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus1a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus1a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus1a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus1a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus1b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus1b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus1b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus1b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus2a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus2a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus2a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus2a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus2b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus2b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus2b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus2b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus3a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus3a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus3a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus3a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus3b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus3b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus3b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus3b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus4a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus4a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus4a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus4a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus4b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus4b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus4b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus4b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus5a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus5a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus5a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus5a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus5b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus5b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus5b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus5b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus6a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus6a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus6a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus6a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus6b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus6b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus6b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus6b].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus7a {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus7a].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus7a);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus7a].DataRec.v = value;
            }
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [JsonIgnore]
        public string CustomActivityStatus7b {
            get { return SystemAtts[(int)SysAttIdx.CustomActivityStatus7b].DataRec?.vString(); }
            set {
                EnsureDataRec((int)SysAttIdx.CustomActivityStatus7b);
                SystemAtts[(int)SysAttIdx.CustomActivityStatus7b].DataRec.v = value;
            }
        }

        /// <summary>
        /// Built on first access and cached in the inherited _SystemAtts field, so later reads
        /// share one list and its DataRec records. The Add order fixes each attribute's position,
        /// which must equal its SysAttIdx value; ids are not in position order, since 1210 and 1218
        /// come after 1316.
        /// </summary>
        public override List<DataAtt> SystemAtts {
            get {
                if (_SystemAtts == null) {
                    _SystemAtts = new List<DataAtt>();
                    // Every entry gets its id, the object type as an int, a DataTypes value, a
                    // display label and Category.System.
                    _SystemAtts.Add(new DataAtt { id = 1201, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Activation Code", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1202, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "ExpiryDateTicks", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1203, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "ApiAddressMobile", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1204, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "ApiAddressDesktopAE", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1205, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "ApiAddressDesktopEX", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1206, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "DataSourceUrlPrefix", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1207, B = (int)ObjType, C = DataAtt.DataTypes.Numeric, D = "LastSynchedWithSIMWhenLastModified", E = DataAtt.Category.System });
                    // Kept in place as a Boolean entry so the entries after it keep their
                    // positions.
                    _SystemAtts.Add(new DataAtt { id = 1208, B = (int)ObjType, C = DataAtt.DataTypes.Boolean, D = "Reserved (was IsSystemMaintenanceEnabled)", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1209, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Email Footer (AE)", E = DataAtt.Category.System });

                    // Sixteen entries, ids 1301-1316, filling positions 9-24 for
                    // CustomActivityStatus0a..7b; the Plan Source and weights entries follow at 25
                    // and 26.
                    _SystemAtts.Add(new DataAtt { id = 1301, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 0a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1302, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 0b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1303, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 1a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1304, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 1b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1305, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 2a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1306, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 2b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1307, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 3a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1308, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 3b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1309, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 4a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1310, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 4b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1311, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 5a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1312, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 5b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1313, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 6a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1314, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 6b", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1315, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 7a", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt { id = 1316, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "Custom Activity Status 7b", E = DataAtt.Category.System });

                    // 1210 - Planning source. 0 = AeNative (default), 1 = P6Planned.
                    _SystemAtts.Add(new DataAtt { id = PlanSourceAttId, B = (int)ObjType, C = DataAtt.DataTypes.Numeric, D = "Plan Source", E = DataAtt.Category.System });

                    // 1218 - P6 progress-weight snapshot (JSON). Empty / missing attribute = no project preference set.
                    _SystemAtts.Add(new DataAtt { id = P6ProgressWeightsAttId, B = (int)ObjType, C = DataAtt.DataTypes.String, D = "P6 Progress Weights", E = DataAtt.Category.System });
                }
                // Returns the cached list; later calls skip construction.
                return _SystemAtts;
            }
        }
    }
}
