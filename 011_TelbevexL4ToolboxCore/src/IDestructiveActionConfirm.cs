namespace Telbevex.L4.Toolbox.Core;

using System.Threading.Tasks;

/// <summary>
/// Asks the user to confirm a destructive SQL operation. Tools whose
/// Kind is ToolKind.Destructive have this prompt invoked by ToolDispatcher
/// before Execute.
/// </summary>
public interface IDestructiveActionConfirm
{
    /// <summary>
    /// A false result makes the dispatcher return "User cancelled." without running the tool.
    /// </summary>
    Task<bool> AskAsync(string toolId, string prompt);
}
