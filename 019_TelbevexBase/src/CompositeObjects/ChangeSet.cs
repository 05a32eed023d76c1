using System.Collections.Generic;

using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;

using Newtonsoft.Json;

namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// A ChangeSet is a bundle of changes to be applied to an Activity Instance
/// This can mean edits to Tagged Values, State Changes, 
/// </summary>
public class ChangeSet
{
    /// <summary>
    /// Result of server-side upload, used to match changeset to client side upload
    /// </summary>
    public enum UploadStatus
    {
        /// <summary>
        /// The negative value marks an unclassified failure. The positive values other than Success
        /// name the stage where the exception happened.
        /// </summary>
        UnknownError = -1,
        Success = 1,
        ExceptionAtTrafficRouter = 2,
        ExceptionAtAPI = 3,
        ExceptionCallingAPI = 4,
    }

    /// <summary>
    /// Activity identifier to which this changeset is applied
    /// </summary>
    public int Activity_id { get; set; }

    /// <summary>
    /// Changeset identifier from Telbevex Data Base in which the current changeset was inserted
    /// </summary>
    [JsonIgnore]
    public int ChangeSet_id
    {
        get; set;
    }

    /// <summary>
    /// Project Id for the changeset
    /// </summary>
    [JsonIgnore]
    public int Project_id { get; set; }

    /// <summary>
    /// Team responsible for raising the changeset (Assigned Team to the Activity)
    /// </summary>
    [JsonIgnore]
    public int TeamAE_id { get; set; }

    /// <summary>
    /// Team that raised the changeset
    /// </summary>
    [JsonIgnore]
    public int TeamTelbevex_id { get; set; }
    /// <summary>
    /// User that raised the changeset
    /// </summary>
    [JsonIgnore]
    public int UserTelbevex_id { get; set; }
    /// <summary>
    /// User comments for the changeset
    /// </summary>
    [JsonIgnore]
    public string User_Comments { get; set; }

    /// <summary>
    /// These four Raising fields are used when the changeset creates a new activity instead of
    /// changing an existing one. ChangeSetRaiseRules checks this with Raising_Ruleset_id.
    /// </summary>
    public int Raising_Ruleset_id { get; set; }
    public string Raising_Desc { get; set; }
    public int Raising_Template_id { get; set; }
    public int Raising_SimObj_Manual_Id { get; set; }
    /// <summary>
    /// List of source id's and values to be changed
    /// Data attributes refer to a/b/c/d/etc columns in tblActivityInstance, 
    /// that are hard coded to represent particular values - described in sources/pillars of tblActivityTemplate
    /// </summary>
    public List<Tuple2_IntString> DataChanges { get; set; }

    /// <summary>
    /// List of data attribute id's and signoff status to be changed
    /// </summary>
    public List<Tuple2_BoolInt> DataSignoffs { get; set; }

    /// <summary>
    /// New State for the ChangeSet - if required
    /// -1 means no change to state - but do raise State Event to refresh
    /// 0 means new state - but state number was not provided - must look up from internal model via EventString
    /// >0 means new state - and state number was provided
    /// </summary>
    public ActivityInstance.State NewState { get; set; }

    /// <summary>
    /// Cached instance loaded on the server. It is never serialized, so the payload stays small.
    /// </summary>
    [JsonIgnore]
    public ActivityInstance temp_ai_loaded { get; set; }
}
