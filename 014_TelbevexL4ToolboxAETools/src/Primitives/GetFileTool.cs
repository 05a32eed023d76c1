using System.Net;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

public sealed record GetFileInput(
    int BlobFileObjId,
    ToolDbTarget Target = ToolDbTarget.AE);

public sealed record GetFileOutput(
    Stream Content,
    long? Length,
    string? FileName) : IDisposable
{
    /// <summary>
    /// The stream belongs to this result, so whoever receives it must dispose it, or the response
    /// stays open.
    /// </summary>
    public void Dispose() => Content?.Dispose();
}

/// <summary>
/// Downloads a blob-file object by id. The caller gets a raw <see cref="Stream"/>.
///
/// <para>The Telbevex and holder endpoints are separate but symmetric, so the read branches on the
/// requested target.</para>
/// </summary>
public sealed class GetFileTool : IAETool<GetFileInput, GetFileOutput>
{
    // Pulls the format's quoted or bare filename out of a Content-Disposition header. The `*=`
    // form is the RFC 6266 one, which carries an explicit UTF-8'' prefix worth stripping.
    private static readonly System.Text.RegularExpressions.Regex FileNamePattern = new(
        """filename\*?=(?:UTF-8'')?"?([^";]+)"?""",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);

    public string ToolId => "ae.file.get";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public string[] Tags => ["ae", "primitive", "file", "blob"];

    public string? BusyLabel(GetFileInput a)
        => "Loading file...";

    public async Task<AEToolResult<GetFileOutput>> ExecuteAsync(
        GetFileInput input, ToolContext ctx, CancellationToken ct)
    {
        var (conn, target) = PrimitivePipe.Resolve(ctx, input.Target);
        var api = await conn.ApiAsync();

        try
        {
            // Only Telbevex goes to the Telbevex endpoint; every other target, the Pipeline
            // default included, reads through the AE endpoint.
            var file = input.Target == ToolDbTarget.Telbevex
                ? await api.TelbevexFile_Get_GETAsync(input.BlobFileObjId, conn.currentUser.id, conn.proj_id, conn.teamTelbevex_id, target, ct)
                : await api.AEFile_Get_GETAsync (input.BlobFileObjId, conn.currentUser.id, conn.proj_id, conn.teamTelbevex_id, target, ct);

            return AEToolResult<GetFileOutput>.Ok(
                new GetFileOutput(file.Stream, LengthFrom(file.Headers), FileNameFrom(file.Headers)), new TrafficRouterCallInfo(ToolId));
        }
        catch (ApiException e) when (e.StatusCode == (int)HttpStatusCode.Forbidden)
        {
            throw new UnauthorizedAccessException(ReasonFrom(e) ?? "You don't have access to this file.");
        }
        catch (ApiException e) when (e.StatusCode == (int)HttpStatusCode.NotFound)
        {
            throw new FileNotFoundException(ReasonFrom(e) ?? "File not found.");
        }
    }

    /// <summary>
    /// Prefers the ProblemDetails detail and falls back to the raw body; a blank body yields null
    /// so the caller's default message is used.
    /// </summary>
    private static string? ReasonFrom(ApiException ex)
        => (ex as ApiException<ProblemDetails>)?.Result?.Detail
           ?? (string.IsNullOrWhiteSpace(ex.Response) ? null : ex.Response);

    /// <summary>
    /// Null when the header is absent or not an integer, as with a chunked response, so callers
    /// cannot rely on a size.
    /// </summary>
    private static long? LengthFrom(IReadOnlyDictionary<string, IEnumerable<string>> headers)
        => long.TryParse(HeaderValue(headers, "Content-Length"), out var length) ? length : null;

    private static string? FileNameFrom(IReadOnlyDictionary<string, IEnumerable<string>> headers)
    {
        var disposition = HeaderValue(headers, "Content-Disposition");
        if (string.IsNullOrEmpty(disposition)) return null;

        // Trim covers a closing quote the optional group leaves behind, and unescaping turns
        // "a%20b.pdf" into "a b.pdf".
        var match = FileNamePattern.Match(disposition);
        return match.Success
            ? Uri.UnescapeDataString(match.Groups[1].Value.Trim('"'))
            : null;
    }

    /// <summary>
    /// Matches the name case-insensitively and takes only the first value; a present key with no
    /// values gives null.
    /// </summary>
    private static string? HeaderValue(IReadOnlyDictionary<string, IEnumerable<string>> headers
                                     , string name)
    {
        foreach (var kv in headers)
            if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                return kv.Value?.FirstOrDefault();
        return null;
    }
}
