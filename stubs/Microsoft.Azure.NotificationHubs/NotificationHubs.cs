// Stand-in for Microsoft.Azure.NotificationHubs (a push service, not served here): plain, no hub is reached, so every call fails.
namespace Microsoft.Azure.NotificationHubs
{
    public abstract class RegistrationDescription
    {
        protected RegistrationDescription(string pnsHandle) => PnsHandle = pnsHandle;

        public string PnsHandle { get; }
        public string RegistrationId { get; set; }
        public ISet<string> Tags { get; set; }
    }

    public class FcmV1RegistrationDescription : RegistrationDescription
    {
        public FcmV1RegistrationDescription(string fcmV1RegistrationId) : base(fcmV1RegistrationId) { }
    }

    public class AppleRegistrationDescription : RegistrationDescription
    {
        public AppleRegistrationDescription(string deviceToken) : base(deviceToken) { }
    }

    public abstract class Notification
    {
        protected Notification(string body) => Body = body;

        public string Body { get; }
        public Dictionary<string, string> Headers { get; } = new();
    }

    public class AppleNotification : Notification
    {
        public AppleNotification(string jsonPayload) : base(jsonPayload) { }
    }

    public enum NotificationOutcomeState
    {
        Unknown,
        Enqueued,
        Processing,
        Completed,
        Abandoned,
        NoTargetFound,
    }

    public class RegistrationResult
    {
        public string ApplicationPlatform { get; set; }
        public string PnsHandle { get; set; }
        public string RegistrationId { get; set; }
        public string Outcome { get; set; }
    }

    public class NotificationOutcome
    {
        public string TrackingId { get; set; }
        public NotificationOutcomeState State { get; set; }
        public List<RegistrationResult> Results { get; set; }
    }

    /// <summary>The client of one hub. The stand-in has no service behind it: each call throws.</summary>
    public class NotificationHubClient
    {
        NotificationHubClient(string hubPath) => HubPath = hubPath;

        public string HubPath { get; }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath, bool enableTestSend)
        {
            ArgumentException.ThrowIfNullOrEmpty(connectionString);
            ArgumentException.ThrowIfNullOrEmpty(notificationHubPath);
            // Unlike the real client, which parses the connection string and rejects a malformed
            // one, this stub only checks that both strings are non-empty.
            return new NotificationHubClient(notificationHubPath);
        }

        NotSupportedException Unavailable() => new($"Notification hub '{HubPath}' is not reachable: this build carries a push-service stand-in.");

        /// <summary>
        /// The failure comes back as a faulted task, so it surfaces where the task is awaited,
        /// while the real client sends the request to the hub.
        /// </summary>
        public Task<T> CreateRegistrationAsync<T>(T registration) where T : RegistrationDescription
            => Task.FromException<T>(Unavailable());

        public Task<T> CreateOrUpdateRegistrationAsync<T>(T registration) where T : RegistrationDescription
            => Task.FromException<T>(Unavailable());

        public Task DeleteRegistrationAsync(string registrationId)
            => Task.FromException(Unavailable());

        public Task<NotificationOutcome> SendFcmV1NativeNotificationAsync(string jsonPayload, string tagExpression)
            => Task.FromException<NotificationOutcome>(Unavailable());

        public Task<NotificationOutcome> SendNotificationAsync(Notification notification, string tagExpression)
            => Task.FromException<NotificationOutcome>(Unavailable());
    }
}

namespace Microsoft.Azure.NotificationHubs.Messaging
{
    public class MessagingEntityNotFoundException : Exception
    {
        public MessagingEntityNotFoundException(string message) : base(message) { }
    }
}
