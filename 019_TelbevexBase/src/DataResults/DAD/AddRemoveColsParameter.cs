/*
 * Carries lists of column names to add and to remove and a temporary table reference, on top of
 * the BasePayload header fields. SerializeToJson uses Newtonsoft with nulls omitted, so an unset
 * list is absent from the JSON, and DeserializeFromJson rebuilds the object from such JSON,
 * leaving absent members null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using Newtonsoft.Json;

namespace Telbevex.Base.DataResults.DAD;

public class AddRemoveColsParameter:Telbevex.Base.CompositeObjects.BasePayload
{
    

    //json stuff
    public List<string> needToAdd
    {
        get;set;
    }

    public List<string> needToRemove
    {
        get;set;
    }

    public string tempTableRef
    {
        get;set;
    }

    public string SerializeToJson()
    {
        JsonSerializer serialiser = new JsonSerializer
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        StringBuilder sb = new StringBuilder();
        using (StringWriter sw = new StringWriter(sb))
        using (JsonWriter jsonWriter = new JsonTextWriter(sw))
        {
            serialiser.Serialize(jsonWriter, this);
        }

        return sb.ToString();
    }

    public static AddRemoveColsParameter DeserializeFromJson(string json)
    {
        return JsonConvert.DeserializeObject<AddRemoveColsParameter>(json);
    }
}
