/*
 * Converts an ActivityDraft to and from versioned, camelCase, indented JSON through private DTOs.
 * Serialize stamps version 1, flattens the key into three ints and labels both timestamps UTC.
 * TryDeserialize reverses this. It returns null rather than a JsonException for blank text, any
 * other version, an invalid key, a missing field list or malformed JSON. Both directions use one
 * Options instance, so the names written are the names read.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telbevex.Base.ViewModels.ActivityDetails.Drafts;

public static class ActivityDraftJson
{
    /// <summary>
    /// Needed on read as well as write: without the camelCase policy, the lower-case names
    /// Serialize writes would not bind back to the DTO properties. Null properties are omitted, and
    /// an omitted property reads back as null.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static string Serialize(ActivityDraft draft) => JsonSerializer.Serialize(new DraftDto
    {
        Version = 1,
        UserTelbevexId = draft.Key.UserTelbevexId,
        ProjectId = draft.Key.ProjectId,
        ActivityId = draft.Key.ActivityId,
        TypeId = draft.TypeId,
        ActivityName = draft.ActivityName,
        StartedUtc = DateTime.SpecifyKind(draft.StartedUtc, DateTimeKind.Utc),
        SavedUtc = DateTime.SpecifyKind(draft.SavedUtc, DateTimeKind.Utc),
        ServerLastModifiedTicks = draft.ServerLastModifiedTicks,
        Fields = draft.Fields.Select(f => new FieldDto { AttId = f.AttId, BaseValue = f.BaseValue, DraftValue = f.DraftValue }).ToList()
    }, Options);

    /// <summary>null when the JSON is not something this version can read.</summary>
    public static ActivityDraft? TryDeserialize(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            var dto = JsonSerializer.Deserialize<DraftDto>(json, Options);
            // A missing version reads as 0, so it is rejected along with anything above 1.
            if (dto is null || dto.Version < 1 || dto.Version > 1) return null;
            var key = new ActivityDraftKey(dto.UserTelbevexId, dto.ProjectId, dto.ActivityId);
            if (!key.IsValid || dto.Fields is null) return null;
            // Bad entries are dropped one by one rather than failing the whole draft: null items
            // and any AttId of 0 or less, which includes a missing attId since it reads as 0. Null
            // values become empty strings.
            var fields = dto.Fields.Where(f => f is not null && f.AttId > 0)
                .Select(f => new ActivityDraftField(f.AttId, f.BaseValue ?? string.Empty, f.DraftValue ?? string.Empty))
                .ToList();
            return new ActivityDraft(key, dto.TypeId, dto.ActivityName ?? string.Empty,
                DateTime.SpecifyKind(dto.StartedUtc, DateTimeKind.Utc), DateTime.SpecifyKind(dto.SavedUtc, DateTimeKind.Utc),
                dto.ServerLastModifiedTicks, fields);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>explicit <c>AttId</c>, never the wire key: several fields on a form can share one.</summary>
    private sealed class DraftDto
    {
        public int Version { get; set; }
        public int UserTelbevexId { get; set; }
        public int ProjectId { get; set; }
        public int ActivityId { get; set; }
        public int TypeId { get; set; }
        public string? ActivityName { get; set; }
        public DateTime StartedUtc { get; set; }
        public DateTime SavedUtc { get; set; }
        public long? ServerLastModifiedTicks { get; set; }
        public List<FieldDto>? Fields { get; set; }
    }

    private sealed class FieldDto
    {
        public int AttId { get; set; }
        public string? BaseValue { get; set; }
        public string? DraftValue { get; set; }
    }
}
