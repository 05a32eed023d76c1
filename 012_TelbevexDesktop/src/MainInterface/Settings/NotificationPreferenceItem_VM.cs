/*
 * Holds one notification type shown as a toggle row, together with its on/off state.
 */
using Telbevex.Base.Notifications;
using Telbevex.WpfInterop;
using System;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public class NotificationPreferenceItem_VM : Base_VM
    {
        bool _isEnabled;

        public NotificationType NotificationType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string IconKind { get; set; }
        public Action<NotificationType, bool> OnToggled { get; set; }

        /// <summary>
        /// Setting the same value again does nothing. A real change notifies IsEnabled and the
        /// derived StatusText, then reports the new state through OnToggled.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged(nameof(IsEnabled));
                    RaisePropertyChanged(nameof(StatusText));
                    OnToggled?.Invoke(NotificationType, value);
                }
            }
        }

        public string StatusText => IsEnabled ? "On" : "Off";
    }
}
