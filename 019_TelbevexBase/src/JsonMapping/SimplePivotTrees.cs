/*
 * Maps a list of pivot trees to and from JSON with Newtonsoft.Json. Each tree has levels with a
 * sequence number, and each level has scopes listing world object ids per scope layer. Like the
 * activity type list, it derives from List and so serializes as a bare array, but its writers
 * indent the output.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Telbevex.Base.JsonMapping;

public class SimplePivotTrees : List<SimplePivotTree>
{
    public string SerializeToJson()
    {
        // Writes indented output with null properties omitted. SerializeToPath uses the same
        // settings, so both produce the same text.
        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
        var sb = new StringBuilder();
        using (var sw = new StringWriter(sb))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            serializer.Serialize(writer, this);
        }
        return sb.ToString();
    }

    public void SerializeToPath(string path)
    {
        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
        using (var sw = new StreamWriter(path))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            serializer.Serialize(writer, this);
        }
    }

    public static SimplePivotTrees DeserializeFromPath(string path)
    {
        var serializer = new JsonSerializer();
        using (var sr = new StreamReader(path))
        using (var reader = new JsonTextReader(sr))
        {
            return serializer.Deserialize<SimplePivotTrees>(reader);
        }
    }

    /// <summary>
    /// Gives the same result as DeserializeFromPath, but reads from an in-memory string.
    /// </summary>
    public static SimplePivotTrees DeserializeFromJson(string json)
        => JsonConvert.DeserializeObject<SimplePivotTrees>(json);
}

public class SimplePivotTree
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int Category { get; set; }
    public bool VisibleToMobileDevice { get; set; }
    public List<SimplePivotTreeLevel> Levels { get; set; }
}

public class SimplePivotTreeLevel
{
    /// <summary>
    /// Sequence is stored as given, and nothing here sorts levels by it.
    /// </summary>
    public int Sequence { get; set; }
    public int Category { get; set; }
    public string HierarchyDepths { get; set; }
    public List<SimplePivotTreeLevelScope> Scopes { get; set; }
}

public class SimplePivotTreeLevelScope
{
    public int ScopeLayerId { get; set; }
    public List<int> WorldObjectIds { get; set; }
}
