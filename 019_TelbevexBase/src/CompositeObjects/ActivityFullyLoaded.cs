using System.Collections.Generic;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;

namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// Activity instance together with everything loaded for it: template, ruleset, DAD wrapper, team
/// members, signoffs and data history.
/// </summary>
public class ActivityFullyLoaded
{

    //This can never go in the Payload up to the Web Server - because the full object is too big and will push us over the Tibco 512k limit

    public ActivityInstance  Activity                   { get; set; }

    public Telbevex.Base.Rel.Rel  WorldMatch                 { get; set; }

    public Telbevex.Base.Rel.Rel  rs_ai                      { get; set; }
    /// <summary>
    /// This is a public field, not a property. Reflection or serializers that only look at
    /// properties will skip it.
    /// </summary>
    public ActivityTemplate  ActivityTemplate;

    public DadObjectWrapper                    DadWrapper                 { get; set; }


    public ActivityRuleset                     ActivityRuleset                     { get; set; }
    /// <summary>
    /// Users assigned to the activity through its team.
    /// </summary>
    public List<User>                          AssignedTeamMembers                 { get; set; }

    public string                              AssignedUserCategory { get; set; }
    //allows us to return the actual LastModified of the instance even though we also did a migration - before we do the save to persist the migrated row

    public long? LastModifiedTicks
    {
        get; set;
    }


    public List<DataSignoff_VM>               DataSignoffs            { get; set; }


    public List<ActivityDataRecHistory> DataRecHistory { get; set; }
    /// <summary>
    /// These two flags tell the client whether data entry and signoff editing should be offered for
    /// this activity.
    /// </summary>
    public bool isActivityDataEntryEnabled { get; set; }
    public bool isDataSignoffsEnabled { get; set; }
}
