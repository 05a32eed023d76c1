namespace Telbevex.Base.ViewModels.ProjectSelection
{
    /// <summary>
    /// The persisted last-projects-selection, in the form <c>Telbevex.LastProject</c> stores
    /// (<c>ProjectID|TeamID|ClientID</c>) — so a returning user can be preselected on the same
    /// client → team → project they last used.
    /// </summary>
    public sealed record LastSelection(int ProjectId, int TeamId, int ClientId)
    {
        /// <summary>No prior selection.</summary>
        public static readonly LastSelection None = new(0, 0, 0);

        /// <summary>
        /// Parses the stored <c>ProjectID|TeamID|ClientID</c> string. Tolerant of a missing or
        /// empty value and of non-numeric segments — each bad segment is 0.
        /// </summary>
        public static LastSelection Parse(string? raw) {
            // Null, empty and whitespace-only input all give None, which is (0, 0, 0).
            if (string.IsNullOrWhiteSpace(raw)) return None;
            string[] parts = raw.Split('|');
            // Missing or non-numeric segments become 0: "12|x" parses to (12, 0, 0), and extra
            // segments are ignored.
            int part(int i) => parts.Length > i && int.TryParse(parts[i], out int v) ? v : 0;
            // The order is project, team, client, the same as Format, so Parse(Format()) returns
            // the same ids.
            return new LastSelection(part(0), part(1), part(2));
        }

        /// <summary>The string <c>Telbevex.LastProject</c> stores (<c>ProjectID|TeamID|ClientID</c>).</summary>
        public string Format() => $"{ProjectId}|{TeamId}|{ClientId}";
    }
}
