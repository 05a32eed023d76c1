namespace Telbevex.Base.ViewModels.Dashboard
{
    /// <summary>
    /// How a chart's axis label is shown on a surface where it cannot wrap: a long label is
    /// cut here, with an ellipsis, rather than being handed over whole to be clipped.
    /// </summary>
    public static class ChartAxisLabelRules
    {
        /// <summary>
        /// The limit counts the ellipsis, so a long label comes out at no more than 40 characters.
        /// </summary>
        public const int MaxLength = 40;

        public static string Shorten(string? label, int max = MaxLength)
        {
            if (string.IsNullOrWhiteSpace(label))
                return string.Empty;

            var t = label!.Trim();
            // A max under two leaves no room for text as well as the ellipsis, so the label is
            // returned whole.
            if (max < 2 || t.Length <= max)
                return t;

            // With the default of 40, the first 39 characters are kept, trailing spaces are
            // trimmed, and the ellipsis is added.
            return t.Substring(0, max - 1).TrimEnd() + "…";
        }
    }
}
