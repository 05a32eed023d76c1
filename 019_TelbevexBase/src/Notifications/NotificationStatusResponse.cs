namespace Telbevex.Base.Notifications;

/// <summary>
/// Whether notifications are enabled and configured.
/// </summary>
public class NotificationStatusResponse
{
    public bool IsEnabled { get; set; }
    public bool IsConfigured { get; set; }
    /// <summary>
    /// May be null.
    /// </summary>
    public string ConfigurationMessage { get; set; }
}
