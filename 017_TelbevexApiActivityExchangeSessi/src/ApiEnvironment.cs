namespace Telbevex.Api.ActivityExchange.Session;

/// <summary>
/// Central registry of API / database endpoint constants.
///
/// The <see cref="Env.Production"/> target is the default.
///
/// To add a new non-production target: add an env enum value, give it constants, extend the AE/Admin/etc.
/// getters, and extend Caption so the pipeline label builder reports it.
/// </summary>
public static class ApiEnvironment
{
    /// <summary>
    /// Environment selector. Today the only non-production target is the AE dev test server.
    /// </summary>
    public enum Env
    {
        Production,
        DevServer
    }

    /// <summary>
    /// Environment a destination URL belongs to.
    /// </summary>
    public enum EnvKind
    {
        Dev,
        Production,
        Other
    }

    public const string AE_Production = "https://ae-prod.example/";
    // The AE-DEVENV1 dev test server, addressed by IP.
    public const string AE_DevServer = "https://192.168.50.10:8443/";

    public const string Admin_Production = "https://admin-prod.example/";
    /// <summary>
    /// Same host and port as the AE dev server, so both resolve to one dev machine.
    /// </summary>
    public const string Admin_DevServer = "https://192.168.50.10:8443/";

    /// <summary>
    /// Environment currently targeted; defaults to <see cref="Env.Production"/>.
    /// </summary>
    public static Env Target { get; set; }

    /// <summary>
    /// Replaces the dev server address while <see cref="Target"/> is <see cref="Env.DevServer"/>.
    /// </summary>
    public static string? DevServerOverride { get; set; }

    public static string AE
    {
        get
        {
            // The override applies only in DevServer mode; in Production it is ignored.
            if (Target == Env.DevServer) return DevServerOverride ?? AE_DevServer;
            return AE_Production;
        }
    }

    /// <summary>
    /// Human-readable label for the env currently targeted by AE — used by pipeline captions,
    /// release-notes prompts, and any UI that needs to show which environment is live.
    /// </summary>
    public static string Caption
    {
        get
        {
            if (Target == Env.DevServer) return "Dev server AE-DEVENV1";
            return "Production";
        }
    }

    /// <summary>
    /// Map a destination API/URL host (<c>Uri.Authority</c>) back to the environment it belongs
    /// to, so the app can show which environment the API <em>actually</em> hit. Matches the AE
    /// production host and the dev test host (<see cref="AE_DevServer"/>); any other host is
    /// <see cref="EnvKind.Other"/>. Authority comparison honours host + port.
    /// </summary>
    public static EnvKind ClassifyUrl(string url)
    {
        string host = HostOf(url);
        // A null, blank or empty URL yields an empty host and lands on Other rather than matching
        // anything.
        if (string.IsNullOrEmpty(host)) return EnvKind.Other;
        // Dev test server (fixed).
        if (string.Equals(host, HostOf(AE_DevServer), StringComparison.OrdinalIgnoreCase))
            return EnvKind.Dev;
        if (string.Equals(host, HostOf(AE_Production), StringComparison.OrdinalIgnoreCase))
            return EnvKind.Production;
        return EnvKind.Other;
    }

    /// <summary>Compact badge text for an env — the prominent yellow/blue indicator.</summary>
    public static string BadgeFor(EnvKind k) => k switch { EnvKind.Dev => "DEV", EnvKind.Production => "PRODUCTION", _ => "OTHER" };

    /// <summary>Full target label for an env — shown beside the badge.</summary>
    public static string LabelFor(EnvKind k) => k switch { EnvKind.Dev => "Dev server · AE-DEVENV1", EnvKind.Production => "Production", _ => "Custom API" };

    public static string HostOf(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return "";
        return Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Authority : url;
    }

    public const string DevSqlServer = "192.168.50.10";
    public const string ProdSqlServer = "10.220.1.5";
}
