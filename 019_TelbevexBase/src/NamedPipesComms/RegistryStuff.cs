using System;
using Microsoft.Win32;

namespace Telbevex.Base.NamedPipesComms
{
    /// <summary>
    /// Owns the ae:// URL scheme: HKCU\Software\Classes\ae\shell\open\command.
    /// </summary>
    /// <remarks>
    /// RegisteredCommand() returns the registered value, so the check and the registration
    /// cannot disagree.
    /// </remarks>
    public static class RegistryStuff
    {
        /// <summary>
        /// The scheme name; it is also the key name under Software\Classes.
        /// </summary>
        public const string appKey = "ae";

        private const string ClassesPath = @"Software\Classes\" + appKey;
        private const string CommandPath = ClassesPath + @"\shell\open\command";
        private const string SettingsPath = @"Software\Telbevex\ActivityExchange";
        /// <summary>
        /// Kept under SettingsPath rather than under the ae key, because Unregister deletes the
        /// whole ae tree.
        /// </summary>
        private const string OptOutValue = "AeLinkDisabled";

        /// <summary>True when the ae:// command key exists with a non-empty command line.</summary>
        public static bool IsAlreadyRegistered()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(CommandPath);
            // A default value that is missing, blank or not a string counts as not registered.
            return key != null && !string.IsNullOrWhiteSpace(key.GetValue(string.Empty) as string);
        }

        /// <summary>The registered open-command line for our own protocol, or null when absent.</summary>
        public static string RegisteredCommand()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(CommandPath);
            // Null when the key is missing, or when its default value is missing or not a string.
            return key?.GetValue(string.Empty) as string;
        }

        /// <summary>
        /// True when the user has opted out of the ae:// link.
        /// </summary>
        public static bool IsOptedOut()
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsPath);
            // Only a non-zero DWORD counts as an opt-out; a string "1" does not.
            return key?.GetValue(OptOutValue) is int optedOut && optedOut != 0;
        }

        /// <summary>
        /// Makes sure the ae:// scheme points at <paramref name="myAppPath"/>, at every launch.
        ///
        /// Returns false without registering when no path is given, when the user has opted out,
        /// or when anything fails; it never throws. A registration that already matches is left
        /// alone, and one that differs is rewritten.
        /// </summary>
        public static bool EnsureRegisteredAtStartup(string myAppPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(myAppPath))
                    return false;

                // The user said no: leave the scheme alone.
                if (IsOptedOut())
                    return false;

                // For C:\App\x.exe the command is "C:\App\x.exe" "%1".
                string command = CommandFor(myAppPath);

                // Case-insensitive: a path differing only in case counts as matching and is not
                // rewritten.
                if (string.Equals(RegisteredCommand(), command, StringComparison.OrdinalIgnoreCase))
                    return true;

                // Rewrites both the class key and the command.
                Register(myAppPath);
                return true;
            }
            catch
            {
                // Every exception, including denied registry access, ends as false.
                return false;
            }
        }

        /// <summary>Registers or unregisters our own protocol. A false enable records an opt-out.</summary>
        public static void RegisterMyProtocol(string myAppPath, bool enable)
        {
            if (enable)
            {
                // If Register throws, the opt-out is not cleared and the exception reaches the
                // caller.
                Register(myAppPath);

                // Clear the opt-out, so the next start keeps the registration.
                SetOptOut(false);
            }
            else
            {
                // Remove the ae:// URL scheme registration entirely.
                Unregister();

                // Remembering it stops the next start from registering the very link the user
                // just turned off.
                SetOptOut(true);
            }
        }

        /// <summary>
        /// Writes the ae: scheme under HKCU\Software\Classes.
        /// </summary>
        public static void Register(string myAppPath)
        {
            // CreateSubKey opens the key when it exists, so this also overwrites an earlier
            // registration.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClassesPath))
            {
                key.SetValue(string.Empty, "URL:ActivityExchange Protocol");
                // The empty "URL Protocol" value is what makes Windows treat the key as a URL
                // scheme.
                key.SetValue("URL Protocol", string.Empty);
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CommandPath))
            {
                key.SetValue(string.Empty, CommandFor(myAppPath));
            }
        }

        public static void Unregister()
        {
            // false: no exception when the key is already absent. Removes shell\open\command with
            // it.
            Registry.CurrentUser.DeleteSubKeyTree(ClassesPath, false);
        }

        /// <summary>
        /// Records whether the user has opted out of the ae: scheme.
        ///
        /// False deletes the value rather than writing a zero.
        /// </summary>
        private static void SetOptOut(bool optedOut)
        {
            using RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsPath);

            // Written as a DWORD 1, the form IsOptedOut reads as an int.
            if (optedOut)
                key.SetValue(OptOutValue, 1, RegistryValueKind.DWord);
            else
                key.DeleteValue(OptOutValue, false);
        }

        // %1 is the full ae:// URI being opened.
        private static string CommandFor(string myAppPath) => "\"" + myAppPath + "\" \"%1\"";
    }
}
