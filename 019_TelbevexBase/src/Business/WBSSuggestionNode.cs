/*
 * A tree node bound to JSON "name" and "children" keys; a node with null or empty children is a
 * leaf.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telbevex.Base.Business;

public class WBSSuggestionNode {
    [JsonPropertyName("name")]     public string Name { get; set; } = "";
    [JsonPropertyName("children")] public List<WBSSuggestionNode> Children { get; set; }

    public bool IsLeaf => Children == null || Children.Count == 0;
}
