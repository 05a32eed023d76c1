using System.Globalization;

namespace Telbevex.Base.Business;

public class VersionCheck {
    public enum CheckResult {
        None         = 0,
        Valid        = 1,
        UnableToCompare = 2,
        InvalidMajor = 3,
        InvalidMinor = 4
    }
    public string?  AppVersion { get; set; }
    public string?  MinVersion { get; set; }
    public string?  ResultMessage { get; set; }
    public CheckResult ResultValue { get; set; }

    /// The version the app says it is, against the minimum the server will accept — comparing each
    /// position in turn, most significant first, so "2.0.9.1" is later than "2.0.9". Where one is
    /// short the missing figures count as zero.
    public VersionCheck(string? minVersion, string? appVersion) {
        AppVersion = appVersion;
        MinVersion = minVersion;
        // An unreadable value on either side stops the check as UnableToCompare; IsUpdateRequired
        // is then false.
        if (!TryParseParts(minVersion, out var min)) {
            ResultMessage = $"Minimum version '{minVersion}' could not be read.";
            ResultValue = CheckResult.UnableToCompare;
            return;
        }
        if (!TryParseParts(appVersion, out var app)) {
            ResultMessage = $"App version '{appVersion}' could not be read.";
            ResultValue = CheckResult.UnableToCompare;
            return;
        }

        // E.g. min "2.1" against app "2.0.9": position 0 ties at 2, position 1 has 0 < 1, so the
        // result is InvalidMinor.
        int positions = Math.Max(min.Length, app.Length);
        for (int i = 0; i < positions; i++) {
            int appPart = i < app.Length ? app[i] : 0;      // a short version is padded with zeroes, not taken as lower than the minimum
            int minPart = i < min.Length ? min[i] : 0;
            if (appPart > minPart) break;                   // higher than the minimum, later positions do not matter
            if (appPart < minPart) {
                ResultMessage = $"Update required: version {appVersion!.Trim()} is below the minimum {minVersion!.Trim()}.";
                // the first figure makes it a major, any later one a minor.
                ResultValue = i == 0 ? CheckResult.InvalidMajor : CheckResult.InvalidMinor;
                return;
            }
        }
        // Reached when every position ties or a higher position came first, so an equal version
        // passes.
        ResultMessage = "Version check successful.";
        ResultValue = CheckResult.Valid;
    }

    /// True when the app is below the minimum.
    public bool IsUpdateRequired => ResultValue is CheckResult.InvalidMajor or CheckResult.InvalidMinor;

    /// Splits a version into its figures. Every figure must be a plain number.
    private static bool TryParseParts(string? version, out int[] parts) {
        parts = Array.Empty<int>();
        if (string.IsNullOrWhiteSpace(version)) return false;
        string[] split = version.Trim().Split('.');
        var p = new int[split.Length];
        for (int i = 0; i < split.Length; i++) {
            // NumberStyles.None rejects signs, spaces and thousands separators, so "2. 0" or "-1"
            // cannot be read; a figure too large for int also fails.
            if (!int.TryParse(split[i], NumberStyles.None, CultureInfo.InvariantCulture, out p[i])) return false;
        }
        parts = p;
        return true;
    }
}
