namespace Telbevex.Ext.ADO.Notifications;

/// <summary>
/// Configuration for Azure Notification Hub.
/// Values are loaded from appsettings.json (AzureNotificationHub section) or environment variables.
/// </summary>
public static class NotificationHubConfig
{
    // Configuration values - loaded from appsettings.json or env vars
    private const string KEY_KeyVaultConnString = "AzureNotificationHubConnectionString";

    /// <summary>
    /// Static state shared process-wide; Initialize overwrites it on each call.
    /// </summary>
    private static string? _connectionString;
    private static string? _hubName;
    private static bool _initialized = false;

    /// <summary>
    /// Initializes the configuration from IConfiguration.
    /// Should be called once at application startup.
    /// </summary>
    public static void Initialize(Microsoft.Extensions.Configuration.IConfiguration? configuration)
    {
        // With no configuration the values stay unset and the getters fall back to environment
        // variables.
        if (configuration == null) return;
        
        _connectionString = configuration["AzureNotificationHub:ConnectionString"];
        _hubName = configuration["AzureNotificationHub:HubName"];
        
        // Fall back to Key Vault if not explicitly configured
        if (string.IsNullOrEmpty(_connectionString))
        {
            // Used only when the section key is empty; the hub name has no such second key.
            _connectionString = configuration[KEY_KeyVaultConnString];
        }
        
        // This flag is set but never read by the getters.
        _initialized = true;
    }

    /// <summary>Azure Notification Hub Connection String (Full Access)</summary>
    public static string ConnectionString => 
        !string.IsNullOrEmpty(_connectionString) 
            ? _connectionString 
            : Environment.GetEnvironmentVariable("AZURE_NOTIFICATION_HUB_CONNECTION_STRING") ?? "";

    /// <summary>Notification Hub Name</summary>
    public static string HubName =>
        !string.IsNullOrEmpty(_hubName)
            ? _hubName
            : Environment.GetEnvironmentVariable("AZURE_NOTIFICATION_HUB_NAME") ?? "";

    /// <summary>Check if the notification hub is properly configured (both connection string AND hub name are set)</summary>
    public static bool IsEnabled => 
        !string.IsNullOrEmpty(ConnectionString) && !string.IsNullOrEmpty(HubName);

    /// <summary>
    /// Validates the configuration and returns a status message
    /// </summary>
    public static (bool IsValid, string? ErrorMessage) Validate()
    {
        if (string.IsNullOrEmpty(ConnectionString))
        {
            // The order of checks means a missing connection string is reported even if the hub
            // name is also missing.
            return (false, "Azure Notification Hub connection string is not configured. " +
                          "Add secret 'AzureNotificationHubConnectionString' to Key Vault, or set 'AzureNotificationHub:ConnectionString' in appsettings.json.");
        }
        
        if (string.IsNullOrEmpty(HubName))
        {
            return (false, "Azure Notification Hub name is not configured. " +
                          "Set 'AzureNotificationHub:HubName' in appsettings.json or 'AZURE_NOTIFICATION_HUB_NAME' environment variable.");
        }
        
        return (true, null);
    }
}
