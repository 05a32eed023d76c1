namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Decides what to do with the push token stored on this device.
    /// </summary>
    /// <remarks>
    /// The order of the checks:
    ///   1. No session: the device never registered.
    ///   2. Not signed in: the device is already signed out.
    ///   3. Signed in but nothing stored: there is nothing to unregister.
    ///   4. Otherwise the stored token is unregistered.
    /// </remarks>
    public static class PushCleanupRules
    {
        /// <summary>
        /// Pure decision: decide from the three facts and nothing else, so it is testable without
        /// any platform or login code.
        /// </summary>
        /// <param name="hasSession">True when the device has a session.</param>
        /// <param name="isSignedIn">True while a user is signed in.</param>
        /// <param name="storedDeviceId">The stored per-device id, or null.</param>
        public static PushCleanupStep Decide(bool hasSession, bool isSignedIn, string storedDeviceId)
        {
            // No session wins over every other fact, even when a device id is stored.
            if (!hasSession)                          return PushCleanupStep.NoSession;
            if (!isSignedIn)                          return PushCleanupStep.AlreadySignedOut;
            // A whitespace-only id counts as nothing stored, the same as null or empty.
            if (string.IsNullOrWhiteSpace(storedDeviceId)) return PushCleanupStep.NothingStored;
            return PushCleanupStep.Unregister;
        }
    }
}
