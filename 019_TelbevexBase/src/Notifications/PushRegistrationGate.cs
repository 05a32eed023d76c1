using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Makes "register the current push token" safe to run more than once at a time, and a repeat of
    /// the same token a no-op.
    /// </summary>
    /// <remarks>
    /// Only one registration runs at a time. <see cref="Reset"/> forgets the registered token, and a
    /// registration that was in flight during a reset does not record its token.
    /// </remarks>
    public sealed class PushRegistrationGate
    {
        /// <summary>
        /// The semaphore serializes whole registrations, including the awaited call. The lock
        /// guards only the fields, so Reset and RegisteredToken never wait for a registration in
        /// flight.
        /// </summary>
        private readonly SemaphoreSlim _one = new SemaphoreSlim(1, 1);
        private readonly object _lock = new object();
        private string _registeredToken;
        /// <summary>
        /// Reset bumps this. A registration compares it before and after its call to see whether a
        /// reset happened in between.
        /// </summary>
        private int _generation;

        /// <summary>The token last registered successfully, or null.</summary>
        public string RegisteredToken
        {
            get { lock (_lock) return _registeredToken; }
        }

        /// <summary>
        /// Runs <paramref name="register"/> for <paramref name="token"/> unless that token is already
        /// registered. Returns true when the registration succeeded; false when it failed or was skipped.
        /// </summary>
        public async Task<bool> RunAsync(string token, Func<string, Task<bool>> register, Action<string> log = null)
        {
            // Returns before taking the semaphore, with the same false a failure or a skip gives.
            if (string.IsNullOrEmpty(token))
                return false;

            // One in flight at a time, so two callers cannot both pass the check below and
            // register the same token twice.
            await _one.WaitAsync().ConfigureAwait(false);
            try
            {
                int generation;
                lock (_lock)
                {
                    // An ordinal comparison: tokens differing only in case count as different and
                    // are registered again.
                    if (token == _registeredToken)
                    {
                        log?.Invoke("skipped: this token is already registered");
                        return false;
                    }
                    // Taken before the await, so a Reset during the call changes _generation and
                    // the token below is not recorded.
                    generation = _generation;
                }

                // Runs outside the lock, so Reset can run meanwhile. If it throws, the exception
                // reaches the caller and nothing is recorded.
                bool ok = await register(token).ConfigureAwait(false);

                // A failed registration leaves any earlier token as it was.
                if (ok)
                {
                    lock (_lock)
                    {
                        // A Reset() while this was in flight means the registration must not be
                        // remembered.
                        if (generation == _generation)
                            _registeredToken = token;
                    }
                }

                return ok;
            }
            finally
            {
                // Released even when register throws, so the next caller is not blocked.
                _one.Release();
            }
        }

        /// <summary>Forget the registration, so the next login registers again.</summary>
        public void Reset()
        {
            lock (_lock)
            {
                _registeredToken = null;
                _generation++;
            }
        }
    }
}
