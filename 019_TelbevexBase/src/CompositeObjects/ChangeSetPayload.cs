/*
 * Carries one or more ChangeSet objects on top of the BasePayload header fields, along with file
 * additions, comments, email details and a special-circumstances mode with its ids. It travels as
 * JSON through Newtonsoft.Json: SerializeToJson and DeserializeFromJson work on strings, and
 * SerializeToPath and DeserializeFromPath work on files. Log_filename is marked JsonIgnore, so
 * none of these write or read it. StripFileBinaryFromJson takes payload JSON that is already
 * serialized and returns it with the BinaryData of each file addition removed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Telbevex.Base.Business;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// A change set passed to Activity Data Services
/// </summary>
public class ChangeSetPayload:BasePayload
{
    /// <summary>
    /// Newtonsoft writes enums as their integer values by default, so renumbering a member changes
    /// what stored or queued JSON means.
    /// </summary>
    public enum enSpecialCircumstances
    {
        None = 0,
        AssignToExecutionTeam = 1,
        AssignToTeamMembers = 2,
        RemovingAssignmentToExecutionTeam = 3,
        RemovingAssignmentToTeamMembers = 4,
        PC_Final_Approval = 5,
        AssignToUserCategory = 6,
        RemovingAssignmentToUserCategory = 7,
        AddTeamMembers = 8,
    }

    /// <summary>
    /// These are public fields rather than properties, and Newtonsoft still writes and reads them;
    /// they start null, so SerializeToJson leaves them out unless they are set.
    /// </summary>
    public List<FileAddition> ude_fileAdditions = null;
    public string ude_systemComments = null;
    public string ude_userComments = null;

    //used by dad raiser
    public List<ChangeSet> ChangeSets
    {
        // Starts as an empty list, so a new payload can take change sets without a null check.
        get;set;
    } = new List<ChangeSet>();

    //used by timesheet for email
    public List<string> Emails
    {
        get;set;
    }

    public string EmailSubject
    {
        get;set;
    }

    public string JobName
    {
        get;set;
    }


    //used by dad raiser
    [JsonIgnore]
    public string Log_filename
    {
        get;set;
    }


    public enSpecialCircumstances SpecialCircumstances
    {
        get;set;
    }

    public int SimulateTeamAE_id
    {
        get;set;
    }


    public List<int> SpecialCircumstances_ids
    {
        get;set;
    }

    //used by add activity to all w/ team assign
    //used by timesheet w/ team project assign
    public string SpecialCircumstances_UserCategory
    {
        get;set;
    }




    //json stuff
    //

    public string SerializeToJson()
    {
        // NullValueHandling.Ignore drops null members, so an unset Emails or EmailSubject is left
        // out of the JSON entirely.
        JsonSerializer serialiser = new JsonSerializer
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        using (StringWriter sw = new StringWriter(sb))
        using (JsonWriter jsonWriter = new JsonTextWriter(sw))
        {
            // Serializes this instance, so the BasePayload header fields are written alongside the
            // members declared here.
            serialiser.Serialize(jsonWriter, this);
        }

        return sb.ToString();
    }

    public void SerializeToPath(string path)
    {
        // Uses default settings, so unlike SerializeToJson it writes null members as explicit
        // nulls.
        JsonSerializer serialiser = new JsonSerializer();

        // StreamWriter creates the file, or overwrites it if it already exists.
        using (StreamWriter sw = new StreamWriter(path))
        using (JsonWriter jsonWriter = new JsonTextWriter(sw))
        {
            serialiser.Serialize(jsonWriter, this);
        }
    }


    /// <summary>
    /// Deserialize is called with ChangeSetPayload as the target type.
    /// </summary>
    public static ChangeSetPayload DeserializeFromPath(string path)
    {
        JsonSerializer serializer = new JsonSerializer(); ;

        using (var sr = new StreamReader(path))
        using (var reader = new JsonTextReader(sr))
        {
            // Members missing from the file keep their initial values, for example ChangeSets
            // stays an empty list.
            return serializer.Deserialize<ChangeSetPayload>(reader);
        }
    }

    public static ChangeSetPayload DeserializeFromJson(string json)
    {
        // Throws on malformed JSON and returns null for the literal JSON null.
        return JsonConvert.DeserializeObject<ChangeSetPayload>(json);
    }

    public static string StripFileBinaryFromJson(string json)
    {
        // Empty or whitespace input gives an empty string, not the input as it was.
        if (string.IsNullOrWhiteSpace(json))
        {
            return string.Empty;
        }

        try
        {
            JToken root = JToken.Parse(json);
            // Only an object root is searched; an array or scalar root comes back re-serialized
            // but otherwise untouched.
            if (root is JObject rootObject)
            {
                if (rootObject["ude_fileAdditions"] is JArray fileAdditions)
                {
                    // OfType skips entries that are not objects, so a null or scalar in the array
                    // is left as it is and raises no error.
                    foreach (JObject fileAddition in fileAdditions.OfType<JObject>())
                    {
                        // An entry such as {"BinaryData":"…","K":1} becomes {"K":1}; an entry
                        // without BinaryData is unchanged.
                        fileAddition.Remove("BinaryData");
                    }
                }
            }

            // Formatting.None writes compact JSON, so the result can differ textually from an
            // indented input even when nothing was removed.
            return root.ToString(Formatting.None);
        }
        catch
        {
            // Any parse or processing failure returns the original string unchanged, BinaryData
            // included.
            return json;
        }
    }
}
