using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Base.ViewModels.ActivityDetails;

/// <summary>
/// The rules for a user's signature image.
/// </summary>
public static class SignatureRules
{
    /// <summary>
    /// The relationship type a signature is stored under.
    /// </summary>
    public const int SignatureRtB = 1;

    /// <summary>The relationship row a user-picked signature image is saved as.</summary>
    public static Rel_User_BlobFile SignatureRelFor(int userTelbevexId) => new()
    {
        idP = userTelbevexId,
        rtB = SignatureRtB,
    };

    /// <summary>
    /// True when the user's signature Blob holds something.
    ///
    /// <para>An empty <c>byte[]</c> counts as no signature, the same as a null Contents.</para>
    /// </summary>
    public static bool HasValidSignature(BlobFile? blob) =>
        blob?.Contents is { Length: > 0 };
}
