/*
 * Models one device's push-notification registration on top of Obj's generic fields: D is the
 * device id, B the platform, C the notification preference bits and E the active flag. The token,
 * hub registration id, timestamps and display name sit in five system attributes addressed by
 * SysAttIdx. The flag helpers change C with bitwise operations only. Create sets the Obj fields
 * first, then calls AddEmptyDataRecs, then fills the system values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Telbevex.Base.Objects
{
    /// <summary>
    /// Per-user device push registration. One user can have many devices;
    /// each gets its own row.
    ///
    /// Notification preferences live in `C` as a [Flags] enum.
    /// IsActive lives in Obj.E (1 = active).
    /// </summary>
    public class DeviceRegistration : Obj
    {
        /// <summary>
        /// Which notifications this device wants. Stored as the int in Obj.C.
        /// Use IsNotificationEnabled / EnableNotification / DisableNotification
        /// to manage.
        /// </summary>
        public virtual NotificationPreferenceFlags C
        {
            get
            {
                // Any integer stored in base C is accepted, including bit combinations with no
                // named member.
                return (NotificationPreferenceFlags)base.C;
            }
            set
            {
                base.C = (int)value;
            }
        }

        public virtual PlatformType B
        {
            get
            {
                return (PlatformType)base.B;
            }
            set
            {
                base.B = (int)value;
            }
        }

        /// <summary>
        /// The OS the device registered with. 0 / Unknown if the registering
        /// client didn't report one.
        /// </summary>
        public enum PlatformType
        {
            Unknown = 0,
            Android = 1,
            iOS = 2
        }

        /// <summary>
        /// What this device wants to be notified about.
        /// </summary>
        [Flags]
        public enum NotificationPreferenceFlags
        {
            /// <summary>
            /// Bits 1 and 4 have no member, and All is 1 + 4 + 8 + 32 + 64 = 109.
            /// </summary>
            None               = 0,
            ActivityEvent      = 1 << 0,
            ActivityDueSoon    = 1 << 2,
            ActivityOverdue    = 1 << 3,
            TeamAnnouncement   = 1 << 5,
            AccessRequest      = 1 << 6,
            All                = ActivityEvent | ActivityDueSoon | ActivityOverdue | TeamAnnouncement | AccessRequest,
        }

        // System-att layout for this Obj type
        public enum SysAttIdx
        {
            /// <summary>
            /// These positions must match the order of the Add calls in SystemAtts.
            /// </summary>
            DeviceToken = 0,
            NotificationHubRegistrationId = 1,
            CreatedUtc = 2,
            UpdatedUtc = 3,
            DeviceName = 4
        }

        // The device id is stored in D.
        public string DeviceId
        {
            get { return D; }
            set { D = value; }
        }

        // Active flag lives in Obj.E.
        public bool IsActive
        {
            // Only exactly 1 means active; 0, 2 or any other value reads as inactive, and the
            // setter only ever writes 1 or 0.
            get { return this.E == 1; }
            set { this.E = value ? 1 : 0; }
        }

        [JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public string DeviceToken
        {
            get { return SystemAtts[(int)SysAttIdx.DeviceToken].DataRec?.vString(); }
            // The assignment dereferences the slot's DataRec right after EnsureDataRec, so that
            // call must leave a record at this index; a null token is stored as null.
            set { EnsureDataRec((int)SysAttIdx.DeviceToken); SystemAtts[(int)SysAttIdx.DeviceToken].DataRec.v = value; }
        }

        [JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public string NotificationHubRegistrationId
        {
            get { return SystemAtts[(int)SysAttIdx.NotificationHubRegistrationId].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.NotificationHubRegistrationId); SystemAtts[(int)SysAttIdx.NotificationHubRegistrationId].DataRec.v = value; }
        }

        [JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public DateTime? CreatedUtc
        {
            get { return SystemAtts[(int)SysAttIdx.CreatedUtc].DataRec?.vDate(); }
            // Stores the DateTime value itself in v; the getter reads it back through vDate.
            set { EnsureDataRec((int)SysAttIdx.CreatedUtc); SystemAtts[(int)SysAttIdx.CreatedUtc].DataRec.v = value; }
        }

        [JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public DateTime? UpdatedUtc
        {
            get { return SystemAtts[(int)SysAttIdx.UpdatedUtc].DataRec?.vDate(); }
            set { EnsureDataRec((int)SysAttIdx.UpdatedUtc); SystemAtts[(int)SysAttIdx.UpdatedUtc].DataRec.v = value; }
        }

        // Cached device name for display (optional).
        [JsonIgnore][Newtonsoft.Json.JsonIgnore]
        public string DeviceName
        {
            get { return SystemAtts[(int)SysAttIdx.DeviceName].DataRec?.vString(); }
            set { EnsureDataRec((int)SysAttIdx.DeviceName); SystemAtts[(int)SysAttIdx.DeviceName].DataRec.v = value; }
        }

        public override ObjTypes A
        {
            get { return ObjTypes.DeviceRegistration; }
        }

        public override List<DataAtt> SystemAtts
        {
            get
            {
                // The list is built once and cached. Each of the five entries is tagged with this
                // type through B and has a fixed id from 1601 to 1605.
                if (_SystemAtts == null)
                {
                    _SystemAtts = new List<DataAtt>();
                    _SystemAtts.Add(new DataAtt() { id = 1601, B = (int)A, C = DataAtt.DataTypes.String, D = "Device Token", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1602, B = (int)A, C = DataAtt.DataTypes.String, D = "Notification Hub Registration Id", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1603, B = (int)A, C = DataAtt.DataTypes.Date, D = "Created Utc", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1604, B = (int)A, C = DataAtt.DataTypes.Date, D = "Updated Utc", E = DataAtt.Category.System });
                    _SystemAtts.Add(new DataAtt() { id = 1605, B = (int)A, C = DataAtt.DataTypes.String, D = "Device Name", E = DataAtt.Category.System });
                }

                return _SystemAtts;
            }
        }

        //----------------------------------------------------------------
        // Helper: query/OR/store the preference flags on Obj.C.
        //----------------------------------------------------------------
        public bool IsNotificationEnabled(NotificationPreferenceFlags flag)
        {
            // True only when every bit of flag is set. With C = ActivityEvent | ActivityOverdue (1
            // | 8 = 9), asking for ActivityDueSoon (4) gives 9 & 4 = 0, so false. Asking for None
            // always gives true.
            return (this.C & flag) == flag;
        }

        public void EnableNotification(NotificationPreferenceFlags flag)
        {
            // OR adds the given bits and leaves the others untouched; enabling a flag that is
            // already set changes nothing.
            this.C = this.C | flag;
        }

        public void DisableNotification(NotificationPreferenceFlags flag)
        {
            // Clears only the given bits: 109 with ActivityOverdue (8) removed becomes 101.
            this.C = this.C & ~flag;
        }

        public void SetNotificationPreferences(NotificationPreferenceFlags flags)
        {
            // Replaces the whole set, unlike the enable and disable helpers.
            this.C = flags;
        }

        //----------------------------------------------------------------
        // Creates an active registration with all notifications enabled
        // and the created/updated times set to now.
        //----------------------------------------------------------------
        public static DeviceRegistration Create(string deviceId, string deviceToken, PlatformType platform, string deviceName = null)
        {
            // New registrations start active with every notification enabled (C = All = 109).
            DeviceRegistration reg = new DeviceRegistration()
            {
                DeviceId = deviceId,
                B = platform,
                C = NotificationPreferenceFlags.All,
                IsActive = true
            };

            // AddEmptyDataRecs runs before the system-value setters, which write through each
            // slot's DataRec.
            reg.AddEmptyDataRecs();
            reg.DeviceToken = deviceToken;
            // DateTime.UtcNow is read twice, so CreatedUtc and UpdatedUtc can differ by a few
            // ticks.
            reg.CreatedUtc = DateTime.UtcNow;
            reg.UpdatedUtc = DateTime.UtcNow;
            // A null name is stored as a null value.
            reg.DeviceName = deviceName;
            return reg;
        }
    }
}
