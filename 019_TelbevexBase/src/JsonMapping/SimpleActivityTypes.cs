/*
 * Maps a list of activity types, each with its teams, external ids and attributes, to and from
 * JSON with Newtonsoft.Json. The collection itself derives from List, so it serializes as a bare
 * JSON array of SimpleActivityType objects. The two serialize methods write compact JSON with null
 * properties omitted, to a string or to a file, and the two deserialize methods read it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Telbevex.Base.JsonMapping;

public class SimpleActivityTypes : List<SimpleActivityType>
{
    public string SerializeToJson()
    {
        // No Formatting is set, so the output is one compact line, and nulls, including unset
        // nullable fields, are dropped.
        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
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
        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
        using (var sw = new StreamWriter(path))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            serializer.Serialize(writer, this);
        }
    }

    /// <summary>
    /// Reads with default settings, so an omitted property stays at its default and a dropped
    /// nullable field comes back null.
    /// </summary>
    public static SimpleActivityTypes DeserializeFromPath(string path)
    {
        var serializer = new JsonSerializer();
        using (var sr = new StreamReader(path))
        using (var reader = new JsonTextReader(sr))
        {
            return serializer.Deserialize<SimpleActivityTypes>(reader);
        }
    }

    public static SimpleActivityTypes DeserializeFromJson(string json)
        => JsonConvert.DeserializeObject<SimpleActivityTypes>(json);
}

public class SimpleActivityType
{
    public string FullPath { get; set; }
    public int WorkflowType { get; set; }
    public List<int> External_ids { get; set; }
    public string Verb { get; set; }
    public string PivotTag { get; set; }
    public int? ExecutionTeam { get; set; }
    public List<int> SignoffTeams { get; set; }
    public List<SimpleAttribute> Attributes { get; set; }
    public int? RWF { get; set; }
    public string ScopeDescription { get; set; }
}

/// <summary>
/// The nullable fields let null, meaning unset and omitted on write, be told apart from false or
/// zero.
/// </summary>
public class SimpleAttribute
{
    public string Name { get; set; }
    public int DataType { get; set; }
    public string Verbose { get; set; }
    public int? External_id { get; set; }
    public string LocalFilename { get; set; }
    public string PickListItems { get; set; }
    public string Category { get; set; }
    public bool? ExcludeFromPdf { get; set; }
    public int? Columns { get; set; }
    public bool? Comments { get; set; }
    public string AttributeSet { get; set; }
    public int? Slot { get; set; }
    public string FolderPath { get; set; }
    public string SetFolderPath { get; set; }
}
