/*
 * Treats a change set as raising a new activity only when its activity id is not positive and its
 * raising ruleset id is positive.
 */
namespace Telbevex.Base.CompositeObjects;

public static class ChangeSetRaiseRules
{
    public static bool IsRaise(int activityId, int raisingRulesetId)
    {
        return activityId <= 0 && raisingRulesetId > 0;
    }

    public static int RaisingRulesetIdFor(int activityId, int raisingRulesetId)
    {
        // For example, (0, 5) gives 5 and (12, 5) gives 0.
        return IsRaise(activityId, raisingRulesetId) ? raisingRulesetId : 0;
    }
}
