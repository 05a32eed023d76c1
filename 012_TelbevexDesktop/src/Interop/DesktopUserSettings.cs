/*
 * Exposes one persisted user setting. Each assignment stores the value and saves the application
 * settings at once.
 */
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop
{
    internal sealed class DesktopUserSettings : IUserSettings
    {
        public bool ShowLastEditInfo
        {
            get => Desktop.Properties.Settings.Default.ShowLastEditInfo;
            set { Desktop.Properties.Settings.Default.ShowLastEditInfo = value; Desktop.Properties.Settings.Default.Save(); }
        }
    }
}
