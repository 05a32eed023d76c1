/*
 * Loads one activity in full through the shared tool runner and returns it. Any failed or empty
 * result is turned into an exception, so a caller either gets a loaded activity or has to catch.
 */
using System;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.AE.Tools.Activities;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class ActivityLoader
    {
        public static async Task<ActivityFullyLoaded> Go(int ai_id, bool includeDadWrapperAlso)
        {
            var result = await GeneralContext.Tools.Execute<LoadFullActivityInput, ActivityFullyLoaded>(
                new LoadFullActivityTool(), new LoadFullActivityInput(ai_id, includeDadWrapperAlso), null, false, true, false, default);
            // A successful call with a null value also counts as failure. The message is the
            // tool's user message, or "Could not load activity 42." for id 42 when the tool gives
            // none. RequiredFieldsGate.LoadAsync catches this and treats the activity as not
            // loaded.
            if (!result.Success || result.Value == null)
                throw new InvalidOperationException(result.UserMessage ?? $"Could not load activity {ai_id}.");
            return result.Value;
        }
    }
}
