using System;
using System.Reflection;

namespace Telbevex.WpfInterop
{
    /// <summary>
    /// Reflection-based bridge to System.Deployment.Application.ApplicationDeployment. The assembly isn't
    /// compile-time referenced and only loads at runtime under a ClickOnce deployment. Resolved once,
    /// cached on first use.
    /// </summary>
    public static class ClickOnceHelper
    {
        /// <summary>
        /// Set once resolution has been attempted, whether or not it succeeded.
        /// </summary>
        private static bool   _resolved;
        private static Type?           _appDeploymentType;
        private static PropertyInfo?   _isNetworkDeployedProp;
        private static PropertyInfo?   _currentDeploymentProp;
        private static MethodInfo?     _checkForDetailedUpdateMethod;   // CheckForDetailedUpdate(bool)
        private static MethodInfo?     _updateMethod;                   // Update() — the sync apply step
        private static PropertyInfo?   _updateAvailableProp;            // UpdateCheckInfo.UpdateAvailable
        private static PropertyInfo?   _availableVersionProp;           // UpdateCheckInfo.AvailableVersion

        private static void EnsureResolved()
        {
            if (_resolved) return;
            // Set before the try, so a failing load is never retried. Any failure leaves the
            // members null, and every public member then reports not deployed or failure.
            _resolved = true;
            try
            {
                var assembly = Assembly.Load("System.Deployment, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                _appDeploymentType = assembly.GetType("System.Deployment.Application.ApplicationDeployment");
                // Without the type, every member stays null.
                if (_appDeploymentType == null) return;

                _isNetworkDeployedProp       = _appDeploymentType.GetProperty("IsNetworkDeployed",
                                                  BindingFlags.Public | BindingFlags.Static);
                _currentDeploymentProp       = _appDeploymentType.GetProperty("CurrentDeployment",
                                                  BindingFlags.Public | BindingFlags.Static);
                // Picks the overload that takes a single bool.
                _checkForDetailedUpdateMethod = _appDeploymentType.GetMethod("CheckForDetailedUpdate",
                                                  BindingFlags.Public | BindingFlags.Instance,
                                                  null, new[] { typeof(bool) }, null);
                _updateMethod                 = _appDeploymentType.GetMethod("Update",
                                                  BindingFlags.Public | BindingFlags.Instance);

                var infoType = assembly.GetType("System.Deployment.Application.UpdateCheckInfo");
                if (infoType != null)
                {
                    _updateAvailableProp = infoType.GetProperty("UpdateAvailable");
                    _availableVersionProp = infoType.GetProperty("AvailableVersion");
                }
            }
            catch { /* not ClickOnce-deployed */ }
        }

        /// <summary>True when this app is running under a ClickOnce deployment (has an update channel).</summary>
        public static bool IsClickOnceDeployed
        {
            get
            {
                EnsureResolved();
                if (_isNetworkDeployedProp == null) return false;
                // A null result counts as not deployed.
                try { return (bool)(_isNetworkDeployedProp.GetValue(null) ?? false); }
                catch { return false; }
            }
        }

        /// <summary>
        /// Synchronously checks the server for an update (does NOT download or apply). Returns false when
        /// not deployed or the check itself failed (<paramref name="updateAvailable"/> is then meaningless).
        /// </summary>
        public static bool TryCheckForUpdate(out bool updateAvailable, out string? availableVersion)
        {
            // The outputs are set first, so every early return leaves false and null.
            updateAvailable = false;
            availableVersion = null;
            EnsureResolved();
            if (_currentDeploymentProp == null || _checkForDetailedUpdateMethod == null) return false;

            try
            {
                object? current = _currentDeploymentProp.GetValue(null);
                // Reflection wraps errors from the invoked member in TargetInvocationException.
                // The catch below turns that into false as well.
                if (current == null) return false;

                object? info = _checkForDetailedUpdateMethod.Invoke(current, new object[] { false });
                if (info == null) return false;

                if (_updateAvailableProp != null)
                    updateAvailable = (bool)(_updateAvailableProp.GetValue(info) ?? false);
                // The version is read only when an update is available; otherwise it stays null.
                if (_availableVersionProp != null && updateAvailable)
                    availableVersion = _availableVersionProp.GetValue(info)?.ToString();
                return true;
            }
            catch { return false; }
        }

        /// <summary>Synchronously downloads and applies a pending update. Returns false when not deployed or failed.</summary>
        public static bool TryApplyUpdate()
        {
            EnsureResolved();
            if (_currentDeploymentProp == null || _updateMethod == null) return false;

            try
            {
                object? current = _currentDeploymentProp.GetValue(null);
                if (current == null) return false;
                // Any return value is discarded; true means only that Update completed without
                // throwing.
                _updateMethod.Invoke(current, null);
                return true;
            }
            catch { return false; }
        }
    }
}
