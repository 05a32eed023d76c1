/*
 * View model for one registered device. It holds the raw registration fields and derives display
 * strings from them: a name, platform label, icon key, relative last-seen time, registration date
 * and shortened ID. Deletion is not done here. DeleteCommand forwards the request to the
 * OnDeleteRequested callback that the owner sets.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Windows.Input;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public class RegisteredDevice_VM : Base_VM
    {
        private ICommand _deleteCommand;

        public int RegistrationId { get; set; }
        public DeviceRegistration.PlatformType Platform { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public DateTime? LastUpdated { get; set; }
        public DateTime? Created { get; set; }

        /// <summary>Invoked when deletion of this device is requested.</summary>
        public Action<RegisteredDevice_VM> OnDeleteRequested { get; set; }

        /// <summary>
        /// Created on first access and cached through ??=; it can always execute, and does nothing
        /// if no callback has been assigned.
        /// </summary>
        public ICommand DeleteCommand => _deleteCommand ??= new CommandHandler(
            action: () => OnDeleteRequested?.Invoke(this),
            canExecute: () => true
        );

        /// <summary>Friendly display name — falls back to platform label if no name set.</summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(DeviceName))
                    return DeviceName;

                // A null or empty DeviceName falls back by platform, e.g. no name on iOS gives
                // "iOS device".
                return Platform switch
                {
                    DeviceRegistration.PlatformType.Android => "Android device",
                    DeviceRegistration.PlatformType.iOS => "iOS device",
                    _ => "Unknown device"
                };
            }
        }

        public string PlatformDisplay => Platform switch
        {
            DeviceRegistration.PlatformType.Android => "Android",
            DeviceRegistration.PlatformType.iOS => "iOS",
            _ => "Unknown"
        };

        /// <summary>
        /// Returns icon key strings, with "CellPhone" for any platform other than Android or iOS.
        /// </summary>
        public string PlatformIcon => Platform switch
        {
            DeviceRegistration.PlatformType.Android => "Android",
            DeviceRegistration.PlatformType.iOS => "AppleIos",
            _ => "CellPhone"
        };

        /// <summary>Human-readable relative time since last update.</summary>
        public string LastSeenDisplay
        {
            get
            {
                if (LastUpdated == null) return "Unknown";
                // Compares against local time and truncates with (int); e.g. 90 minutes ago fails
                // the minutes test (90 ≥ 60), passes the hours test (1.5 < 24) and shows "1h ago".
                var diff = DateTime.Now - LastUpdated.Value;
                if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes}m ago";
                if (diff.TotalHours < 24) return $"{(int)diff.TotalHours}h ago";
                if (diff.TotalDays < 7) return $"{(int)diff.TotalDays}d ago";
                // Anything seven days or older shows as an absolute day, short month name and year
                // in the current culture.
                return LastUpdated.Value.ToString("d MMM yyyy");
            }
        }

        /// <summary>
        /// Empty rather than a placeholder when Created is null, so nothing is shown.
        /// </summary>
        public string RegisteredDisplay =>
            Created != null ? $"Registered {Created.Value:d MMM yyyy}" : "";

        /// <summary>Truncated device ID for display.</summary>
        public string DeviceIdShort =>
            string.IsNullOrEmpty(DeviceId) ? "" :
            DeviceId.Length <= 8 ? DeviceId :
            DeviceId.Substring(0, 8) + "…";
    }
}
