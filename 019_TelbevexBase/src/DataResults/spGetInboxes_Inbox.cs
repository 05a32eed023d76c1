namespace Telbevex.Base.DataResults
{
    /// <summary>One inbox and the activities in it.</summary>
    public class spGetInboxes_Inbox
    {
        public int ActivityStateForAppScopeIndex { get; set; }
        /// <summary>
        /// Kept apart from Activities, so this count and the number of activities listed need not
        /// match.
        /// </summary>
        public int TotalCount { get; set; }
        public System.Collections.Generic.List<Objects.ActivityInstance> Activities { get; set; } = new();
    }
}
