using System.Threading.Tasks;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Shows confirmation, message and text-prompt dialogs on the platform.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Resolves true when the user confirms.
        /// </summary>
        Task<bool> ConfirmAsync(string title, string message);

        Task MessageAsync(string title, string message);

        /// <summary>
        /// Resolves to the text the user entered; currentValue fills the field to begin with.
        /// </summary>
        Task<string> PromptTextAsync(string title, string currentValue);
    }
}
