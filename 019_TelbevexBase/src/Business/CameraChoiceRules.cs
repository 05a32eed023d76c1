namespace Telbevex.Base.Business;

/// <summary>
/// Which camera the camera window opens with, and how the switch between cameras
/// behaves. Pure; the window counts its cameras and carries the answers out.
/// </summary>
public static class CameraChoiceRules
{
    private static readonly string[] RearWords = { "rear", "back", "world" };

    /// <summary>
    /// The connected camera to open first: the one whose name carries a rear word,
    /// otherwise the first camera of all. Zero when cameraNames is null.
    /// </summary>
    public static int DefaultIndex(IReadOnlyList<string>? cameraNames)
    {
        if (cameraNames is null) return 0;
        // The first camera named with a rear word wins, even if later ones also match.
        for (var index = 0; index < cameraNames.Count; index++)
        {
            var name = cameraNames[index];
            // Blank names are skipped rather than matched, so an unnamed camera is never picked by
            // word.
            if (string.IsNullOrWhiteSpace(name)) continue;
            if (RearWords.Any(word => name.Contains(word, StringComparison.OrdinalIgnoreCase))) return index;
        }
        return 0;
    }

    /// <summary>
    /// Whether to show the switches: with one camera or none there is nothing to switch to.
    /// </summary>
    public static bool ShowSwitch(int cameraCount) => cameraCount > 1;

    /// <summary>
    /// The camera after current, wrapping around to the first. Zero with no cameras at all.
    /// </summary>
    public static int Next(int current, int cameraCount) => cameraCount <= 0
        ? 0
        : (current + 1 < cameraCount && current + 1 >= 0 ? current + 1 : 0);
}
