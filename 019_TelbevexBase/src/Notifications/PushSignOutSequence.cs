using System;
using System.Threading.Tasks;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// The order and the timing rule of the sign-out teardown, as a pure function over the two
    /// operations it sequences, so it is testable without a device, a vendor account or a form.
    /// </summary>
    /// <remarks>
    /// Push unregistration runs first and is awaited for at most the timeout; sign-out then
    /// always runs, whether the unregistration finished, timed out or failed.
    /// </remarks>
    public static class PushSignOutSequence
    {
        /// <summary>How long sign-out waits for the unregistration.</summary>
        public static readonly TimeSpan DefaultUnregisterTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Runs <paramref name="unregister"/>, waits at most <paramref name="timeout"/> for it, and
        /// then <paramref name="signOut"/> regardless of what the unregistration did.
        /// </summary>
        /// <remarks>
        /// When the budget runs out the unregistration is left running rather than cancelled.
        /// <paramref name="signOut"/> must therefore not depend on the task <paramref name="unregister"/>
        /// returns, because on timeout that task is still running.
        /// </remarks>
        public static async Task<PushUnregisterOutcome> RunAsync(
            Func<Task<PushUnregisterOutcome>> unregister,
            Func<Task> signOut,
            TimeSpan timeout,
            Action<string> log = null)
        {
            PushUnregisterOutcome outcome;

            try
            {
                // A synchronous throw from unregister() is caught below, as well as a fault in the
                // task it returns.
                Task<PushUnregisterOutcome> work = unregister();

                // The delay is not cancelled when work wins; it simply runs out. With the default
                // of 5 s, sign-out starts at most about 5 s later.
                if (await Task.WhenAny(work, Task.Delay(timeout)).ConfigureAwait(false) == work)
                {
                    // A faulted task rethrows here and ends as Failed in the catch.
                    outcome = await work.ConfigureAwait(false);
                    log?.Invoke(Describe(outcome));
                }
                else
                {
                    // Left to complete on its own; it is not cancelled.
                    outcome = PushUnregisterOutcome.TimedOut;
                    // "0.#" prints 5 s as "5" and 2.5 s as "2.5".
                    log?.Invoke($"unregister timed out after {timeout.TotalSeconds:0.#} s; signing out anyway");
                }
            }
            catch (Exception ex)
            {
                // Sign-out must never be held up by the thing it is tearing down.
                outcome = PushUnregisterOutcome.Failed;
                log?.Invoke($"unregister failed before sign-out: {ex.GetType().Name}: {ex.Message}; signing out anyway");
            }

            // Outside the try: an exception from signOut reaches the caller, and no outcome is
            // returned.
            await signOut().ConfigureAwait(false);

            return outcome;
        }

        private static string Describe(PushUnregisterOutcome outcome)
        {
            // Only for outcomes the unregistration returned itself. A timeout logs its own message
            // and never reaches here.
            switch (outcome)
            {
                case PushUnregisterOutcome.Unregistered:
                    return "unregistered before sign-out";
                case PushUnregisterOutcome.NothingToUnregister:
                    return "nothing to unregister before sign-out";
                case PushUnregisterOutcome.SkippedSignedOut:
                    return "unregister skipped before sign-out: already signed out";
                case PushUnregisterOutcome.Failed:
                    return "unregister failed before sign-out; signing out anyway";
                default:
                    return $"unregister ended {outcome} before sign-out";
            }
        }
    }
}
