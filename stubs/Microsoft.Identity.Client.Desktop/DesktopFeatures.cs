// Stand-in for Microsoft.Identity.Client.Desktop (sign-in, not served here): plain, it adds no desktop broker or embedded browser.
namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopFeatures
    {
        /// <summary>Leaves the builder as it is: MSAL's own system-browser sign-in stays in use.</summary>
        public static PublicClientApplicationBuilder WithDesktopFeatures(this PublicClientApplicationBuilder builder)
            => builder ?? throw new System.ArgumentNullException(nameof(builder));
    }
}
