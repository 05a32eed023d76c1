using System.Collections.Generic;

namespace Telbevex.Base.Business;

/// <summary>
/// What a request decoded to.
///
/// <c>Error</c> carries a reason rather than throwing, so the reason can end up
/// on the requesting page.
/// </summary>
public sealed record ModelFeedRoute(
    ModelFeedRouteKind Kind,
    int                BlobFileObjId    = 0,
    long?              AsAtTicks        = null,
    string?            Error            = null);

/// <summary>
/// A complete response. The status, content type and body are decoupled from any
/// HTTP transport, so the same thing can be written to a request listener, compared
/// in a test, or logged.
/// </summary>
public sealed record ModelFeedReply(
    int    Status,
    string Reason,
    string ContentType,
    byte[] Body)
{
    /// <summary>Headers to send with the status line. Framing and <c>Content-Length</c>
    /// are the transport's concern and are not represented here.</summary>
    public string Headers =>
        $"Content-Type: {ContentType}\r\nCache-Control: no-store\r\nAccess-Control-Allow-Origin: https://model.activityexchange.local";
}

/// <summary>
/// The retained model feed: the models held, with the size and element count
/// the viewer needs to offer the right file.
/// </summary>
public sealed class ModelFeedList
{
    public int ModelsFolderId { get; set; }
    public List<ModelFeedModel> Models { get; set; } = new();
}

/// <summary>
/// One retained model. The id is the blob FileObjId.
/// </summary>
public sealed class ModelFeedModel
{
    public int BlobFileObjId { get; set; }
    public string FileName { get; set; } = "";
    public long SizeBytes { get; set; }

    /// <summary>
    /// Source and FileName are filled by the feed builder; an empty string marks a value not set.
    /// </summary>
    public string Source { get; set; } = "";
    public int ElementCount { get; set; }
}

/// <summary>
/// The element list of one model and the state of the activities on each element.
/// </summary>
public sealed class ModelFeedOverlay
{
    public int BlobFileObjId { get; set; }
    /// <summary>
    /// Null means the current state; otherwise the ticks of the point in time the overlay reflects,
    /// echoing the route's value.
    /// </summary>
    public long? AsAtTicks { get; set; }
    public List<ModelFeedElement> Elements { get; set; } = new();
    public ModelFeedSummary Summary { get; set; } = new();
}

/// <summary>
/// One model element with the activities that touch it.
///
/// <see cref="ActivityIds"/> lists every activity id that touches the element,
/// so a click can act on all of them rather than only the first.
/// </summary>
public sealed class ModelFeedElement
{
    public int ModelElementId { get; set; }
    public string GlobalId { get; set; } = "";
    public int ThingId { get; set; }
    /// <summary>
    /// ActivityCount and DoneCount are set separately from this list and are not kept in step by
    /// this class.
    /// </summary>
    public List<int> ActivityIds { get; set; } = new();
    public double Percent { get; set; }
    public int ActivityCount { get; set; }
    public int DoneCount { get; set; }

    /// <summary>none | notstarted | inprogress | done.</summary>
    public string StateClass { get; set; } = "none";
}

/// <summary>
/// Counts of <see cref="ModelFeedElement.StateClass"/>.
/// </summary>
public sealed class ModelFeedSummary
{
    public int None { get; set; }
    public int NotStarted { get; set; }
    public int InProgress { get; set; }
    public int Done { get; set; }
}
