namespace Telbevex.Base.DataResults
{
    /// <summary>One activity with its team link, and whether it passed the execution check.</summary>
    public class spTeamsValidity_Row
    {
        public string Activity_D { get; set; }
        public int Activity_id { get; set; }
        /// <summary>
        /// The state as a plain number, as in the timeline row, rather than the enum.
        /// </summary>
        public int CurrState { get; set; }
        public bool ExecPassed { get; set; }
        public Telbevex.Base.Rel.Rel_Team_ActivityInstance team_ai { get; set; }
    }
}
