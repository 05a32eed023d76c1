/*
 * Immutable records that carry the model tools' inputs and results, from overlay elements and
 * their summary counts to the removal request and what it reports.
 */
using System.Collections.Generic;

namespace Telbevex.L4.Toolbox.AE.Tools.Model;

/// <summary>
/// Element counts for each progress state. The overlay tool fills these with zeros when the API
/// returns no summary.
/// </summary>
public sealed record ModelOverlaySummary(int None, int NotStarted, int InProgress, int Done);

/// <summary>Progress on a model's elements, with summary counts.</summary>
public sealed record ModelOverlayResult(int BlobFileObjId, long? AsAtTicks,
    List<ModelElementStatus> Elements, ModelOverlaySummary Summary);

public sealed record RemoveModelInput(int BlobFileObjId);

public sealed record RemoveModelResult(int BlobFileObjId, string FileName, int ElementsRemoved, int RelationsRemoved,
    bool ManifestEntryRemoved, bool BytesDeleted, bool BlobFileRemoved, List<string> Notes);
