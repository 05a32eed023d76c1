/*
 * The reflection handles are looked up once, on first use, and cached in static fields. Each
 * public member calls EnsureResolved and then checks the handles it needs, returning false when
 * one is missing or the reflected call throws. Checking for an update and applying one are
 * separate calls, and each reads CurrentDeployment again.
 */
using System;
using System.Reflection;

namespace Telbevex.WpfInterop
{
/// <summary>
/// Wraps ApplicationDeployment values needed to check for updates and apply them.
/// Resolved by reflection, so no compile-time reference to System.Deployment is needed.
/// Every method is null-safe: if ClickOnce is unavailable the helpers no-op
/// (IsClickOnceDeployed false, updates skipped) rather than throwing.
/// </summary>
public static class ClickOnceHelper
{
    private static bool _resolved;
    private static Type? _appDeploymentType;
    private static PropertyInfo? _isNetworkDeployedProp;
    private static PropertyInfo? _currentDeploymentProp;
    private static MethodInfo? _checkForDetailedUpdateMethod;
    private static MethodInfo? _updateMethod;
    private static PropertyInfo? _updateAvailableProp;
    private static PropertyInfo? _availableVersionProp;

    private static void EnsureResolved()
    {
        // _resolved is set before the lookup, so a failed load is not retried; later calls just
        // find null handles.
        if (_resolved) return;
        _resolved = true;
        try
        {
            // The assembly is loaded by its full strong name; any failure goes to the catch and
            // leaves the remaining handles null.
            var asm = Assembly.Load("System.Deployment, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            _appDeploymentType = asm.GetType("System.Deployment.Application.ApplicationDeployment");
            if (_appDeploymentType == null) return;
            _isNetworkDeployedProp = _appDeploymentType.GetProperty("IsNetworkDeployed", BindingFlags.Public | BindingFlags.Static);
            _currentDeploymentProp = _appDeploymentType.GetProperty("CurrentDeployment", BindingFlags.Public | BindingFlags.Static);
            // The overload is chosen by its single bool parameter type, so other
            // CheckForDetailedUpdate overloads are not matched.
            _checkForDetailedUpdateMethod = _appDeploymentType.GetMethod("CheckForDetailedUpdate", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(bool) }, null);
            _updateMethod = _appDeploymentType.GetMethod("Update", BindingFlags.Public | BindingFlags.Instance);
            var updateInfoType = asm.GetType("System.Deployment.Application.UpdateCheckInfo");
            if (updateInfoType != null)
            {
                _updateAvailableProp = updateInfoType.GetProperty("UpdateAvailable");
                _availableVersionProp = updateInfoType.GetProperty("AvailableVersion");
            }
        }
        catch { /* ClickOnce not present on this platform — helpers will no-op */ }
    }

    public static bool IsClickOnceDeployed
    {
        get
        {
            EnsureResolved();
            if (_isNetworkDeployedProp == null) return false;
            // A static property is read with a null target; a null result counts as not deployed.
            try { return (bool)(_isNetworkDeployedProp.GetValue(null) ?? false); }
            catch { return false; }
        }
    }

    /// <returns>true if the update check ran; updateAvailable and availableVersion set when known.</returns>
    public static bool TryCheckForUpdate(out bool updateAvailable, out string? availableVersion)
    {
        updateAvailable = false;
        availableVersion = null;
        EnsureResolved();
        // Both the deployment accessor and the check method are required; if either is missing,
        // the check is reported as not run.
        if (_currentDeploymentProp == null || _checkForDetailedUpdateMethod == null) return false;
        try
        {
            var deployment = _currentDeploymentProp.GetValue(null);
            if (deployment == null) return false;
            // Passing false asks the check not to persist its result.
            var info = _checkForDetailedUpdateMethod.Invoke(deployment, new object[] { false });
            if (info == null) return false;
            if (_updateAvailableProp != null) updateAvailable = (bool)(_updateAvailableProp.GetValue(info) ?? false);
            // The version is read only when an update is available, so a true return with
            // updateAvailable false means the check ran and found nothing.
            if (_availableVersionProp != null && updateAvailable) availableVersion = _availableVersionProp.GetValue(info)?.ToString();
            return true;
        }
        catch { return false; }
    }

    /// <returns>true if an update was applied.</returns>
    public static bool TryApplyUpdate()
    {
        EnsureResolved();
        if (_currentDeploymentProp == null || _updateMethod == null) return false;
        try
        {
            var deployment = _currentDeploymentProp.GetValue(null);
            if (deployment == null) return false;
            // The return value of Update is discarded; true only means the call completed without
            // an exception.
            _updateMethod.Invoke(deployment, null);
            return true;
        }
        catch { return false; }
    }
}
}
