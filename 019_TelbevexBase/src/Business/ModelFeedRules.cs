namespace Telbevex.Base.Business;

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The rules the model feed answers by: which address is asked for, how each reply is
/// written down and the colours the page paints with.
/// </summary>
public static class ModelFeedRules
{
    /// <summary>The host every model page lives under - this app's, answered by its feed.</summary>
    public const string Host = "model.activityexchange.local";
    public const string Origin = "https://model.activityexchange.local";
    public const string PageUrl = Origin + "/model.html";

    /// <summary>The host the model's data is served by.</summary>
    public const string DataHost = "data.activityexchange.local";
    public const string DataOrigin = "https://data.activityexchange.local";
    public const string DataFilter = DataOrigin + "/*";

    /// <summary>
    /// The four states an element paints, as the page's css classes. "none" is an element
    /// with no stage at all.
    /// </summary>
    public const string StateNone = "none";
    public const string StateNotStarted = "not-started";
    public const string StateInProgress = "in-progress";
    public const string StateDone = "done";

    private const string JsonType = "application/json; charset=utf-8";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The theme colours the page gets, each as the CSS custom property it is pasted in.</summary>
    public static readonly IReadOnlyList<(string CssName, string ThemeKey)> ThemeTokens =
    [
        ("--ae-bg", "AppBg"),
        ("--ae-card", "Card"),
        ("--ae-text", "Text"),
        ("--ae-text-muted", "TextMuted"),
        ("--ae-hairline", "Hairline"),
        ("--ae-accent", "Accent"),
        ("--ae-state-none", "TextFaint"),
        ("--ae-state-not-started", "Error"),
        ("--ae-state-in-progress", "Status.InProgress"),
        ("--ae-state-done", "Status.Approved"),
        ("--ae-model-selected", "Status.AwaitingSignOff"),
    ];

    /// <summary>Is this an https URL on this app's own page host?</summary>
    public static bool IsOwnPage(string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var u) && u.Scheme == Uri.UriSchemeHttps &&
        string.Equals(u.Host, Host, StringComparison.OrdinalIgnoreCase);

    /// <summary>Is this an https URL on this app's own data host?</summary>
    public static bool IsDataRequest(string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out var u) && u.Scheme == Uri.UriSchemeHttps &&
        string.Equals(u.Host, DataHost, StringComparison.OrdinalIgnoreCase);

    /// <summary>Which address is asked for - the pure half of serving one.</summary>
    public static ModelFeedRoute Route(string method, string uri)
    {
        // Every refusal, including a wrong method, comes back as NotFound with a reason, never as
        // a distinct status.
        if(!string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase))
            return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null, "Only GET is answered here.");
        // IsDataRequest has already parsed the URI. The second TryCreate only recovers the Uri
        // object, so for any URI that passed the first check it succeeds.
        if(!IsDataRequest(uri) || !Uri.TryCreate(uri, UriKind.Absolute, out var url))
            return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null, "Not a model data address.");

        // AbsolutePath leaves out the query, so "/models?x=1" still matches "/models". All the
        // path matches ignore case.
        var path = url.AbsolutePath;
        if(path.Equals("/models", StringComparison.OrdinalIgnoreCase))
            return new ModelFeedRoute(ModelFeedRouteKind.Models, 0, null, null);
        if(path.Equals("/theme.css", StringComparison.OrdinalIgnoreCase))
            return new ModelFeedRoute(ModelFeedRouteKind.Theme, 0, null, null);

        if(path.Equals("/overlay", StringComparison.OrdinalIgnoreCase))
        {
            var query = Query(url.Query);
            if(!query.TryGetValue("blobFileObjId", out var fileId) || !TryPositive(fileId, out var blobFileObjId))
                return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null, "The overlay needs a blobFileObjId.");
            long? asAtTicks = null;
            if(query.TryGetValue("asAtTicks", out var ticks) && !string.IsNullOrEmpty(ticks))
            {
                // An empty asAtTicks counts the same as an absent one (null, meaning no point in
                // time). A present value must be digits only and above zero, otherwise the whole
                // request is refused rather than the value being ignored.
                if(!long.TryParse(ticks, NumberStyles.None, CultureInfo.InvariantCulture, out var t) || t <= 0)
                    return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null,
                        "asAtTicks is not a number of ticks.");
                asAtTicks = t;
            }
            return new ModelFeedRoute(ModelFeedRouteKind.Overlay, blobFileObjId, asAtTicks, null);
        }

        if(path.StartsWith("/model/", StringComparison.OrdinalIgnoreCase) &&
           path.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase))
        {
            // The slice runs between the prefix and the suffix. "/model/42.ifc" gives "42".
            // "/model/.ifc" gives "", which fails TryPositive rather than throwing, because the
            // EndsWith check guarantees the suffix does not overlap the prefix only when the path
            // is longer than both.
            var text = path["/model/".Length..^".ifc".Length];
            if(TryPositive(text, out var fileObjId))
                return new ModelFeedRoute(ModelFeedRouteKind.ModelFile, fileObjId, null, null);
            return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null, "The model address has no file id.");
        }

        return new ModelFeedRoute(ModelFeedRouteKind.NotFound, 0, null, $"Nothing is served at {path}.");
    }

    /// <summary>A reply holding a value as JSON - what the model list and its states are served as.</summary>
    public static ModelFeedReply JsonReply<T>(T value) =>
        new(200, "OK", JsonType, JsonSerializer.SerializeToUtf8Bytes(value, Json));

    /// <summary>A reply holding a model file - the bytes it was written as, untouched.</summary>
    public static ModelFeedReply FileReply(byte[] bytes) =>
        new(200, "OK", "application/octet-stream", bytes);

    /// <summary>The theme as a stylesheet, for the page to link by its own name.</summary>
    public static ModelFeedReply CssReply(string css) =>
        new(200, "OK", "text/css; charset=utf-8", Encoding.UTF8.GetBytes(css));

    /// <summary>An address nothing is served from - a JSON error the page can show whole.</summary>
    public static ModelFeedReply NotFound(string error) => ErrorReply(404, "Not Found", error ?? "Not found.");

    /// <summary>A reply the page asked for but could not be given - not a null.</summary>
    public static ModelFeedReply Failure(string error) => ErrorReply(502, "Bad Gateway", error);

    /// <summary>
    /// The body is always a JSON object {"error": ...}, named in camel case by the Web defaults.
    /// </summary>
    private static ModelFeedReply ErrorReply(int status, string reason, string error) =>
        new(status, reason, JsonType, JsonSerializer.SerializeToUtf8Bytes(new { error }, Json));

    /// <summary>Every theme colour as one stylesheet of CSS custom properties.</summary>
    public static string ThemeCss(IEnumerable<ModelThemeColour> colours)
    {
        // The properties come out in the order the colours are given, one per line inside a single
        // :root block. An empty sequence still yields a valid, empty block.
        var css = new StringBuilder(":root {\n");
        foreach(var colour in colours)
            css.Append("  ").Append(colour.CssName).Append(": ").Append(Rgba(colour)).Append(";\n");
        css.Append("}\n");
        return css.ToString();
    }

    /// <summary>A colour as CSS writes it. Alpha is 0-255 in storage and a fraction in CSS.</summary>
    public static string Rgba(ModelThemeColour c)
    {
        // Storage alpha 0-255 becomes a CSS fraction rounded to three places. 128 gives 0.502, 255
        // gives "1" and 0 gives "0", because the "0.###" format drops trailing zeros. The
        // invariant culture keeps the decimal point a dot, as CSS needs.
        var alpha = Math.Round(c.A / 255d, 3).ToString("0.###", CultureInfo.InvariantCulture);
        return $"rgba({c.R},{c.G},{c.B},{alpha})";
    }

    /// <summary>The alpha an element paints at, its opacity applied over its stage's own alpha.</summary>
    public static byte Alpha(byte colourAlpha, double opacity) =>
        (byte)Math.Clamp(Math.Round(colourAlpha * Math.Clamp(double.IsNaN(opacity) ? 1 : opacity, 0, 1)), 0, byte.MaxValue);

    /// <summary>
    /// Reduce a colour key to one of the four states the page knows - "none" when there is
    /// none. Exact: these words are the css classes, and a near-miss is not one of them.
    /// </summary>
    public static string Normalise(string stateClass) => stateClass switch
    {
        _ when stateClass == StateNotStarted => StateNotStarted,
        _ when stateClass == StateInProgress => StateInProgress,
        _ when stateClass == StateDone => StateDone,
        _ => StateNone,
    };

    /// <summary>How many elements are in each of the four states.</summary>
    public static ModelFeedSummary Summarise(IEnumerable<ModelFeedElement> elements)
    {
        // An element whose state is null or unrecognised counts under None, so the four counts
        // always add up to the number of elements.
        var summary = new ModelFeedSummary();
        foreach(var element in elements)
            switch(Normalise(element.StateClass))
            {
                case StateNotStarted: summary.NotStarted++; break;
                case StateInProgress: summary.InProgress++; break;
                case StateDone: summary.Done++; break;
                default: summary.None++; break;
            }
        return summary;
    }

    /// <summary>
    /// NumberStyles.None rejects signs, spaces and separators, so "+5", " 5" and "1,000" all fail.
    /// Zero fails too, which leaves 0 free as the "no id" value in every route.
    /// </summary>
    private static bool TryPositive(string text, out int value) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value > 0;

    private static Dictionary<string, string> Query(string query)
    {
        var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Pairs split on '&' with empty pieces dropped. A name with no '=' gets the value "". Only
        // the first of duplicate names is kept, because TryAdd ignores later ones. So
        // "?blobFileObjId=4&blobFileObjId=9" routes to 4.
        foreach(var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var split = pair.IndexOf('=');
            var name = Uri.UnescapeDataString(split < 0 ? pair : pair[..split]);
            // '+' becomes a space only in the value, and only before unescaping, so an escaped
            // "%2B" still comes out as a literal plus.
            var value = split < 0 ? "" : Uri.UnescapeDataString(pair[(split + 1)..].Replace('+', ' '));
            pairs.TryAdd(name, value);
        }
        return pairs;
    }
}
