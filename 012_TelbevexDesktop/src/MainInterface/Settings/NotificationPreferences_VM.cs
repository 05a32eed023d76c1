/*
 * Builds one toggle row for every notification definition and keeps the user's notification flags
 * in step with those rows. Load reads the current flags from the server and fills Preferences.
 * Toggling a row sends the new bit set to the server. A failed save restores the old flags and the
 * row. _suppressToggleCallback makes changes made by the code itself skip the server write.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Notifications;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public class NotificationPreferences_VM : Base_VM
    {
        ICurrentUserContext _pipeline;
        bool                _suppressToggleCallback;

        public ObservableCollection<NotificationPreferenceItem_VM> Preferences { get; set; }
                                                           = new ObservableCollection<NotificationPreferenceItem_VM>();

        public async Task Load(ICurrentUserContext pipeline)
        {
            _pipeline = pipeline;
            Preferences.Clear();

            // If there is no user, or loading fails, currentFlags stays NotificationType.All. In
            // that case every row starts switched on.
            var currentFlags = NotificationType.All;

            if (_pipeline?.currentUser is not null)
            {
                try
                {
                    await pipeline.RefreshTokenIfNeeded();
                    var userTelbevex = _pipeline.currentUser;
                    if (userTelbevex is not null)
                    {
                        // Refresh from server so notPrefs reflects the user's actual DB value
                        await Tools.Telbevex.GetSystemDataRecsAsync(userTelbevex);
                        currentFlags = userTelbevex.GetNotificationTypePrefs();
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (var def in NotificationPreferenceItem.GetAllDefinitions())
            {
                var vm = new NotificationPreferenceItem_VM
                {
                    NotificationType = def.NotificationType,
                    DisplayName      = def.DisplayName,
                    Description      = def.Description,
                    IconKind         = def.IconKind,
                    OnToggled        = OnPreferenceToggled
                };

                // OnToggled is already wired up by this point. Without the flag, setting the
                // initial value would send a save to the server.
                _suppressToggleCallback = true;
                // A row is on only when every bit of its type is set in currentFlags.
                vm.IsEnabled = (currentFlags & def.NotificationType) == def.NotificationType;
                _suppressToggleCallback = false;

                Preferences.Add(vm);
            }
        }

        /// <summary>
        /// This is async void, so any exception must be caught inside it. The try/catch below turns
        /// failures into a rollback.
        /// </summary>
        async void OnPreferenceToggled(NotificationType type, bool isEnabled)
        {
            if (_suppressToggleCallback) return;
            if (_pipeline?.currentUser is null) return;

            var userTelbevex = _pipeline.currentUser;
            if (userTelbevex is null) return;

            var previousFlags = userTelbevex.GetNotificationTypePrefs();
            // Turning a row on ORs its bit in, and turning it off clears it. For example, with
            // previous 0b0101: enabling 0b0010 gives 0b0111, and disabling 0b0100 gives 0b0001.
            int newFlags = isEnabled
                ? (int)previousFlags | (int)type
                : (int)previousFlags & ~(int)type;

            try
            {
                // The local flags change before the server call. RollBack reverses this change if
                // the call fails.
                userTelbevex.SetNotificationTypePrefs((NotificationType)newFlags);

                await _pipeline.RefreshTokenIfNeeded();

                var dataAtt = userTelbevex.SystemAtts[5];
                var apiNewFlags = newFlags | 0x80;
                var apiResult = await Tools.Telbevex.SetOwnNotificationPrefsAsync(dataAtt.id, apiNewFlags);

                if (!apiResult.Success)
                {
                    RollBack(userTelbevex, previousFlags, type);
                }
            }
            catch (Exception)
            {
                RollBack(userTelbevex, previousFlags, type);
            }
        }

        /// <summary>
        /// Restores the user's flags and resets each row of that type. The suppression flag stops
        /// the reset from starting another server call.
        /// </summary>
        void RollBack(User userTelbevex, NotificationType previousFlags, NotificationType type)
        {
            userTelbevex.SetNotificationTypePrefs(previousFlags);
            foreach (var item in Preferences)
            {
                if (item.NotificationType == type)
                {
                    _suppressToggleCallback = true;
                    item.IsEnabled = (previousFlags & type) == type;
                    _suppressToggleCallback = false;
                }
            }
        }
    }
}
