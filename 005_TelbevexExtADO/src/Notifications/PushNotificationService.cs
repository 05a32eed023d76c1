/*
 * Coordinates push notifications by pairing a notification hub client with database objects that
 * record each user's devices. Registering a device first deactivates any active record of the same
 * device id held by another user, then either updates this user's existing record or creates a new
 * object plus a user-to-device relation; only after the database write does it register with the
 * hub, and it then stores the returned hub id by saving system attribute 1. Unregistering removes
 * the hub registration and marks the record inactive. Sending drops users whose preference flags
 * exclude the notification type before passing the rest to the hub. Column E is written as 1
 * alongside IsActive = true and 0 alongside IsActive = false, and lookups treat E == 1 as active.
 */
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Notifications;
using Telbevex.Base.Rel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Notifications
{
    /// <summary>
    /// Push notification coordination.
    /// Pass TrafficRouterCallInfo from caller for logging (or null to skip).
    /// </summary>
    public class PushNotificationService
    {
        /// <summary>
        /// Built once in the constructor and shared by registration, removal and sending.
        /// </summary>
        private readonly AzureNotificationHubService _hubService;
        /// <summary>
        /// Besides serving every query, its User (if set) supplies the acting user id in
        /// SaveSystemAtt, falling back to 0.
        /// </summary>
        private readonly DbConn _db;

        public PushNotificationService(string notificationHubConnectionString, string notificationHubName, DbConn dbTelbevex, bool enableTestSend = false)
        {
            _hubService = new AzureNotificationHubService(
                notificationHubConnectionString,
                notificationHubName,
                enableTestSend);
            _db = dbTelbevex;
        }

        /// <summary>
        /// The filter type comes from the payload itself, so a null payload throws before any user
        /// is checked.
        /// </summary>
        public async Task<PushNotificationResult> SendNotificationAsync(TrafficRouterCallInfo callInfo, List<int> targetUserIds_Telbevex, PushNotificationPayload payload, string logContext)
        {
            return await SendFilteredNotificationAsync(callInfo, payload.NotificationType, targetUserIds_Telbevex, payload, logContext);
        }

        public async Task<DeviceRegistration> RegisterDeviceAsync(DeviceRegistrationRequest request, int userId_Telbevex, List<int> teamIds = null, TrafficRouterCallInfo callinfo = null)
        {
            // Runs before the lookup so that an active record of this device id under a different
            // user is deactivated and detached before this user claims it.
            await RemoveDeviceFromOtherUsersAsync(request.DeviceId, userId_Telbevex, callinfo);

            // The lookup matches on device id without checking E, so an inactive record of this
            // user is reactivated here rather than duplicated.
            var existing = GetDeviceRegistration(userId_Telbevex, request.DeviceId);
            if (existing != null)
            {
                callinfo?.AddTimestamp($"Updating existing device registration {existing.id}...");
                existing.DeviceToken = request.DeviceToken;
                // Any platform other than Android is stored as iOS.
                DeviceRegistration.PlatformType platform = (request.Platform == DevicePlatform.Android) ? DeviceRegistration.PlatformType.Android : DeviceRegistration.PlatformType.iOS;
                existing.B = platform;
                existing.IsActive = true;
                existing.UpdatedUtc = DateTime.UtcNow;
                if (!string.IsNullOrEmpty(request.DeviceName))
                    existing.DeviceName = request.DeviceName;
                // Platform and the active flag are written straight to object columns; the
                // remaining fields go through the system attributes below.
                EObj.UpdateX(_db, "B", existing.id, (int)platform);
                EObj.UpdateX(_db, "E", existing.id, 1);
                SaveSystemAtts(existing.SystemAtts);

                // Logs at most the first 20 token characters: a 64-character token shows 20, an
                // 8-character one shows all 8, and a null token logs nothing.
                callinfo?.AddTimestamp($"Calling Azure NH RegisterDeviceAsync (update). Token={request.DeviceToken?.Substring(0, Math.Min(20, request.DeviceToken?.Length ?? 0))}..., Platform={existing.B}");
                // The database record is already updated and active at this point, so a hub
                // failure leaves it active without a fresh hub id.
                existing.NotificationHubRegistrationId = await _hubService.RegisterDeviceAsync(existing, userId_Telbevex, teamIds);
                callinfo?.AddTimestamp($"Azure NH returned registrationId={existing.NotificationHubRegistrationId}");

                // Only attribute 1 is saved after the hub id is assigned, so it is the record that
                // holds that id.
                var attNHRegId = existing.SystemAtts[1];
                if (attNHRegId.DataRec != null) EDat.Update_backendOnly(attNHRegId.DataRec, _db, userId_Telbevex);

                return existing;
            }

            var platformType = (request.Platform == DevicePlatform.Android) ? DeviceRegistration.PlatformType.Android : DeviceRegistration.PlatformType.iOS;
            var newDevice = DeviceRegistration.Create(
                request.DeviceId,
                request.DeviceToken,
                platformType,
                request.DeviceName);

            // Create DB record before registering with Azure NH
            var (objId, objSysAtts) = EObj.AddAndReturnIdAndSystemData(_db, userId_Telbevex, (int)ObjTypes.DeviceRegistration, (int)newDevice.B, (int)newDevice.C, newDevice.D, newDevice.E);
            // SystemAtts is assigned before the token, dates and name are set, and SaveSystemAtts
            // then writes those values.
            newDevice.id = objId;
            newDevice.SystemAtts = objSysAtts;
            newDevice.DeviceToken = request.DeviceToken;
            newDevice.CreatedUtc = DateTime.UtcNow;
            newDevice.UpdatedUtc = DateTime.UtcNow;
            if (!string.IsNullOrEmpty(request.DeviceName))
                newDevice.DeviceName = request.DeviceName;
            SaveSystemAtts(newDevice.SystemAtts);

            // This relation is what GetDeviceRegistration and the other child lookups follow, with
            // the user as both creator and parent.
            await ERel.Create(_db, userId_Telbevex, userId_Telbevex, newDevice.id, RelTypes.User_DeviceRegistration, 0, 0, 0);

            callinfo?.AddTimestamp($"DB record created. id={newDevice.id}. Calling Azure NH RegisterDeviceAsync (new). Token={request.DeviceToken?.Substring(0, Math.Min(20, request.DeviceToken?.Length ?? 0))}..., Platform={newDevice.B}");
            // If the hub call throws, the object and relation remain in the database without a hub
            // id.
            newDevice.NotificationHubRegistrationId = await _hubService.RegisterDeviceAsync(newDevice, userId_Telbevex, teamIds);
            callinfo?.AddTimestamp($"Azure NH returned registrationId={newDevice.NotificationHubRegistrationId}");

            var attNHRegIdNew = newDevice.SystemAtts[1];
            if (attNHRegIdNew.DataRec != null) EDat.Update_backendOnly(attNHRegIdNew.DataRec, _db, userId_Telbevex);

            return newDevice;
        }

        /// <summary>
        /// Searches only this user's records; an unknown device id does nothing. Without a stored
        /// hub id the hub call is skipped but the record is still deactivated.
        /// </summary>
        public async Task UnregisterDeviceAsync(int userId_Telbevex, string deviceId)
        {
            var existing = GetDeviceRegistration(userId_Telbevex, deviceId);
            if (existing != null)
            {
                if (!string.IsNullOrEmpty(existing.NotificationHubRegistrationId))
                {
                    await _hubService.UnregisterDeviceAsync(existing.NotificationHubRegistrationId);
                }
                existing.IsActive = false;
                existing.UpdatedUtc = DateTime.UtcNow;
                EObj.UpdateX(_db, "E", existing.id, 0);
                // Only system attribute 3 is saved here, not the whole list.
                SaveSystemAtt(existing.SystemAtts[3]);
            }
        }

        public NotificationPreferencesResponse GetNotificationPreferences(int userId_Telbevex)
        {
            var response = new NotificationPreferencesResponse();
            var user = EObj.GetNewObj(_db, userId_Telbevex);
            if (user != null)
            {
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(user, _db);
            }
            // A missing or non-User object falls back to a fresh User, so defaults are reported
            // instead of failing.
            NotificationType currentFlags = (user as User ?? new User()).GetNotificationTypePrefs();

            foreach (var definition in NotificationPreferenceItem.GetAllDefinitions())
            {
                // A definition is enabled only when all its bits are set: for a type of 0b0110 and
                // flags of 0b0100, the AND gives 0b0100, so it shows as disabled.
                definition.IsEnabled = (currentFlags & definition.NotificationType) == definition.NotificationType;
                response.Preferences.Add(definition);
            }
            return response;
        }

        public void UpdateNotificationPreference(int userId_Telbevex, NotificationPreferenceUpdateRequest request)
        {
            var user = EObj.GetNewObj(_db, userId_Telbevex);
            // Missing users and objects that are not User return silently without saving.
            if (user == null) return;
            EObj.LoadAndPopulateSystemDataRecs_backendOnly(user, _db);
            var u = user as User;
            if (u == null) return;

            NotificationType currentFlags = u.GetNotificationTypePrefs();
            if (request.IsEnabled)
            {
                // With flags 0b0101, enabling 0b0010 gives 0b0111.
                currentFlags |= request.NotificationType;
            }
            else
            {
                // With flags 0b0101, disabling 0b0100 gives 0b0001.
                currentFlags &= ~request.NotificationType;
            }
            u.SetNotificationTypePrefs(currentFlags);

            var dr = u.SystemAtts[5].DataRec;  // User system att 5: Push Preference flags
            if (dr == null) return;
            // Saved with the target user as the acting user.
            EDat.Update_backendOnly(dr, _db, userId_Telbevex);
        }

        // --- Private helpers ---

        private List<Tier1> GetDeviceRegistrationTier1sForUser(int userId_Telbevex)
        {
            var rels = ERel.GetChildMatches(
                _db,
                new List<int> { userId_Telbevex },
                new List<int> { (int)RelTypes.User_DeviceRegistration },
                null,
                null,
                new List<int> { (int)ObjTypes.DeviceRegistration },
                null);

            // Keeps only active registrations, then loads system data for each one kept.
            var list = rels.Where(t => t.o1.E == 1).ToList();

            foreach (var t in list)
            {
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(t.o1, _db);
            }
            return list;
        }

        private List<DeviceRegistration> GetDeviceRegistrationsForUser(int userId_Telbevex)
        {
            return GetDeviceRegistrationTier1sForUser(userId_Telbevex)
                .Select(t => ConvertToDeviceRegistration(t.o1))
                .ToList();
        }

        private DeviceRegistration GetDeviceRegistration(int userId_Telbevex, string deviceId)
        {
            // Unlike the list helper, no E filter applies, and if several records share the device
            // id the first match wins.
            var matches = ERel.GetChildMatches(
                _db,
                new List<int> { userId_Telbevex },
                new List<int> { (int)RelTypes.User_DeviceRegistration },
                null,
                null,
                new List<int> { (int)ObjTypes.DeviceRegistration },
                null);
            var match = matches.FirstOrDefault(t => t.o1.D == deviceId);
            if (match == null) return null;
            EObj.LoadAndPopulateSystemDataRecs_backendOnly(match.o1, _db);
            return ConvertToDeviceRegistration(match.o1);
        }

        /// <summary>
        /// Loads each user one at a time; ids that don't resolve to a User are dropped, and
        /// duplicate ids stay duplicated. HasFlag needs all bits of the type, and a zero type
        /// passes every user.
        /// </summary>
        private List<int> GetUsersWithNotificationEnabled(NotificationType type, List<int> userIds)
        {
            if (userIds == null || userIds.Count == 0) return new List<int>();

            var validUserIds = new List<int>();
            foreach (var uid_Telbevex in userIds)
            {
                Obj user_obj = EObj.GetNewObj(_db, uid_Telbevex);
                if (user_obj == null) continue;
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(user_obj, _db);
                User u = user_obj as User;
                if (u != null && u.GetNotificationTypePrefs().HasFlag(type))
                {
                    validUserIds.Add(uid_Telbevex);
                }
            }
            return validUserIds;
        }

        private void SaveSystemAtts(List<DataAtt> systemAtts)
        {
            foreach (var att in systemAtts)
            {
                SaveSystemAtt(att);
            }
        }

        private void SaveSystemAtt(DataAtt att)
        {
            if (att?.DataRec == null) return;
            // Date attributes holding a DateTime go through the dedicated date update; all other
            // values, and dates stored as other types, use the generic update.
            if (att.C == DataAtt.DataTypes.Date && att.DataRec.v is DateTime d)
            {
                EDat.UpdateDate_backendOnly(_db, att.DataRec.idD, d, _db.User?.id ?? 0);
                return;
            }
            EDat.Update_backendOnly(att.DataRec, _db, _db.User?.id ?? 0);
        }

        /// <summary>
        /// The new object receives the same SystemAtts list reference, so saving its attributes
        /// writes the source object's records.
        /// </summary>
        private static DeviceRegistration ConvertToDeviceRegistration(Obj obj) =>
            new DeviceRegistration
            {
                id = obj.id,
                B = (DeviceRegistration.PlatformType)obj.B,
                C = (DeviceRegistration.NotificationPreferenceFlags)obj.C,
                D = obj.D,
                E = obj.E,
                SystemAtts = obj.SystemAtts
            };

        /// <summary>
        /// For each active record with this device id, every parent user other than the caller
        /// loses the hub registration and relation, and the record is set inactive.
        /// </summary>
        private async Task RemoveDeviceFromOtherUsersAsync(string deviceId, int currentUserId_Telbevex, TrafficRouterCallInfo callinfo)
        {
            if (string.IsNullOrEmpty(deviceId))
                return;

            var matches = EObj.FindMatches_A_and_D(_db, (int)ObjTypes.DeviceRegistration, deviceId);
            if (matches == null || matches.Count == 0)
                return;

            // The foreach casts every match to DeviceRegistration, so a match of another runtime
            // type throws.
            foreach (DeviceRegistration device_reg in matches)
            {
                if (device_reg.E != 1)
                    continue;

                int deviceRegId = device_reg.id;
                var users = ERel.GetParentMatches(_db, deviceRegId,
                    new List<int> { (int)RelTypes.User_DeviceRegistration },
                    null,
                    new List<int> { (int)ObjTypes.User },
                    null);

                foreach (var tier1 in users)
                {
                    // idP is the parent side of the relation, the owning user.
                    int ownerUserId = tier1.rel0.idP;
                    if (ownerUserId == currentUserId_Telbevex)
                        continue;

                    callinfo?.AddTimestamp($"Device '{deviceId}' is registered under user {ownerUserId}. Removing old registration (obj {device_reg.id})...");
                    EObj.LoadAndPopulateSystemDataRecs_backendOnly(device_reg, _db);

                    if (!string.IsNullOrEmpty(device_reg.NotificationHubRegistrationId))
                    {
                        await _hubService.UnregisterDeviceAsync(device_reg.NotificationHubRegistrationId);
                        callinfo?.AddTimestamp($"Removed Azure NH registration {device_reg.NotificationHubRegistrationId} for old user {ownerUserId}.");
                    }

                    // Repeated for each other owner of the same record; the relation is deleted
                    // with the caller as acting user.
                    EObj.UpdateX(_db, "E", device_reg.id, 0);
                    ERel.Delete(_db, currentUserId_Telbevex, tier1.rel0.id);

                    callinfo?.AddTimestamp($"Old registration for user {ownerUserId} removed.");
                }
            }
        }

        private async Task<PushNotificationResult> SendFilteredNotificationAsync(TrafficRouterCallInfo callInfo, NotificationType notificationType, List<int> targetUserIds_Telbevex, PushNotificationPayload payload, string logContext)
        {
            // An empty or null target list counts as success with zero devices and never reaches
            // the hub.
            if (targetUserIds_Telbevex == null || targetUserIds_Telbevex.Count == 0)
            {
                callInfo?.msgs?.Add($"No users to notify for {logContext}.");
                return new PushNotificationResult { Success = true, DeviceCount = 0 };
            }

            var finalUserIds = GetUsersWithNotificationEnabled(notificationType, targetUserIds_Telbevex);

            if (finalUserIds.Count == 0)
            {
                callInfo?.msgs?.Add($"All target users have {logContext} notifications disabled.");
                // When every target has the type disabled, the result is also success with zero
                // devices.
                return new PushNotificationResult { Success = true, DeviceCount = 0 };
            }

            callInfo?.msgs?.Add($"Sending {logContext} notification to {finalUserIds.Count} users.");
            // The hub result, including failure and device count, is returned unchanged; messages
            // are logged only when both callInfo and its msgs list exist.
            var result = await _hubService.SendToUsersAsync(finalUserIds, payload);
            if (result.Success)
            {
                callInfo?.msgs?.Add($"{logContext} notification sent successfully.");
                if (!string.IsNullOrEmpty(result.DiagnosticInfo))
                    callInfo?.msgs?.Add($"NH Diagnostics: {result.DiagnosticInfo}");
            }
            else
            {
                callInfo?.msgs?.Add($"{logContext} notification failed: {result.ErrorMessage}");
            }
            return result;
        }
    }
}
