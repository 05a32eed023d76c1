using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Telbevex.Desktop.Model3D;

// One message sent over the 3D model page's bridge, decoded. The page posts an object and the
// WebView2 host receives it as a JSON string, so the decoder has to say what arrived rather than
// guess. Returning a record instead of calling into the window keeps every branch testable here.
public sealed record ModelPageMessage(string Type, ModelPageMarker Marker, int ActivityId, string Text = "")
{
    // The page reports its status marker.
    public const string Status = "status";

    // The page asks to open an activity by its id.
    public const string OpenActivity = "open-activity";

    // The user picked an element in the model.
    public const string Pick = "pick";

    // A line of the page's own trace.
    public const string Log = "log";

    // What a message without a readable type reads as.
    private static readonly ModelPageMessage Unknown = new("", ModelPageMarker.Absent, 0, "");

    public static ModelPageMessage Parse(string json)
    {
        // An empty or blank message is not passed to the parser and comes back as Unknown.
        if (string.IsNullOrWhiteSpace(json))
        {
            return Unknown;
        }
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // A type that is missing or not a string is Unknown too, so Type is empty only when no
            // readable type arrived.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("type", out var typeElement)
                || typeElement.ValueKind != JsonValueKind.String)
            {
                return Unknown;
            }
            var type = typeElement.GetString() ?? "";
            // Pick and unrecognised types keep their type but carry no marker, id or text.
            return type switch
            {
                Status => new ModelPageMessage(type, ModelPageMarker.From(root), 0, ""),
                OpenActivity => new ModelPageMessage(
                    type,
                    ModelPageMarker.Absent,
                    root.TryGetProperty("id", out var id) && id.ValueKind == JsonValueKind.Number && id.TryGetInt32(out var value) && value > 0 ? value : 0,
                    ""),
                Log => new ModelPageMessage(type, ModelPageMarker.Absent, 0,
                    root.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String ? text.GetString() ?? "" : ""),
                _ => new ModelPageMessage(type, ModelPageMarker.Absent, 0, ""),
            };
        }
        catch (JsonException)
        {
            // Malformed JSON comes back as Unknown rather than throwing into the bridge handler.
            return Unknown;
        }
    }
}
