using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Telbevex.Base.Kedge;

/// <summary>
/// The cached description of a relation type — one row of the hot cache.
/// </summary>
public sealed record ResolvedRelType (
    string TypeId,
    int RtA,
    int RtB,
    int RtC,
    string ParentTypeId,
    string ChildTypeId,
    string OutboundLabel,
    string InboundLabel,
    string Icon,
    string Description
) {
    /// <summary>True when this row describes a first-class relation type.</summary>
    public bool IsFirstClass => KedgeAnchors.IsDomainRelType (RtA);
}
