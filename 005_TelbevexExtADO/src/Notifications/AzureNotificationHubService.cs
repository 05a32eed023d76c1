using Microsoft.Azure.NotificationHubs;
using Microsoft.Azure.NotificationHubs.Messaging;
using Newtonsoft.Json;
using Telbevex.Base.Notifications;
using Telbevex.Base.Objects;
using PlatformType = Telbevex.Base.Objects.DeviceRegistration.PlatformType;

namespace Telbevex.Ext.ADO.Notifications;

/// <summary>
/// Uses Azure Notification Hubs client SDK to register devices and send push notifications.
/// </summary>
public class AzureNotificationHubService
{
    private readonly NotificationHubClient _hubClient;
    private readonly string _hubName;

    // APNs push type "alert" requires apns-topic = app bundle ID.
    private const string ApnsBundleId = "YOUR_APNS_BUNDLE_ID";

    /// <summary>
    /// Creates a new Azure Notification Hub Service.
    /// </summary>
    /// <param name="connectionString">The full access connection string</param>
    /// <param name="hubName">The name of the Notification Hub</param>
    /// <param name="enableTestSend">Enable test send for debugging (reveals per-device results)</param>
    public AzureNotificationHubService(string connectionString, string hubName, bool enableTestSend = false)
    {
        if (string.IsNullOrEmpty(connectionString))
            throw new ArgumentNullException(nameof(connectionString));
        if (string.IsNullOrEmpty(hubName))
            throw new ArgumentNullException(nameof(hubName));

        _hubName = hubName;
        _hubClient = NotificationHubClient.CreateClientFromConnectionString(
            connectionString,
            hubName,
            enableTestSend
        );
    }

    /// <summary>
    /// Registers a device with the Notification Hub.
    /// </summary>
    /// <param name="registration">The device registration information</param>
    /// <param name="userId_Telbevex">The Telbevex user ID</param>
    /// <param name="teamIds">
    /// Optional list of team IDs the user belongs to. Each team is added as a
    /// tag (team:{id}) so that team-wide notifications can reach the user's device.
    /// </param>
    /// <returns>The Notification Hub registration ID</returns>
    public async Task<string> RegisterDeviceAsync(
        DeviceRegistration registration,
        int userId_Telbevex,
        List<int>? teamIds = null)
    {
        // Build tags
        var tags = new List<string>
        {
            $"user:{userId_Telbevex}",
            $"platform:{registration.B}"
        };

        // Each team adds a "team:{id}" tag, which is the form SendToTeamAsync targets; duplicate
        // ids collapse in the tag set below.
        if (teamIds != null)
        {
            foreach (var teamId in teamIds)
            {
                tags.Add($"team:{teamId}");
            }
        }

        // Choose registration type based on platform
        RegistrationDescription description;
        
        // Any platform other than Android, including unknown values, is registered as APNs.
        if (registration.B == PlatformType.Android)  // FCM for Android (B=1)
        {
            var fcmReg = new FcmV1RegistrationDescription(registration.DeviceToken);
            fcmReg.Tags = new HashSet<string>(tags);
            description = fcmReg;
        }
        else  // APNS for iOS
        {
            // Ensure token is lowercase
            var apnsReg = new AppleRegistrationDescription(
                registration.DeviceToken?.ToLowerInvariant());
            // A HashSet drops duplicate tags, for example the same team id listed twice.
            apnsReg.Tags = new HashSet<string>(tags);
            description = apnsReg;
        }

        // Use CreateOrUpdate if we have an existing registration ID (update with tags)
        // Otherwise CreateRegistration (new registration with tags)
        string notificationRegistrationId;

        // With a stored id the existing registration is overwritten in place, so its tags are
        // replaced and not merged; without one a new registration id is issued, which the caller
        // must persist.
        if (!string.IsNullOrEmpty(registration.NotificationHubRegistrationId))
        {
            // Set the existing registration ID for update
            description.RegistrationId = registration.NotificationHubRegistrationId;

            var createOrUpdateReg = await _hubClient.CreateOrUpdateRegistrationAsync(description);
            notificationRegistrationId = createOrUpdateReg.RegistrationId;
        }
        else
        {
            // Create new registration with platform-specific type AND tags
            var createdReg = await _hubClient.CreateRegistrationAsync(description);
            notificationRegistrationId = createdReg.RegistrationId;
        }

        return notificationRegistrationId;
    }

    /// <summary>
    /// Unregisters a device from the Notification Hub.
    /// </summary>
    /// <param name="registrationId">The Notification Hub registration ID to delete</param>
    public async Task UnregisterDeviceAsync(string registrationId)
    {
        // A null or empty id is a no-op, so callers need not check first.
        if (string.IsNullOrEmpty(registrationId))
            return;

        try
        {
            // A registration that is already gone is treated as success; any other failure
            // propagates.
            await _hubClient.DeleteRegistrationAsync(registrationId);
        }
        catch (MessagingEntityNotFoundException)
        {
            // Already deleted, ignore
        }
    }

    /// <summary>
    /// Sends a push notification to a specific user identified by userId tag.
    /// </summary>
    /// <param name="userId_Telbevex">The user ID (without the 'user:' prefix)</param>
    /// <param name="payload">The notification payload containing title, body, type, etc.</param>
    /// <returns>PushNotificationResult with success status and device count</returns>
    public async Task<PushNotificationResult> SendToUserAsync(
        int userId_Telbevex,
        PushNotificationPayload payload)
    {
        // Tag using the format set during registration: "user:{id}"
        var tagExpression = $"user:{userId_Telbevex}";

        // Must match the "user:{id}" tag written in RegisterDeviceAsync or no device is reached.
        return await SendWithTagExpressionAsync(tagExpression, payload);
    }

    /// <summary>
    /// Sends a push notification to all users in a team identified by teamId tag.
    /// </summary>
    /// <param name="teamId">The team ID</param>
    /// <param name="payload">The notification payload containing title, body, type, etc.</param>
    /// <returns>PushNotificationResult with success status, device count, and tracking ID</returns>
    public async Task<PushNotificationResult> SendToTeamAsync(
        int teamId,
        PushNotificationPayload payload)
    {
        // Tag using the format set during registration: "team:{id}"
        var tagExpression = $"team:{teamId}";

        return await SendWithTagExpressionAsync(tagExpression, payload);
    }

    /// <summary>
    /// Sends a push notification to multiple users by userId tags.
    /// </summary>
    /// <param name="userIds_Telbevex">List of user IDs (without 'user:' prefix)</param>
    /// <param name="payload">The notification payload containing title, body, type, etc.</param>
    /// <returns>PushNotificationResult with aggregated success status and device count</returns>
    public async Task<PushNotificationResult> SendToUsersAsync(
        List<int> userIds_Telbevex,
        PushNotificationPayload payload)
    {
        // An empty or null list counts as success with zero devices, and nothing is sent.
        if (userIds_Telbevex == null || userIds_Telbevex.Count == 0)
        {
            return new PushNotificationResult { Success = true, DeviceCount = 0 };
        }

        var results = new List<PushNotificationResult>();
        // Users go in batches of 20 ORed tags; 45 users, for example, make three sends of 20, 20
        // and 5.
        var batches = SplitList(userIds_Telbevex, 20); // Azure has limits on tag expression length

        foreach (var batch in batches)
        {
            var tagExpression = string.Join(" || ", batch.Select(id => $"user:{id}"));
            var result = await SendWithTagExpressionAsync(tagExpression, payload);
            results.Add(result);
        }

        // Overall success needs every batch to succeed; device counts add up, and error and
        // diagnostic texts are joined with "; ", skipping empty ones.
        return new PushNotificationResult
        {
            Success     = results.All(r => r.Success),
            DeviceCount = results.Sum(r => r.DeviceCount),
            ErrorMessage= string.Join("; ", results.Where(r => !string.IsNullOrEmpty(r.ErrorMessage))
                                                         .Select(r => r.ErrorMessage)),
            DiagnosticInfo = string.Join("; ", results.Where(r => !string.IsNullOrEmpty(r.DiagnosticInfo))
                                                         .Select(r => r.DiagnosticInfo))
        };
    }

    /// <summary>
    /// Internal method to send notification with a tag expression.
    /// Sends both FCM (Android) and APNS (iOS) native notifications.
    /// Returns detailed outcome information including tracking IDs.
    /// </summary>
    private async Task<PushNotificationResult> SendWithTagExpressionAsync(
        string tagExpression,
        PushNotificationPayload payload)
    {
        // Any exception, from either send or from payload building, becomes Success=false with
        // only the message; if the APNs send throws, the already completed FCM send is not
        // reported.
        try
        {
            // Create FCM payload with data for Android
            var fcmPayload = CreateFcmPayload(payload);
            
            // Create APNS payload with data for iOS
            var apnsPayload = CreateApnsPayload(payload);
            
            // Send FCM native notification (Android) - Notification Hubs API V1
            var fcmOutcome = await _hubClient.SendFcmV1NativeNotificationAsync(fcmPayload, tagExpression);
            
            // Send APNS notification (iOS) - must use {aps:{...}} wrapper.
            // Headers require push type 'alert' and a higher priority.
            var apnsNotification = new AppleNotification(apnsPayload);
            // These three headers are set together; the topic must be the app bundle id for alert
            // pushes.
            apnsNotification.Headers["apns-push-type"] = "alert";
            apnsNotification.Headers["apns-priority"] = "10"; // Delivered immediately, even when phone is asleep
            apnsNotification.Headers["apns-topic"] = ApnsBundleId; // Required for APNs push type 'alert'
            var apnsOutcome = await _hubClient.SendNotificationAsync(apnsNotification, tagExpression);

            // Collect diagnostic info
            var diagnostics = new List<string>();
            diagnostics.Add($"Tag='{tagExpression}'");

            if (fcmOutcome != null)
            {
                diagnostics.Add($"FCM TrackingId={fcmOutcome.TrackingId}, State={fcmOutcome.State}");
                // Results are only filled when the client was built with enableTestSend; otherwise
                // they are null and the device count below is 0.
                if (fcmOutcome.Results != null)
                {
                    diagnostics.Add($"FCM Results count={fcmOutcome.Results.Count}");
                    foreach (var r in fcmOutcome.Results)
                    {
                        diagnostics.Add($"  FCM: ApplicationPlatform={r.ApplicationPlatform}, PnsHandle={r.PnsHandle}, RegistrationId={r.RegistrationId}, Outcome={r.Outcome}");
                    }
                }
                else
                {
                    diagnostics.Add("FCM Results=null (enable test send for per-device results)");
                }
            }

            if (apnsOutcome != null)
            {
                diagnostics.Add($"APNs TrackingId={apnsOutcome.TrackingId}, State={apnsOutcome.State}");
                if (apnsOutcome.Results != null)
                {
                    diagnostics.Add($"APNs Results count={apnsOutcome.Results.Count}");
                    foreach (var r in apnsOutcome.Results)
                    {
                        diagnostics.Add($"  APNs: ApplicationPlatform={r.ApplicationPlatform}, PnsHandle={r.PnsHandle}, RegistrationId={r.RegistrationId}, Outcome={r.Outcome}");
                    }
                }
                else
                {
                    diagnostics.Add("APNs Results=null (enable test send for per-device results)");
                }
            }

            // Detect invalid registrations and remove them
            var invalidRegistrationIds = new List<string>();
            // Auto-cleanup therefore only runs with test send enabled, since it relies on
            // per-device results.
            foreach (var outcome in new[] { fcmOutcome, apnsOutcome })
            {
                if (outcome?.Results != null)
                {
                    foreach (var r in outcome.Results)
                    {
                        // Any outcome text containing "invalid", in any case, marks the
                        // registration for deletion.
                        if (r.Outcome != null && r.Outcome.Contains("invalid", StringComparison.OrdinalIgnoreCase)
                            && !string.IsNullOrEmpty(r.RegistrationId))
                        {
                            invalidRegistrationIds.Add(r.RegistrationId);
                        }
                    }
                }
            }

            if (invalidRegistrationIds.Count > 0)
            {
                diagnostics.Add($"Auto-removing {invalidRegistrationIds.Count} invalid registration(s)");
                foreach (var regId in invalidRegistrationIds)
                {
                    // A failed delete is recorded in the diagnostics and does not fail the send.
                    try
                    {
                        await _hubClient.DeleteRegistrationAsync(regId);
                        diagnostics.Add($"  Removed NH registration {regId}");
                    }
                    catch (Exception ex)
                    {
                        diagnostics.Add($"  Failed to remove NH registration {regId}: {ex.Message}");
                    }
                }
            }

            // The count is of per-device results, not of devices targeted; without test send it is
            // always 0 even on delivery.
            var deviceCount = (fcmOutcome?.Results?.Count ?? 0) + (apnsOutcome?.Results?.Count ?? 0);
            var diagnosticInfo = string.Join("; ", diagnostics);

            // Return with tracking ID
            return new PushNotificationResult
            {
                Success = true,
                DeviceCount = deviceCount,
                TrackingId = fcmOutcome?.TrackingId ?? apnsOutcome?.TrackingId,
                DiagnosticInfo = diagnosticInfo,
                InvalidHandleCount = invalidRegistrationIds.Count
            };
        }
        catch (Exception ex)
        {
            return new PushNotificationResult
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Creates the FCM payload for Android native notifications.
    /// FCM (Firebase Cloud Messaging) uses the Notification Hubs API V1 format: {message: {notification: {title, body}, data: {...}, android: {...}}}
    /// </summary>
    private string CreateFcmPayload(PushNotificationPayload payload)
    {
        // Every data value is a string because FCM data maps only accept string values; missing
        // optional values are sent as "" rather than left out.
        var fcmNotification = new
        {
            message = new
            {
                notification = new
                {
                    title = payload.Title,
                    body = payload.Body
                },
                data = new Dictionary<string, string>
                {
                    { "notificationType", ((int)payload.NotificationType).ToString() },
                    { "notificationSubType", ((int)payload.NotificationSubType).ToString() },
                    { "projectId", payload.ProjectId.ToString() },
                    { "activityId", payload.Activity_id.ToString() },
                    { "activityCount", payload.ActivityCount.ToString() },
                    { "teamId", payload.TeamTelbevexId?.ToString() ?? "" },
                    { "relId", payload.RelId?.ToString() ?? "" },
                    { "userDrivenEventIds", payload.UserDrivenEvent_ids != null ? string.Join(",", payload.UserDrivenEvent_ids) : "" },
                    { "deepLink", payload.GetDeepLink() }
                },
                android = new
                {
                    priority = "high",
                    notification = new
                    {
                        click_action = "OPEN_ACTIVITY",
                        channel_id = "ae_notifications"
                    }
                }
            }
        };

        return JsonConvert.SerializeObject(fcmNotification);
    }

    /// <summary>
    /// Unlike the FCM payload, optional fields are omitted here when zero, null or empty, so iOS
    /// clients must treat a missing key as absent.
    /// </summary>
    private string CreateApnsPayload(PushNotificationPayload payload)
    {
        // iOS APNS native notifications require this format: {aps: {alert: {...}, sound: "default"}, customData...}
        var apnsNotification = new Dictionary<string, object>
        {
            { "aps", new
                {
                    alert = new
                    {
                        title = payload.Title,
                        body = payload.Body
                    },
                    sound = "default",
                    badge = 1
                }
            },
            { "notificationType", ((int)payload.NotificationType).ToString() },
            { "notificationSubType", ((int)payload.NotificationSubType).ToString() },
            { "projectId", payload.ProjectId.ToString() },
            { "deepLink", payload.GetDeepLink() }
        };

        // Add optional data fields only if they have values
        if (payload.Activity_id > 0)
            apnsNotification["activityId"] = payload.Activity_id.ToString();
        if (payload.ActivityCount > 0)
            apnsNotification["activityCount"] = payload.ActivityCount.ToString();
        if (payload.TeamTelbevexId.HasValue)
            apnsNotification["teamId"] = payload.TeamTelbevexId.Value.ToString();
        if (payload.RelId.HasValue)
            apnsNotification["relId"] = payload.RelId.Value.ToString();
        if (payload.UserDrivenEvent_ids != null && payload.UserDrivenEvent_ids.Count > 0)
            apnsNotification["userDrivenEventIds"] = string.Join(",", payload.UserDrivenEvent_ids);

        return JsonConvert.SerializeObject(apnsNotification);
    }

    /// <summary>
    /// Splits a list into smaller batches of a specified size.
    /// </summary>
    private static List<List<T>> SplitList<T>(List<T> source, int batchSize)
    {
        var batches = new List<List<T>>();
        // The last batch holds the remainder; an empty source gives no batches. batchSize must be
        // positive or the loop never ends.
        for (int i = 0; i < source.Count; i += batchSize)
        {
            batches.Add(source.Skip(i).Take(batchSize).ToList());
        }
        return batches;
    }
}
