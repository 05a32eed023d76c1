using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Telbevex.Desktop.Model3D;

// The status the 3D page reports: its state, whether the overlay was applied, its element count and
// a message. Kept apart from the page so reading it can be tested.
public sealed record ModelPageMarker(bool Present, string State, string Overlay, string Elements, string Message)
{
    // What a page that never reports reads as, so every check is false.
    public static ModelPageMarker Absent { get; } = new(false, "", "", "", "");

    public bool IsReady => State == "ready";
    public bool IsOverlayApplied => Overlay == "applied";
    public bool IsError => State == "error";
    public bool IsNoModel => State == "no-model";

    // Tolerant of what this program did not write: a null, a number where a word was wanted, or
    // properties in any order. Anything that is not an object is the same as no marker.
    public static ModelPageMarker From(JsonElement root)
    {
        // An array, a string or a null counts as no marker at all, with Present false.
        if (root.ValueKind != JsonValueKind.Object)
        {
            return Absent;
        }
        // A property that is missing, or is not a string, such as a number of elements, reads as
        // empty instead of throwing.
        static string Read(JsonElement element, string name) =>
            element.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.String
                ? property.GetString() ?? ""
                : "";
        // Present is true for any object, even one with none of the four properties.
        return new ModelPageMarker(true, Read(root, "state"), Read(root, "overlay"), Read(root, "elements"), Read(root, "message"));
    }
}
