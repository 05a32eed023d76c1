namespace Telbevex.Api.ActivityExchange.Client;

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Sets the X-DB-Target header on every request the client sends — once, on the
/// client's HttpClient. After that every method call on the client targets that DB
/// without any per-call plumbing.
///
/// Typical usage:
/// <code>
/// using System.Net.Http;
///
/// var inner = new HttpClientHandler { UseDefaultCredentials = true };
/// var http  = new HttpClient(new DbTargetHandler(DbTarget.V6Dad, inner));
/// </code>
///
/// If a per-call HttpRequestMessage already carries X-DB-Target (e.g. for ad-hoc use),
/// the per-call value wins — the handler only fills in a missing header. DB_NONE
/// leaves the header unset.
/// </summary>
public sealed class DbTargetHandler : DelegatingHandler
{
    public DbTarget Target { get; }

    public DbTargetHandler(DbTarget target) : base()
    {
        Target = target;
    }

    public DbTargetHandler(DbTarget target, HttpMessageHandler innerHandler) : base(innerHandler)
    {
        Target = target;
    }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // A header already on the request is left as it is, so a per-call value takes precedence
        // over Target.
        if (Target != DbTarget.DB_NONE && !request.Headers.Contains("X-DB-Target"))
            request.Headers.TryAddWithoutValidation("X-DB-Target", Target.ToString());
        // The request is passed on unchanged when Target is DB_NONE.
        return base.SendAsync(request, cancellationToken);
    }
}
