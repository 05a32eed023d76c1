using System.Threading.Tasks;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Best-effort "where is the device right now", returned as a formatted string.
    /// </summary>
    public interface IGeoLocationProvider
    {
        /// <summary>
        /// Returns a formatted fix; being best effort, it may not always produce a location.
        /// </summary>
        Task<string> GetCurrentFixFormattedAsync();
    }
}
