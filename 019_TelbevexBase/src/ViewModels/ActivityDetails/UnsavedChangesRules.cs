namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// The "you have unsaved changes" rules shared by the activity windows.
///
/// <para>Pure, so the wording can be tested without a window.</para>
/// </summary>
public static class UnsavedChangesRules
{
    /// <summary>The three answers the unsaved-changes prompt can give.</summary>
    public enum Choice
    {
        Save,
        Discard,
        Cancel,
    }

    /// <summary>
    /// What the window is about to do. Only the second sentence of the question differs
    /// between these.
    /// </summary>
    public enum Leaving
    {
        /// <summary>Closing the window for good.</summary>
        Close,

        /// <summary>Refreshing the activity.</summary>
        Refresh,

        /// <summary>Reloading the activity.</summary>
        Reload,

        /// <summary>Leaving the activity for another one.</summary>
        Back,
    }

    /// <summary>The caption of the question; its failure message uses the same one.</summary>
    public const string Caption = "Unsaved changes";

    /// <summary>
    /// Only asks when there is something unsaved and leaving was not already confirmed.
    /// </summary>
    public static bool MustAsk(int changedFields, bool leaveAlreadyConfirmed) =>
        changedFields > 0 && !leaveAlreadyConfirmed;

    /// <summary>The question itself.</summary>
    public static string Question(int changedFields, Leaving leaving)
    {
        // Singular only for exactly 1; 0 or a negative count reads as plural, e.g. "0 fields".
        var fields = changedFields == 1 ? "1 field" : $"{changedFields} fields";
        var them = changedFields == 1 ? "it" : "them";

        // Close and any unnamed value share the close wording.
        var why = leaving switch
        {
            Leaving.Refresh => "before you refresh",
            Leaving.Reload => "before the activity reloads",
            Leaving.Back => "before you leave",
            _ => "before you close",
        };

        // The blank line separates the question from the explanation of Discard and Cancel, which
        // match the Choice names.
        return $"You have changed {fields} on this activity and not saved {them}. " +
            $"Save {them} {why}?{Environment.NewLine}{Environment.NewLine}" +
            "Discard throws the changes away. Cancel takes you back to the activity.";
    }

    /// <summary>
    /// Shown when the Save that was just pressed did not happen.
    /// </summary>
    public static string NotSaved(Leaving leaving)
    {
        // Unnamed values fall back to the close wording, as in Question.
        var stays = leaving switch
        {
            Leaving.Refresh => "the activity was not refreshed",
            Leaving.Reload => "the activity was not reloaded",
            Leaving.Back => "you are still on the activity",
            _ => "the window is still open",
        };
        return "Your changes could not be saved, so " +
            $"{stays}. " +
            "They are still on screen; try again.";
    }
}
