using Microsoft.Identity.Client;
using Telbevex.MSALInterop;

namespace Telbevex.Tests.Session;

/// <summary>An Auth with no window: the interactive step is never reached in these tests.</summary>
internal sealed class TestAuth : Auth
{
    public TestAuth(AppContext appContext, string userDir) : base(appContext, userDir, true) { }

    protected override void CreatePCA(string RedirectUri)
    {
        pca = PublicClientApplicationBuilder.Create(clientId)
            .WithB2CAuthority(AuthB2C.Authority)
            .WithRedirectUri("http://localhost")
            .Build();
    }

    protected override Task FetchInteractiveAuthResult(string previousSignInName) =>
        throw new NotSupportedException("interactive sign-in");

    /// <summary>An unsigned JWT carrying the given claims.</summary>
    public static string Jwt(string claimsJson) =>
        B64("{\"alg\":\"none\"}") + "." + B64(claimsJson) + ".";

    private static string B64(string s) =>
        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
