namespace Telbevex.Desktop.AppWorkflows;

using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.Dashboard;
using Telbevex.UI.Core.Toolsets;

/// <summary>
/// Records when a saved scope was last opened (System Att 1477), in UTC.
/// Stamps at most once per (scope,day); skips demo/unsaved (id &lt;= 0) scopes.
/// Best-effort: failures are traced and swallowed.
/// </summary>
public static class SavedScopeLastUsed
{
    /// <summary>System Att storing last-used (UTC ticks).</summary>
    public const int AttId = 1477;

    private static readonly object _lock = new();
    private static readonly HashSet<(int id, DateTime day)> _done = new();

    public static void Touch(int scopeId)
    {
        if (scopeId <= 0) return; // demo / unsaved scope - nothing to do

        DateTime utcNow = DateTime.UtcNow;
        lock (_lock)
        {
            // The key is the UTC date, so a scope opened before and after UTC midnight is stamped
            // twice. The set only grows for the life of the process.
            if (!_done.Add((scopeId, utcNow.Date))) return; // already stamped this scope today
        }

        // Fire-and-forget: Touch returns before the write finishes, and a failed write is still
        // recorded in _done, so it is not retried that day.
        _ = StampAsync(scopeId, utcNow.Ticks);
    }

    private static async Task StampAsync(int scopeId, long ticks)
    {
        try
        {
            await Tools.AE.SetSystemAttStringAsync(scopeId, AttId, ticks.ToString());
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"Last-used stamp for saved scope {scopeId} failed (ignored): {ex.Message}");
        }
    }
}
