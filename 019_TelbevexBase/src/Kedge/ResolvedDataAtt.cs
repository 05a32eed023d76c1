using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Telbevex.Base.Objects;
using Newtonsoft.Json;

namespace Telbevex.Base.Kedge;

/// <summary>
/// A trait descriptor — one <c>thingTypeChar</c> row. Resolved once per type when the cache is built.
/// </summary>
public sealed record ResolvedDataAtt (
    int Id,                                    // the thingTypeChar row's own datapoint
    string AttId,
    DataAtt.DataTypes DataType,
    bool Required,
    int Order,
    bool IsFilePath,
    bool IsSummary,
    string Group,
    string Description,

    [property: System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [property: JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    string PickListValues = null               // "a;b;c"
) {
    /// <summary>The pick-list split into its items — empty when <see cref="PickListValues"/> is null or empty.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public IReadOnlyList<string> PickListItems =>
        string.IsNullOrEmpty (PickListValues)
            ? Array.Empty<string> ()
            : PickListValues.Split (';', StringSplitOptions.RemoveEmptyEntries);
}
