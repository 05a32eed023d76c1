using System.Collections.Generic;

namespace Telbevex.Base.Notifications
{
    /// <summary>
    /// Decisions taken when the user taps a push notification, as pure functions over the
    /// notification's data so they are testable without a device.
    /// </summary>
    public static class PushTapRules
    {
        /// <summary>The custom-data key that carries the deep link.</summary>
        public const string DeepLinkKey = "deepLink";

        /// <summary>
        /// The link a tapped notification carries, or null when there is none to act on.
        /// A missing, empty or blank value all count as no link.
        /// </summary>
        public static string DeepLink(IReadOnlyDictionary<string, string> data)
        {
            // data must not be null. Matching the key depends on the dictionary's own comparer.
            if (!data.TryGetValue(DeepLinkKey, out var link) || string.IsNullOrWhiteSpace(link))
                return null;
            // Returned as stored, without trimming surrounding spaces.
            return link;
        }
    }
}
