/*
 * Decides once per process whether the debug tab is available. The "--features" switch on the
 * command line, in any letter case, enables it, as does an environment variable set to "1" or
 * "true".
 */
using System;

namespace Telbevex.Desktop.Features
{
    public static class FeatureFlagAccess
    {
        public const string CommandLineSwitch = "--features";
        public const string EnvironmentVariable = "AE_FEATURE_FLAGS";

        /// <summary>
        /// Lazy keeps the first result, so changes to the environment after the first read have no
        /// effect.
        /// </summary>
        private static readonly Lazy<bool> _available = new Lazy<bool>(Resolve);

        public static bool IsDebugTabAvailable => _available.Value;

        private static bool Resolve()
        {
            try
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (string.Equals(arg, CommandLineSwitch, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                string flag = Environment.GetEnvironmentVariable(EnvironmentVariable);
                return flag == "1" || string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
