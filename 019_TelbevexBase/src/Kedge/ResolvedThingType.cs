using System.Collections.Generic;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Telbevex.Base.Kedge;

/// <summary>
/// The cached description of a Thing type — one row of the per-process hot cache. For a first-class
/// type <c>A</c> is the type's own datapoint.
///
/// <para><b>Carries the descriptors, not the collections</b>:
/// <see cref="SummaryAttIds"/> (the row names that stand in for the whole thing) and <see cref="Atts"/>
/// (the type's own traits). These are resolved <i>once</i> at cache build and kept here, rather than
/// re-queried on every call.</para>
/// </summary>
public sealed record ResolvedThingType (
    string TypeId,
    int A,
    int B,
    int C,
    string Description,
    string Icon,

    IReadOnlyList<int> SummaryAttIds,           // thingTypeChar rows flagged Summary, ordered by Order
    IReadOnlyList<ResolvedDataAtt> Atts,        // the type's traits (thingTypeChar datapoints)

    [property: System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [property: JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    string Role = null                          // container | process | flow — null for un-flagged types
) {
    /// <summary>
    /// True when this row describes a first-class type — i.e. its <c>A</c> is already a domain value.
    /// </summary>
    public bool IsFirstClass => KedgeAnchors.IsDomainObjType (A);

    /// <summary>True when this type carries a recognised <see cref="Role"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore] [Newtonsoft.Json.JsonIgnore]
    public bool HasRole => KedgeTypeRole.IsKnown (Role);
}
