using Telbevex.Api.ActivityExchange.Session;
using System.Diagnostics;
using System.Net.Http;

namespace Telbevex.Desktop.Interop;

/// <summary>
/// Fires a cheap GET against the session base's version endpoint (<c>AE</c> + <c>version</c>)
/// on a background thread and records how long it took.
/// It uses its OWN HttpClient and swallows every failure; the outcome is reported in
/// <see cref="Summary"/>.
/// </summary>
internal static class ApiWarmup
{
    /// <summary>
    /// Stays null until a request has finished; a failed request leaves it null and sets only
    /// Summary.
    /// </summary>
    public static long? WarmupMs { get; private set; }
    public static string Summary { get; private set; }

    static Task _warmupTask;

    /// <summary>
    /// Starts the warm-up GET in the background. Idempotent.
    /// </summary>
    public static void Begin()
    {
        // Only one warm-up is ever started per process. The check isn't locked, so it relies on
        // Begin being called from one thread.
        if (_warmupTask != null)
            return;

        _warmupTask = Task.Run(WarmAsync);
    }

    static async Task WarmAsync()
    {
        // This assumes the AE base address ends in a slash, since "version" is added straight onto
        // it.
        var url = $"{Telbevex.Api.ActivityExchange.Session.ApiEnvironment.AE}version";
        var sw = Stopwatch.StartNew();

        try
        {
            // The 90-second timeout allows for a cold server start, and a separate client keeps
            // this probe apart from the app's own HTTP setup.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
            using var resp = await http.GetAsync(url);

            sw.Stop();

            WarmupMs = sw.ElapsedMilliseconds;

            // Any HTTP status, 500 included, counts as finished; only exceptions such as a timeout
            // or DNS failure take the failure path.
            Summary = $"API warm-up ({Telbevex.Api.ActivityExchange.Session.ApiEnvironment.Caption}): {(int)resp.StatusCode} in {sw.ElapsedMilliseconds}ms";
        }
        catch (Exception ex)
        {
            sw.Stop();
            Summary = $"API warm-up failed after {sw.ElapsedMilliseconds}ms: {ex.Message}";
        }
    }
}
