/*
 * Wraps one ActivityRuleset for list display. Name returns the ruleset's D field, and id returns
 * its numeric id as a string; both are read from the wrapped object on every access.
 */
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
    public class ListItem_VM
    {
        public ActivityRuleset _ruleset { get; set; }
       
        public string Name
        {
            get
            {
                return _ruleset.D;
            }
        }

        public string id
        {
            get  { return _ruleset.id.ToString(); }
        }

        public ListItem_VM(ActivityRuleset ruleset)
        {
            _ruleset = ruleset;
        }
    }
}
