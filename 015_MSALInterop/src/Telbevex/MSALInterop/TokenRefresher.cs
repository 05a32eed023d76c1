using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace Telbevex.MSALInterop
{
    /// <summary>
    /// Renews a signed-in Auth's access token shortly before it expires, from MSAL's cache.
    /// </summary>
    public static class TokenRefresher
    {
        /// <summary>How long before expiry a token is renewed.</summary>
        public static TimeSpan RefreshMargin = TimeSpan.FromMinutes(5);

        /// <summary>
        /// True only when a new token was fetched. False when there is no sign-in yet or the
        /// current token is still good.
        /// </summary>
        public static async Task<bool> RefreshTokenIfNeeded(Auth auth)
        {
            AuthenticationResult current = auth?.authResult;
            if (current == null || current.ExpiresOn > DateTimeOffset.UtcNow + RefreshMargin)
            {
                return false;
            }
            AuthenticationResult renewed = await auth.pca.AcquireTokenSilent(auth.scopes, current.Account)
                .WithForceRefresh(true)
                .ExecuteAsync();
            auth.authResult = renewed;
            auth.token = renewed.AccessToken;
            auth.userFromClaims = new UserFromClaims(renewed.AccessToken);
            return true;
        }
    }
}
