using System.Threading.Tasks;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Opens a local file with the platform's default handler.
    /// </summary>
    public interface IFileLauncher
    {
        /// <summary>Opens the path and returns whether the platform reports success.</summary>
        Task<bool> OpenAsync(string path);
    }
}
