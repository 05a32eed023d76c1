using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;

namespace Telbevex.Base
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the first scope whose state list holds the state, so scope order decides
        /// overlaps; null for a null list or None state.
        /// </summary>
        public static ActivityStateForAppScope GetScopeForState(this List<ActivityStateForAppScope> scopes, ActivityInstance.State state)
        {
            if (scopes == null) return null;
            if (state == ActivityInstance.State.None) return null;
            foreach (ActivityStateForAppScope scope in scopes)
            {
                if (scope.included_states.Contains((int)state)) return scope;
            }
            return null;
        }

    }
}
