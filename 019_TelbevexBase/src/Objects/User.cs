/*
 * Describes a user record on top of Obj, storing identity and notification settings as system
 * attributes whose list order matches SysAttIdx and whose ids are the ATT_ constants. Typed
 * getters and setters read or write the DataRec of each entry. Notification preferences go through
 * NotificationPreferenceRules on read and have bit 128 set on write by the Set methods. B holds
 * the user's AuthContexts value, and ToString combines D with the stored email.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using Telbevex.Base.Notifications;

namespace Telbevex.Base.Objects
{
    [SuppressMessage("Design", "IDE0060", Justification = "Check design")]
    public class User : Obj
    {
        #region "Constants"
        /// <summary>
        /// Values start at 1, so a stored B of 0 reads back as an unnamed AuthContexts value.
        /// </summary>
        public enum AuthContexts { AzureCloud = 1, ActiveDirectory = 2, Sql = 3, NoAuth = 4 };
        // System atts
        public enum SysAttIdx { idKey, IdentityProvider, FamilyName, GivenName, Email, NotificationTypePrefs, NotificationSubTypePrefs };
        /// <summary>
        /// Ids 1241 to 1247 follow SysAttIdx order: idKey is position 0 with id 1241, and
        /// NotificationSubTypePrefs is position 6 with id 1247.
        /// </summary>
        public const int ATT_idKey = 1241;
        public const int ATT_IdentityProvider = 1242;
        public const int ATT_FamilyName = 1243;
        public const int ATT_GivenName = 1244;
        public const int ATT_Email = 1245;
        public const int ATT_NotificationTypePrefs = 1246;
        public const int ATT_NotificationSubTypePrefs = 1247;
        #endregion
        #region "Properties"
        /// <summary>
        /// Carries only Newtonsoft's ignore attribute, unlike the wrappers below, which also carry
        /// the System.Text.Json one.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Email
        {
            get
            {
                return GetEmail();
            }
        }
        #endregion
        #region "Methods"
        public string GetEmail()
        {
            // Returns null when no record has been stored for the Email attribute.
            return this.SystemAtts[(int)SysAttIdx.Email].DataRec?.vString();
        }
        public string GetFamilyName() { return this.SystemAtts[(int)SysAttIdx.FamilyName].DataRec?.vString(); }
        public string GetGivenName() { return this.SystemAtts[(int)SysAttIdx.GivenName].DataRec?.vString(); }
        /// <summary>
        /// Passes the raw stored number, or null when nothing is stored, to
        /// NotificationPreferenceRules.DecodeTypes, which turns it into NotificationType flags.
        /// </summary>
        public NotificationType GetNotificationTypePrefs()
        {
            return NotificationPreferenceRules.DecodeTypes(this.SystemAtts[(int)SysAttIdx.NotificationTypePrefs].DataRec?.vDouble());
        }
        public void SetNotificationTypePrefs(NotificationType flags)
        {
            this.EnsureDataRec((int)SysAttIdx.NotificationTypePrefs);
            // Sets bit 128 on top of the flag bits before storing, so flags with value 5 are
            // stored as 133. Writing through the NotificationTypePrefs property instead stores the
            // number as given, without this bit.
            this.SystemAtts[(int)SysAttIdx.NotificationTypePrefs].DataRec.v = (int)flags | 128;
        }
        public NotificationSubType GetNotificationSubTypePrefs()
        {
            return NotificationPreferenceRules.DecodeSubTypes(this.SystemAtts[(int)SysAttIdx.NotificationSubTypePrefs].DataRec?.vDouble());
        }
        public void SetNotificationSubTypePrefs(NotificationSubType flags)
        {
            this.EnsureDataRec((int)SysAttIdx.NotificationSubTypePrefs);
            // Same scheme as the type preferences, kept in its own attribute with id
            // ATT_NotificationSubTypePrefs.
            this.SystemAtts[(int)SysAttIdx.NotificationSubTypePrefs].DataRec.v = (int)flags | 128;
        }

        #region "COMPAT SHIMS"
        public override AppIcon GetIcon()
        {
            return AppIcon.User;
        }
        /// <summary>
        /// With D "Ops" and an email value e, this returns "Ops (e)". An empty email is still
        /// non-null and gives "Ops ()", while a missing one gives D alone.
        /// </summary>
        public override string ToString()
        {
            string email = GetEmail();
            if (email != null)
            {
                return D + " (" + email + ")";
            }
            return D;
        }
        public override ObjTypes A => ObjTypes.User;
        public virtual AuthContexts B
        {
            // Casts the integer stored in the base class to AuthContexts.
            get { return (AuthContexts)base.B; }
            set { base.B = (int)value; }
        }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string idKey { get { return this.SystemAtts[(int)SysAttIdx.idKey].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.idKey); this.SystemAtts[(int)SysAttIdx.idKey].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string IdentityProvider { get { return this.SystemAtts[(int)SysAttIdx.IdentityProvider].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.IdentityProvider); this.SystemAtts[(int)SysAttIdx.IdentityProvider].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string FamilyName { get { return this.SystemAtts[(int)SysAttIdx.FamilyName].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.FamilyName); this.SystemAtts[(int)SysAttIdx.FamilyName].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string GivenName { get { return this.SystemAtts[(int)SysAttIdx.GivenName].DataRec?.vString(); } set { this.EnsureDataRec((int)SysAttIdx.GivenName); this.SystemAtts[(int)SysAttIdx.GivenName].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? NotificationTypePrefs { get { return this.SystemAtts[(int)SysAttIdx.NotificationTypePrefs].DataRec?.vDouble(); } set { this.EnsureDataRec((int)SysAttIdx.NotificationTypePrefs); this.SystemAtts[(int)SysAttIdx.NotificationTypePrefs].DataRec.v = value; } }
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public double? NotificationSubTypePrefs { get { return this.SystemAtts[(int)SysAttIdx.NotificationSubTypePrefs].DataRec?.vDouble(); } set { this.EnsureDataRec((int)SysAttIdx.NotificationSubTypePrefs); this.SystemAtts[(int)SysAttIdx.NotificationSubTypePrefs].DataRec.v = value; } }
        #endregion
        #endregion
        #region "Temporal Data"
        /// <summary>
        /// Built once on first access and cached in the base field. Entries must stay in SysAttIdx
        /// order because every accessor indexes by position, so new attributes go at the end.
        /// </summary>
        public override List<DataAtt> SystemAtts
        {
            get
            {
                if (base._SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = ATT_idKey, B = (int)A, C = DataAtt.DataTypes.String, D = "idKey", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = ATT_IdentityProvider, B = (int)A, C = DataAtt.DataTypes.String, D = "IdentityProvider", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = ATT_FamilyName, B = (int)A, C = DataAtt.DataTypes.String, D = "FamilyName", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = ATT_GivenName, B = (int)A, C = DataAtt.DataTypes.String, D = "GivenName", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = ATT_Email, B = (int)A, C = DataAtt.DataTypes.String, D = "Email", E = DataAtt.Category.System });
                    // The two preference attributes are numeric, matching the vDouble reads used
                    // for decoding.
                    _SystemAtts.Add(new DataAtt() { id = ATT_NotificationTypePrefs, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "NotificationTypePrefs", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = ATT_NotificationSubTypePrefs, B = (int)A, C = DataAtt.DataTypes.Numeric, D = "NotificationSubTypePrefs", E = DataAtt.Category.System });
                }
                return base._SystemAtts;
            }
        }
        #endregion
    }
}
