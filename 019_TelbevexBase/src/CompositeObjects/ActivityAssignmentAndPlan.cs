/*
 * Groups three settable references, a parent Obj, a team-to-activity assignment and a ProjectPlan,
 * with no logic linking them.
 */
using Telbevex.Base.Rel;

namespace Telbevex.Base.CompositeObjects;

public class ActivityAssignmentAndPlan
{
    public Telbevex.Base.Objects.Obj Parent
    {
        get; set;
    }
    public Rel_Team_ActivityInstance Assignment
    {
        get; set;
    }
    public Telbevex.Base.Objects.ProjectPlan Plan
    {
        get; set;
    }
}
