using Telbevex.Base.External;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.Desktop.Interop;

/// <summary>
/// Desktop implementation of the file-launcher facade. Wraps the existing
/// open-file logic, converting the exception-on-failure behaviour into
/// the contract's bool return.
/// </summary>
internal sealed class DesktopFileLauncher : IFileLauncher
{
    public Task<bool> OpenAsync(string path)
    {
        // Any exception from the launcher is turned into a false result, and the exception itself
        // is lost.
        try
        {
            AppWorkflows.FileOperations.OpenFileOnWindows(path);
            
            return Task.FromResult(true);
        }
        catch
        {
            return Task.FromResult(false);
        }
    }
}

/// <summary>
/// Desktop implementation of the activity-navigator facade. Wraps the existing
/// AppWorkflow / ContextFunctions calls verbatim.
/// </summary>
internal sealed class DesktopActivityNavigator : IActivityNavigator
{
    public void OpenActivityDetails(int activityId)
    {
        AppWorkflows.OpenActivityDetails.Go(activityId);
    }

    public void OpenSpreadsheetFromUserDrivenEvent(int udeId)
    {
        AppWorkflows.OpenSpreadsheet.Go_FromUserDrivenEvent(udeId);
    }

    public void OpenSpreadsheetFromWorkHistory(int xoId, Telbevex.Base.Objects.PivotTree.SavedReport savedReport = null)
    {
        AppWorkflows.OpenSpreadsheet.Go_FromWorkHistory(xoId, savedReport);
    }

    public Task OpenRulesetEditorAsync(Base.Objects.ActivityRuleset ruleset)
    {
        return AppWorkflows.AddOrEditRuleset.GoAsync(ruleset, false);
    }

    public void OpenWorldObjectDetails(XObj externalObject)
    {
        ContextFunctions.BaseFunction.go_OpenSimDetailsWindow(externalObject);
    }
}
