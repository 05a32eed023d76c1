/*
 * Named tuple holding a string, an ActivityRuleset and an ActivityTemplate as one value.
 */
using System;
using Telbevex.Base.Objects;

namespace Telbevex.Base.CompositeObjects.Tuples
{
    public class Tuple3_StringActivityRulesetActivityTemplate : System.Tuple<string, ActivityRuleset, ActivityTemplate>
    {
        public Tuple3_StringActivityRulesetActivityTemplate(string item1, ActivityRuleset item2, ActivityTemplate item3) : base(item1, item2, item3) { }
    }
}
