namespace Telbevex.Base.DataResults.Evms
{
    /// <summary>
    /// The EVMS-native shape of a signoff history row: the activity, its state
    /// before and after the signoff, and when and by whom it was signed.
    /// </summary>
    public sealed record EvmsSignoffMarker(
        int ActivityId,
        string ActivityName,
        int StateBefore,
        int StateAfter,
        DateTime SignedAt,
        string SignedBy);
}
