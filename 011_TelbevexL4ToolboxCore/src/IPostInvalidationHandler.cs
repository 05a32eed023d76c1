namespace Telbevex.L4.Toolbox.Core;

using System.Threading.Tasks;

/// <summary>
/// Called by the dispatcher when a successful tool run reports
/// <see cref="IAETool{TIn,TOut}.InvalidatesPivotTable"/> = true. The host plugin
/// (e.g. AE) implements this to refresh its in-memory pivot tree and prompt the
/// user about any SavedScopes that became stale. Other apps can plug in their
/// own implementation or leave it null.
/// </summary>
public interface IPostInvalidationHandler
{
    /// <summary>
    /// Exceptions thrown here are logged under ToolId#invalidation and do not turn the result into
    /// a failure.
    /// </summary>
    Task OnPivotTableInvalidatedAsync(string sourceToolId);
}
