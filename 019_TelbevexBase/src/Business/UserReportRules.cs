using System.Text.RegularExpressions;

namespace Telbevex.Base.Business;

/// <summary>
/// The Users screen reads the client version and the device out of what a client sends when it
/// signs in — the app info field and the device info field — and shows them so an admin can say
/// which build a reporting user is running.
///
/// What those fields look like:
///   AppInfo:    "Desktop 2.0.7 (x64; win-x64)"
///   DeviceInfo: "Windows 11 Enterprise (Build ..., 64-bit); CPU: Fastest core x1; RAM: 128122 MB;"
///
/// An older mobile build may send no version at all; then what was sent is shown as it is,
/// rather than a version that was never there.
/// </summary>
public static partial class UserReportRules {
    /// <summary>
    /// The client and its version — e.g. "Desktop 2.0.7", "Web portal 2.0.7", "Mobile 2.0.5" —
    /// or empty when the client sent nothing.
    /// </summary>
    public static string ClientVersion(string appInfo, string deviceInfo) {
        if (!string.IsNullOrWhiteSpace(appInfo)) {
            // A labelled version wins over the first bare number, so a build number earlier in the
            // text is not taken as the version.
            string v = LabelledVersion(appInfo) ?? FirstVersion(appInfo);
            if (v != null) return Join(ClientName(appInfo), v);
            // No version anywhere: the trimmed field is returned as sent, with no client name
            // added.
            return appInfo.Trim();      // no version in it, but say what was sent rather than leave the cell blank
        }
        // The device field is read only when the app field is blank, and only for a labelled
        // version, because it is full of bare numbers such as build and RAM figures.
        if (!string.IsNullOrWhiteSpace(deviceInfo)) {
            string v = LabelledVersion(deviceInfo);     // some builds wrote the version into the device field
            if (v != null) return Join(ClientName(deviceInfo), v);
        }
        return "";
    }

    /// The device line, tidied for a table (a trailing ';' is a separator the field happens to end
    /// with, not part of the device name).
    public static string Device(string deviceInfo) =>
        (deviceInfo ?? "").Trim().TrimEnd(';', ',').Trim();

    /// "Web portal", "Desktop" or "Mobile" — what client the info field is from, or empty.
    public static string ClientName(string text) {
        if (string.IsNullOrWhiteSpace(text)) return "";
        // Checked before "Desktop" so a field naming both is taken as the web portal.
        if (text.Contains("Web Portal", StringComparison.OrdinalIgnoreCase)) return "Web portal";
        if (text.Contains("Desktop", StringComparison.OrdinalIgnoreCase)) return "Desktop";
        if (text.Contains("Avalonia", StringComparison.OrdinalIgnoreCase)
            || text.Contains("AE App", StringComparison.OrdinalIgnoreCase)
            || text.Contains("Mobile", StringComparison.OrdinalIgnoreCase)) return "Mobile";
        return "";
    }

    /// <summary>
    /// With no client name recognised, the version stands alone, e.g. "2.0.7" rather than " 2.0.7".
    /// </summary>
    private static string Join(string name, string version) => name.Length == 0 ? version : $"{name} {version}";

    /// A version the field labels — 'Version 2.0.6' or 'Version: 2.0.7'.
    private static string? LabelledVersion(string text) {
        var match = LabelledVersionRegex().Match(text);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// The first full version in the text, for a value that only came as bare as 'Desktop 2.0.7'.
    private static string? FirstVersion(string text) {
        var match = AnyVersionRegex().Match(text);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// The lookbehind stops a match inside a longer word such as "AppVersion"; 2 to 4 figures, so
    /// "Version 2" alone does not match.
    /// </summary>
    [GeneratedRegex(@"(?<![A-Za-z])Version\s*:?\s*v?(\d+(?:\.\d+){1,3})", RegexOptions.IgnoreCase)]
    private static partial Regex LabelledVersionRegex();

    [GeneratedRegex(@"(?<![\d.])v?(\d+(?:\.\d+){1,3})")]
    private static partial Regex AnyVersionRegex();
}
