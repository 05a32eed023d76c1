/*
 * Holds the state a pivot view works from: a user id that only the constructor sets, plus a
 * filter, project id, tree, grouped activity states and a temp-table reference for callers to
 * assign.
 */
using System.Collections.Generic;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.Base.ViewModels.Pivot
{
    public class PivotCore_VM : GenericCore_VM
    {
       public int authd_user_id { get; private set; }
       
       public PivotTreeFilter Filter { get; set; }
       public int proj_id { get; set; }
       public PivotTree pt { get; set; }
       public List<ActivityStateForAppScope> GroupedActivityStates { get; set; }
       public string PrePopulatedTempTableRef { get; set; }
       
       /// <summary>
       /// Sets only the user id and grouped states; Filter, pt and PrePopulatedTempTableRef stay
       /// null and proj_id stays 0 until a caller assigns them.
       /// </summary>
       public PivotCore_VM( int authd_user_id, List<ActivityStateForAppScope> GroupedActivityStates)
       {
           this.authd_user_id = authd_user_id;

           this.GroupedActivityStates = GroupedActivityStates;

       }
    }
}
