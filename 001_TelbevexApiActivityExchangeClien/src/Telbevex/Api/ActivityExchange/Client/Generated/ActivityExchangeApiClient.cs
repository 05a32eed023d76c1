/*
 * Turns each API call into one HTTP exchange: BuildRequest builds the URL from the
 * slash-terminated base, the path and the query pairs, adds a JSON Accept header, an optional
 * target header and a JSON or multipart body, and SendAsync sends it through the injected
 * HttpClient. A status outside 200–299 becomes an exception from ErrorAsync. Otherwise the body is
 * handed over as a stream in a FileResponse, or read as JSON into the result type. ConvertToString
 * gives every query, form and header value one invariant text form. All clients share one lazily
 * built serializer settings instance.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;
    using scg = global::System.Collections.Generic;

    /// <summary>
    /// HTTP client of the Telbevex.Api.ActivityExchange web API. Each operation's name gives its verb
    /// and path (<c>Activity_Blobs_POSTAsync</c> is <c>POST api/Activity/Blobs</c>); scalar arguments go
    /// into the query string (left out when null), the DbTarget argument into the <c>X-DB-Target</c>
    /// header, and a complex argument is the JSON body. The operations live in
    /// ActivityExchangeApiClient.Operations.cs; the shared request and response code is here.
    /// </summary>
    public partial class ActivityExchangeApiClient
    {
        /// <summary>
        /// Its value comes from ConvertToString, so an [EnumMember] name on a DbTarget member is
        /// what goes on the wire.
        /// </summary>
        private const string DbTargetHeader = "X-DB-Target";

        /// <summary>
        /// Kept ending in '/' by the BaseUrl setter whenever it is non-empty.
        /// </summary>
        private string _baseUrl;
        private System.Net.Http.HttpClient _httpClient;
        /// <summary>
        /// The 'true' makes the lazy creation thread-safe. The same default settings serialize
        /// request bodies and read both success and error bodies.
        /// </summary>
        private static System.Lazy<Newtonsoft.Json.JsonSerializerSettings> _settings = new System.Lazy<Newtonsoft.Json.JsonSerializerSettings>(() => new Newtonsoft.Json.JsonSerializerSettings(), true);

        public ActivityExchangeApiClient(string baseUrl, System.Net.Http.HttpClient httpClient)
        {
            // Assigned through the property so the trailing-slash rule applies; "host/api" is
            // stored as "host/api/".
            BaseUrl = baseUrl;
            // Stored as given. This class sends through it but does not create it.
            _httpClient = httpClient;
        }

        public string BaseUrl
        {
            get { return _baseUrl; }
            set
            {
                _baseUrl = value;
                // Paths are appended to the base, so it must end with a slash.
                if (!string.IsNullOrEmpty(_baseUrl) && !_baseUrl.EndsWith("/"))
                    _baseUrl += '/';
            }
        }

        protected Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings { get { return _settings.Value; } }

        /// <summary>A JSON request body; wraps the value so that a null body still sends <c>null</c>.</summary>
        private sealed class JsonBody
        {
            /// <summary>
            /// May be null; it is then serialized as the JSON literal null.
            /// </summary>
            public object Value;
        }

        /// <summary>
        /// BuildRequest recognises this wrapper type to choose a JSON body over a multipart form.
        /// </summary>
        private static JsonBody Json(object value) => new JsonBody { Value = value };

        /// <summary>A multipart form part (file or plain value).</summary>
        private static scg.KeyValuePair<string, object> Part(string name, object value) => new scg.KeyValuePair<string, object>(name, value);

        /// <summary>
        /// One query argument. BuildRequest drops it when the value is null and repeats the key for
        /// each item of a non-string collection.
        /// </summary>
        private static scg.KeyValuePair<string, object> Q(string name, object value) => new scg.KeyValuePair<string, object>(name, value);

        /// <summary>Sends one operation and reads the 2xx answer as <typeparamref name="T"/>.</summary>
        private async System.Threading.Tasks.Task<T> SendAsync<T>(string method, string path, scg.KeyValuePair<string, object>[] query, DbTarget? target, object content, System.Threading.CancellationToken cancellationToken)
        {
            // url_ is kept only for the error message.
            var request_ = BuildRequest(method, path, query, target, content, out var url_);
            // ResponseHeadersRead returns once headers arrive, without buffering the body, so a
            // FileResponse can stream it.
            var response_ = await _httpClient.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            // Tracks who owns the response. It stays true unless ownership passes to a
            // FileResponse.
            var disposeResponse_ = true;
            try
            {
                var headers_ = ReadHeaders(response_);
                var status_ = (int)response_.StatusCode;
                // A 204 passes this check; a 304 or 404 throws.
                if (status_ < 200 || status_ >= 300)
                    throw await ErrorAsync(url_, status_, response_, headers_, cancellationToken).ConfigureAwait(false);

                if (typeof(T) == typeof(FileResponse))
                {
                    // The caller owns the stream now; disposing the FileResponse releases the response.
                    var stream_ = response_.Content == null ? System.IO.Stream.Null : await response_.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                    // Stops the finally block from disposing the response the FileResponse now
                    // holds.
                    disposeResponse_ = false;
                    return (T)(object)new FileResponse(status_, headers_, stream_, response_);
                }
                var text_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                T result_;
                try
                {
                    // An empty body gives default(T). For a class that is null and the next check
                    // throws. For a value type such as int it is 0, which is returned.
                    result_ = string.IsNullOrEmpty(text_) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(text_, JsonSerializerSettings);
                }
                catch (Newtonsoft.Json.JsonException exception)
                {
                    throw new ApiException("Could not deserialize the response body string as " + typeof(T).FullName + ".", status_, text_, headers_, exception);
                }
                // Also catches a 2xx body that is the literal text null.
                if (result_ == null)
                    throw new ApiException("Response was null which was not expected.", status_, text_, headers_, null);
                return result_;
            }
            finally
            {
                if (disposeResponse_)
                {
                    // Disposing the request also disposes its content, including any StreamContent
                    // built from a caller's FileParameter stream.
                    response_.Dispose();
                    request_.Dispose();
                }
            }
        }

        private System.Net.Http.HttpRequestMessage BuildRequest(string method, string path, scg.KeyValuePair<string, object>[] query, DbTarget? target, object content, out string url)
        {
            var urlBuilder_ = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(_baseUrl))
                urlBuilder_.Append(_baseUrl);
            urlBuilder_.Append(path);
            // The '?' is always added and, with no arguments, removed again below.
            urlBuilder_.Append('?');
            foreach (var q in query)
            {
                // A null argument is left out of the URL; a list repeats its key once per item.
                if (q.Value == null)
                    continue;
                // A string is excluded because it is itself an IEnumerable of char. Q("ids", new[]
                // { 1, 2 }) yields "ids=1&ids=2&".
                if (q.Value is System.Collections.IEnumerable items && !(q.Value is string))
                {
                    foreach (var item in items)
                        urlBuilder_.Append(System.Uri.EscapeDataString(q.Key)).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(item, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    continue;
                }
                urlBuilder_.Append(System.Uri.EscapeDataString(q.Key)).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(q.Value, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
            }
            // Drops the trailing '&', or the '?' when no argument was set.
            urlBuilder_.Length--;
            // Example: path "api/x" with a = null and b = 5 gives "<base>api/x?b=5"; with no set
            // arguments the URL ends at "api/x".
            url = urlBuilder_.ToString();

            // RelativeOrAbsolute lets an empty base URL produce a relative URI, which HttpClient
            // resolves against its own BaseAddress.
            var request_ = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), new System.Uri(url, System.UriKind.RelativeOrAbsolute));
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            // A per-call target wins over the one DbTargetHandler stamps; DB_NONE leaves the header to the handler.
            if (target != null && target != DbTarget.DB_NONE)
                request_.Headers.TryAddWithoutValidation(DbTargetHeader, ConvertToString(target, System.Globalization.CultureInfo.InvariantCulture));

            if (content is JsonBody json)
            {
                var body_ = Newtonsoft.Json.JsonConvert.SerializeObject(json.Value, JsonSerializerSettings);
                request_.Content = new System.Net.Http.StringContent(body_, System.Text.Encoding.UTF8, "application/json");
            }
            else if (content is scg.KeyValuePair<string, object>[] parts)
            {
                // A fresh GUID per request keeps the boundary from occurring in part data.
                var boundary_ = System.Guid.NewGuid().ToString();
                var form_ = new System.Net.Http.MultipartFormDataContent(boundary_);
                // The header set by the content object is replaced so that the boundary parameter
                // is written exactly as generated.
                form_.Headers.Remove("Content-Type");
                form_.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary_);
                foreach (var part in parts)
                {
                    if (part.Value is FileParameter file)
                    {
                        // The stream is read from its current position and is disposed together
                        // with the request.
                        var fileContent_ = new System.Net.Http.StreamContent(file.Data);
                        if (!string.IsNullOrEmpty(file.ContentType))
                            fileContent_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(file.ContentType);
                        // A file without a name is sent under its form field name.
                        form_.Add(fileContent_, part.Key, file.FileName ?? part.Key);
                    }
                    else if (part.Value != null)
                    {
                        // Plain values are written in the same invariant form as query values.
                        form_.Add(new System.Net.Http.StringContent(ConvertToString(part.Value, System.Globalization.CultureInfo.InvariantCulture)), part.Key);
                    }
                }
                request_.Content = form_;
            }
            else if (method == "POST" || method == "PUT")
            {
                // A POST or PUT without a body still says it is JSON.
                request_.Content = new System.Net.Http.StringContent(string.Empty, System.Text.Encoding.UTF8, "application/json");
            }
            return request_;
        }

        private static scg.Dictionary<string, scg.IEnumerable<string>> ReadHeaders(System.Net.Http.HttpResponseMessage response)
        {
            // Lookups ignore case. A content header with the same name as a response header
            // overwrites it.
            var headers_ = new scg.Dictionary<string, scg.IEnumerable<string>>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var item_ in response.Headers)
                headers_[item_.Key] = item_.Value;
            if (response.Content != null && response.Content.Headers != null)
            {
                foreach (var item_ in response.Content.Headers)
                    headers_[item_.Key] = item_.Value;
            }
            return headers_;
        }

        /// <summary>
        /// The exception for a non-success status: an <see cref="ApiException{ProblemDetails}"/> when the
        /// body is a problem document, else a plain <see cref="ApiException"/>.
        /// </summary>
        private async System.Threading.Tasks.Task<ApiException> ErrorAsync(string url, int status, System.Net.Http.HttpResponseMessage response, scg.Dictionary<string, scg.IEnumerable<string>> headers, System.Threading.CancellationToken cancellationToken)
        {
            // The whole error body is read for the exception, even when it is not JSON.
            var text_ = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            var message_ = "The HTTP status code of the response was not expected (" + status + ") for " + url + ".";
            var mediaType_ = response.Content?.Headers?.ContentType?.MediaType;
            // The "json" substring test accepts both application/json and
            // application/problem+json.
            if (!string.IsNullOrEmpty(text_) && mediaType_ != null && mediaType_.Contains("json"))
            {
                try
                {
                    // ProblemDetails has no required members, so any JSON object, such as {"x":1},
                    // becomes a typed exception with null Title and Detail. A JSON array throws
                    // and falls through; the text null gives a null result and also falls through.
                    var problem_ = Newtonsoft.Json.JsonConvert.DeserializeObject<ProblemDetails>(text_, JsonSerializerSettings);
                    if (problem_ != null)
                        return new ApiException<ProblemDetails>(message_, status, text_, headers, problem_, null);
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    // Not a problem document: the plain exception below carries the raw body.
                }
            }
            return new ApiException(message_, status, text_, headers, null);
        }

        private static string ConvertToString(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Null becomes the empty string, not "null".
            if (value == null)
                return "";
            if (value is System.Enum)
            {
                // An [EnumMember] name wins over the member's own name.
                var name = System.Enum.GetName(value.GetType(), value);
                if (name != null)
                {
                    var field = System.Reflection.IntrospectionExtensions.GetTypeInfo(value.GetType()).GetDeclaredField(name);
                    if (field != null)
                    {
                        var attribute = System.Reflection.CustomAttributeExtensions.GetCustomAttribute(field, typeof(System.Runtime.Serialization.EnumMemberAttribute)) as System.Runtime.Serialization.EnumMemberAttribute;
                        if (attribute != null)
                            return attribute.Value != null ? attribute.Value : name;
                    }
                    return name;
                }
                // An unnamed value is written as its underlying number, so an undefined 7 becomes
                // "7".
                return System.Convert.ToString(System.Convert.ChangeType(value, System.Enum.GetUnderlyingType(value.GetType()), cultureInfo));
            }
            if (value is bool)
                return System.Convert.ToString((bool)value, cultureInfo).ToLowerInvariant();
            if (value is byte[])
                return System.Convert.ToBase64String((byte[])value);
            if (value is System.DateTime)
                return ((System.DateTime)value).ToString("s", cultureInfo);
            if (value is System.DateTimeOffset)
                return ((System.DateTimeOffset)value).ToString("o", cultureInfo);
            // Query collections are split earlier in BuildRequest, so this join serves form parts
            // and other callers: new[] { 1, 2 } becomes "1,2".
            if (value.GetType().IsArray)
            {
                var array = System.Linq.Enumerable.OfType<object>((System.Array)value);
                return string.Join(",", System.Linq.Enumerable.Select(array, o => ConvertToString(o, cultureInfo)));
            }
            // Each shown caller passes the invariant culture, so 1.5 is written "1.5" whatever the
            // machine's locale.
            var result = System.Convert.ToString(value, cultureInfo);
            return result == null ? "" : result;
        }
    }
}
