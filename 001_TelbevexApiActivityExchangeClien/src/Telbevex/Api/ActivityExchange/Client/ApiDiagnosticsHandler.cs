using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Api.ActivityExchange.Client;

/// <summary>
/// Drop this into any HttpClient pipeline to log request+response bodies when troubleshooting.
/// Comes after whatever auth/retry handler you have and inside the inner HttpMessageHandler.
///
/// It's SILENT on healthy responses — it only logs when something is actually wrong
/// (non-2xx status, transport exception, or non-JSON response).
/// </summary>
public sealed class ApiDiagnosticsHandler : DelegatingHandler
{
    /// <summary>Maximum number of body characters to log per request/response. Bodies longer than this are truncated with a marker.</summary>
    public const int MaxBodyChars = 4000;

    public ApiDiagnosticsHandler() { }
    public ApiDiagnosticsHandler(HttpMessageHandler innerHandler) : base(innerHandler) { }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Buffer the request body so we can read it multiple times (logging + the actual send).
        if (request.Content != null)
        {
            // Buffering here means the request body can still be read for the log after the inner
            // handler has sent it; if buffering fails, the send goes ahead without it.
            try { await request.Content.LoadIntoBufferAsync().ConfigureAwait(false); }
            catch { /* if buffering fails, fall through and let normal send handle it */ }
        }

        var stopwatch = Stopwatch.StartNew();
        HttpResponseMessage? response = null;
        Exception? thrown = null;

        try
        {
            // The response is returned from inside the try, so the finally block's logging runs
            // before the caller gets it.
            response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return response;
        }
        catch (Exception ex)
        {
            thrown = ex;
            // Bare throw keeps the original stack trace; the exception is only recorded for the
            // log.
            throw; // never swallow exceptions — just observe them
        }
        finally
        {
            stopwatch.Stop();

            // Only log when something is actually wrong.
            // This keeps the success path as cheap as a normal HttpClient call.
            if (ShouldLogInRelease(response, thrown))
            {
                try
                {
                    if (response?.Content != null)
                    {
                        // Buffering before the log reads the body keeps the response content
                        // readable for the caller afterwards.
                        try { await response.Content.LoadIntoBufferAsync().ConfigureAwait(false); }
                        catch { }
                    }

                    // Any failure while building or writing the entry is swallowed below, so the
                    // original response or exception always reaches the caller.
                    var log = await BuildLogEntryAsync(request, response, thrown, stopwatch.Elapsed).ConfigureAwait(false);
                    Trace.WriteLine(log);
                }
                catch
                {
                    // Never let diagnostics break the actual call.
                }
            }
        }
    }

    private static bool ShouldLogInRelease(HttpResponseMessage? response, Exception? thrown)
    {
        // Always log on transport failure.
        if (thrown != null) return true;

        // Always log when there's no response object at all (shouldn't happen, but defensive).
        if (response == null) return true;

        // Always log on non-2xx — that's the bug we're chasing.
        if (!response.IsSuccessStatusCode) return true;

        // 2xx but the body isn't JSON (e.g. an HTML error page came back with 200,
        // which can happen if a reverse proxy rewrites the response).
        var mediaType = response.Content?.Headers?.ContentType?.MediaType;
        // A 2xx response with no content type is logged, because it cannot be confirmed as JSON.
        if (mediaType == null) return true;
        // A substring match accepts both application/json and types such as
        // application/problem+json.
        if (!mediaType.Contains("json", StringComparison.OrdinalIgnoreCase)) return true;

        return false;
    }

    /// <summary>
    /// Exchange wire-format-specific: when the request authenticated successfully, strips the
    /// leading entries of the <c>timestamps[]</c> array from the diagnostic copy of the response
    /// body, replacing them with a short marker. Success path only - failures
    /// (<c>"exceptionEncountered":true</c>) are returned unchanged so debugging context is preserved.
    /// The actual HttpResponseMessage content the client deserializes is untouched. If the
    /// body isn't in the expected shape, returned unchanged.
    /// </summary>
    private static string CompactAuthInDiagnostics(string body)
    {
        if (string.IsNullOrEmpty(body)) return body;

        // The match is an exact ordinal one, so a body with whitespace after the colon is left as
        // it is.
        var tsKey = body.IndexOf("\"timestamps\":[", StringComparison.Ordinal);
        if (tsKey < 0) return body;

        // On failure return the body unchanged - the authentication diagnostics are the
        // whole point of a failure.
        if (body.IndexOf("\"exceptionEncountered\":true", StringComparison.Ordinal) >= 0) return body;

        var arrayOpen = body.IndexOf('[', tsKey);
        if (arrayOpen < 0) return body;

        // "Granted" marks the authentication outcome; the last '{' before it starts the
        // element that holds it. Everything between the array start and that element is
        // the preamble that gets stripped.
        var granted = body.IndexOf("Granted", arrayOpen, StringComparison.Ordinal);
        if (granted < 0) return body;
        var lastElementOpen = body.LastIndexOf('{', granted);
        // The '{' has to come after the array start; otherwise the preamble is empty, or "Granted"
        // lies outside the array, and the body is kept whole.
        if (lastElementOpen <= arrayOpen) return body;

        // Example: with '[' at index 20 and the granted element's '{' at index 520, strippedChars
        // is 520 - 21 = 499, the characters between them.
        var strippedChars = lastElementOpen - (arrayOpen + 1);
        return body[..(arrayOpen + 1)]
            + $"…[{strippedChars} auth-preamble chars stripped — auth OK]… "
            + body[lastElementOpen..];
    }

    private static async Task<string> BuildLogEntryAsync(
        HttpRequestMessage request, HttpResponseMessage? response, Exception? thrown, TimeSpan elapsed)
    {
        var sb = new StringBuilder(2048);

        sb.Append("[ApiDiag] ")
          .Append(request.Method.Method).Append(' ')
          .Append(request.RequestUri)
          .Append(' ');

        if (thrown != null)
        {
            sb.Append("THREW ").Append(thrown.GetType().Name).Append(": ").Append(thrown.Message);
        }
        else if (response == null)
        {
            sb.Append("(no response)");
        }
        else
        {
            sb.Append((int)response.StatusCode).Append(' ').Append(response.ReasonPhrase);
        }

        // Elapsed covers the full inner send, including the handlers below this one, and is
        // rounded to whole milliseconds.
        sb.Append(" (").Append(elapsed.TotalMilliseconds.ToString("F0")).Append("ms)").AppendLine();

        // Request body
        if (request.Content != null)
        {
            var reqBody = Truncate(await ReadBodyAsync(request.Content).ConfigureAwait(false));
            sb.Append("  Request body (").Append(reqBody.Length).Append(" chars):").AppendLine()
              .AppendLine(reqBody);
        }

        // Response body
        if (response?.Content != null)
        {
            // Compacted on this copy only - the client still deserializes the original content.
            var respBody = Truncate(
                CompactAuthInDiagnostics(await ReadBodyAsync(response.Content).ConfigureAwait(false)));
            sb.Append("  Response body (").Append(respBody.Length).Append(" chars):").AppendLine()
              .AppendLine(respBody);
        }

        return sb.ToString();
    }

    private static async Task<string> ReadBodyAsync(HttpContent content)
    {
        try
        {
            return await content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A read failure becomes the logged body text instead of an exception, so the other
            // body can still be logged.
            return $"(failed to read body: {ex.GetType().Name}: {ex.Message})";
        }
    }

    private static string Truncate(string body)
    {
        if (body.Length <= MaxBodyChars) return body;
        // The marker is added after the cut, so a truncated body comes out longer than
        // MaxBodyChars.
        return body[..MaxBodyChars] + $"\n…(truncated, original length {body.Length} chars)";
    }
}
