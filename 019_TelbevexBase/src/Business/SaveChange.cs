using System.Collections.Generic;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// One value of a save dialog: the text the reader sees, and whether it is a change
    /// they are making or one they did not know they were making.
    /// </summary>
    /// <remarks>
    /// <see cref="LossKeys"/> carries the keys behind a lost change (see <see cref="SaveChangeKind"/>).
    /// </remarks>
    public sealed record SaveChange(
        string Text,
        SaveChangeKind Kind = SaveChangeKind.Changed,
        IReadOnlyList<int> LossKeys = null);
}
