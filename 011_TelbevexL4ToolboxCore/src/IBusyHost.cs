namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// Host-app-supplied busy indicator surface. The toolbox drives this from inside its own
/// IAETool.ExecuteAsync (start/stop + per-step progress); the host plugin (e.g. AE) binds the
/// methods to its native spinner / ProgressBar / status strip. Headless test runners pass a
/// null-object implementation.
/// Direct port of the host plugin's Toolbox.Core.IBusyHost so toolbox tools don't need a project reference back to host.
/// </summary>
public interface IBusyHost
{
    void Update_Busy_Status(bool isBusy, string caption = "");
    /// <summary>
    /// value and max drive determinate progress, e.g. 3 of 10 steps.
    /// </summary>
    void Update_Busy_Status(bool isBusy, string caption, int value, int max);
}
