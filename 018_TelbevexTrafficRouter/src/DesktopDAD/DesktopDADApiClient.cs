#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."
#pragma warning disable 1591 // Disable missing XML comment warnings
namespace Telbevex.TrafficRouter.DesktopDAD
{

using System = global::System;
using Telbevex.TrafficRouter.Base.Net7;
using Telbevex.TrafficRouter.BaseCore;

public partial class DesktopDADApiClient : global::Microsoft.Rest.ServiceClient<DesktopDADApiClient> 
{
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="id">The ID, can be the Layer ID or the HistoryAttribute ID</param>
    /// <param name="ticks">The submitted ticks</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple2_StringString>> HistorySince_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? id, long? ticks, global::System.Threading.CancellationToken cancellationToken)
    {
        // Queries the HistorySince endpoint with up to five optional filters and returns the list
        // of string pairs the server sends with a 200 reply. The client is the shared _httpClient
        // field, not a new instance, so it outlives this call. disposeClient_ starts false and is
        // not changed here, so the outer finally leaves the client open for later requests.
        global::System.Net.Http.HttpClient client_ = _httpClient;
        bool disposeClient_ = false;
        try
        {
            // This method owns the request message. The using block releases it after the response
            // has been handled, whether the method returns or throws.
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                // The verb is fixed to GET, so no request body is attached and every filter has to
                // travel in the query string built below.
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                // Asks for JSON, which is the format the success path hands to
                // ReadObjectResponseAsync for parsing.
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                // The endpoint name is appended straight after _baseUrl with no separator, so the
                // base has to end with '/' for the name to become its own path segment. For
                // example, a base of "api" yields "apiHistorySince". When _baseUrl is null or
                // empty, the URL stays relative.
                if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                urlBuilder_.Append("HistorySince");
                // The '?' is always written and each present parameter ends with '&'. The single
                // decrement after the last parameter trims whichever of these two characters came
                // last.
                urlBuilder_.Append('?');
                // A null argument is left out of the query entirely rather than sent with an empty
                // value, so the server sees only the filters the caller actually set.
                if (untrusted_user_id != null)
                {
                    // Both the name and the formatted value pass through Uri.EscapeDataString, so
                    // a reserved character such as '&', '=' or a space inside a value is
                    // percent-encoded and cannot split the query into extra pairs. ConvertToString
                    // is handed the invariant culture for formatting the value.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (teamTelbevex_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (proj_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (id != null)
                {
                    // The id filter goes out under the plain name "id". The server receives the
                    // same key whether the caller means a layer ID or a history attribute ID.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (ticks != null)
                {
                    // ticks is a long, unlike the int identifiers, and is formatted and escaped
                    // the same way. Its value appears in the URL as the text ConvertToString
                    // returns for it.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("ticks")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(ticks, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Worked example: untrusted_user_id 5 and id 12, with the rest null, build
                // "HistorySince?untrusted_user_id=5&id=12&". Removing one character leaves
                // "HistorySince?untrusted_user_id=5&id=12". With every argument null, the builder
                // holds "HistorySince?", and the same step drops the '?' to give "HistorySince".
                urlBuilder_.Length--;

                // The finished string is kept in url_ as well as turned into a Uri, because it is
                // passed to PrepareRequest and to every ApiException thrown below.
                var url_ = urlBuilder_.ToString();
                // RelativeOrAbsolute accepts both a full URL built from a non-empty base and a
                // bare relative path, so building the Uri does not fail for either form. A
                // relative one relies on the HttpClient's BaseAddress to be resolved when sent.
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                // PrepareRequest runs after the URI is set and before sending, and it gets the url
                // string too. Any hook there therefore sees the final query and can still change
                // the request.
                PrepareRequest(client_, request_, url_);

                // ResponseHeadersRead makes SendAsync complete once the headers arrive, leaving
                // the body unread on the connection. The response therefore has to stay alive
                // until its content is parsed or read as text, which is why its disposal sits in
                // the finally below. Cancelling through the token ends the wait with
                // TaskCanceledException.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // disposeResponse_ is set to true and never changed in this method, so the finally
                // disposes the response on the success path and after every throw.
                var disposeResponse_ = true;
                try
                {
                    // Message headers are copied first and content headers, such as Content-Type,
                    // second. The indexer overwrites a repeated key, so a content header replaces
                    // a message header of the same name. The merged map is passed both to the
                    // deserializer and to any ApiException.
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    // When Content is null, only the message-level headers are collected and no
                    // content headers are read.
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // The status enum is cast to its numeric code so that any reply can be
                    // compared and shown in the message, including a code with no named enum
                    // member.
                    var status_ = (int)response_.StatusCode;
                    // Only exactly 200 counts as success. 201, 204, redirects and all error codes
                    // go to the else branch and throw.
                    if (status_ == 200)
                    {
                        // ReadObjectResponseAsync returns both the parsed Object and the raw Text.
                        // The text is kept so the exception below can show what the server sent.
                        var objectResponse_ = await ReadObjectResponseAsync<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple2_StringString>>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // A 200 reply whose Object comes back null is rejected, so callers of this
                        // method never receive a null list. A JSON empty array is not null and is
                        // returned as an empty list.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // The body is read as text for the error only when Content exists.
                        // Otherwise the exception carries a null body.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The numeric status is put into the message. For example, a 404 reply
                        // produces "The HTTP status code of the response was not expected (404)."
                        // together with the url, body and headers.
                        throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            // With disposeClient_ false, the shared client is not disposed here and keeps its
            // connections for the next call.
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual async System.Threading.Tasks.Task<System.DateTimeOffset> LastModified_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? xo_id, System.Threading.CancellationToken cancellationToken)
    {
        // Fetches one timestamp from the LastModified endpoint. It uses the same build, send and
        // read steps as HistorySince_GETAsync, but its fourth optional filter is xo_id in place of
        // id and ticks.
        global::System.Net.Http.HttpClient client_ = _httpClient;
        bool disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                // Example: with only proj_id 3 set, the builder holds "LastModified?proj_id=3&"
                // before the trim and "LastModified?proj_id=3" after it.
                urlBuilder_.Append("LastModified");
                urlBuilder_.Append('?');
                if (untrusted_user_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (teamTelbevex_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (proj_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (xo_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("xo_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(xo_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // The trim relies on the '?' or a trailing '&' always being the last character,
                // which holds because every branch above ends with '&'.
                urlBuilder_.Length--;

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                // The hook is called once per request, so a PrepareRequest that adds headers
                // affects only this message and not the shared client.
                PrepareRequest(client_, request_, url_);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    var status_ = (int)response_.StatusCode;
                    // As in the other methods, any status other than 200 is treated as a failure,
                    // even though the reply may carry a timestamp.
                    if (status_ == 200)
                    {
                        // DateTimeOffset is a value type, so there is no null check: whatever
                        // Object holds is returned as it is. This success path therefore never
                        // throws the "Response was null" ApiException.
                        var objectResponse_ = await ReadObjectResponseAsync<System.DateTimeOffset>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The error body is read here, before the finally disposes the response,
                        // because reading it afterwards would fail.
                        throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">A PCAD6 Primitive Identifier</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<System.DateTimeOffset> LastModified_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? xo_id)
    {
        // Passes CancellationToken.None, so a request started through this overload cannot be
        // cancelled by its caller. It runs until the server answers or the HttpClient's own
        // timeout fires. The task is returned without awaiting.
        return LastModified_GETAsync(untrusted_user_id, teamTelbevex_id, proj_id, xo_id, System.Threading.CancellationToken.None);
    }

    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual async System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_External_XObj>> Layers_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, global::System.Threading.CancellationToken cancellationToken)
    {
        // Lists the layers returned by the Layers endpoint. It filters only by the two
        // access-control identifiers and the project override, and unlike the other calls it takes
        // no object identifier.
        global::System.Net.Http.HttpClient client_ = _httpClient;
        bool disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                // Only three optional parameters follow this name, so the longest possible query
                // here has three pairs.
                urlBuilder_.Append("Layers");
                urlBuilder_.Append('?');
                if (untrusted_user_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (teamTelbevex_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (proj_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // With all three arguments null, the trimmed URL is just "Layers". With
                // teamTelbevex_id 7 alone, it becomes "Layers?teamTelbevex_id=7".
                urlBuilder_.Length--;

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                PrepareRequest(client_, request_, url_);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 200)
                    {
                        // The result is parsed as a list of XObj. Whether subtypes come back as
                        // their own types depends on how ReadObjectResponseAsync deserializes it.
                        var objectResponse_ = await ReadObjectResponseAsync<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_External_XObj>>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // An empty layer list is accepted, but a null result is turned into an
                        // ApiException that includes the raw text, so the caller can tell the two
                        // apart.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <summary>
    /// Layers (XObjs) - includes subclasses
    /// </summary>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override if 0</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_External_XObj>> Layers_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id)
    {
        // Forwards with CancellationToken.None, so this form cannot be cancelled. It returns the
        // token-taking overload's task unchanged, and exceptions surface when that task is
        // awaited.
        return Layers_GETAsync(untrusted_user_id, teamTelbevex_id, proj_id, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Get (XObj) file contents
    /// </summary>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">PCAD6 primitive identifier</param>
    /// <param name="includeBinaryData">Include binary data in a separate array</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual async System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_BlobFile> LoadFileContents_GETAsync(int? untrusted_user_id, int? teamTelbevex_id, int? proj_id, int? xo_id, bool? includeBinaryData, global::System.Threading.CancellationToken cancellationToken)
    {
        // Loads a BlobFile for one object from LoadFileContents. It adds includeBinaryData as a
        // fifth optional query value after the four identifiers. Its request, status and disposal
        // handling match HistorySince_GETAsync.
        global::System.Net.Http.HttpClient client_ = _httpClient;
        bool disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                urlBuilder_.Append("LoadFileContents");
                urlBuilder_.Append('?');
                if (untrusted_user_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (teamTelbevex_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (proj_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (xo_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("xo_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(xo_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (includeBinaryData != null)
                {
                    // includeBinaryData is a bool? and goes through the same ConvertToString and
                    // escaping steps as the integers. When it is null, the parameter is left out
                    // of the query entirely.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("includeBinaryData")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(includeBinaryData, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Example: untrusted_user_id 2 and xo_id 40, with the others null, give
                // "LoadFileContents?untrusted_user_id=2&xo_id=40" after the trailing '&' is
                // removed.
                urlBuilder_.Length--;

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                PrepareRequest(client_, request_, url_);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 200)
                    {
                        // The whole file object is read from the JSON body, so a large blob is
                        // held in memory once parsing finishes.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_BlobFile>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // BlobFile is a reference type, so a null result on a 200 reply is
                        // reported as an ApiException instead of being returned.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <summary>
    /// Get (XObj) file contents
    /// </summary>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">PCAD6 primitive identifier</param>
    /// <param name="includeBinaryData">Include binary data in a separate array</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_BlobFile> LoadFileContents_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? xo_id, bool? includeBinaryData)
    {
        // Forwards all five filters unchanged and passes CancellationToken.None, so this call
        // cannot be cancelled by its caller.
        return LoadFileContents_GETAsync(untrusted_user_id, teamTelbevex_id, proj_id, xo_id, includeBinaryData, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Summary properties
    /// </summary>
    /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">PCAD6 primitive identifier</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual async System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_DataAtt>> LoadSummaryData_GETAsync(int? untrusted_user_id, int? teamTelbevex_id, int? proj_id, int? xo_id, global::System.Threading.CancellationToken cancellationToken)
    {
        // Returns the list of DataAtt for one object from LoadSummaryData, using the same four
        // optional filters as LastModified_GETAsync. The request building, status check and
        // disposal order are identical to the other token-taking methods.
        global::System.Net.Http.HttpClient client_ = _httpClient;
        bool disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
                // The endpoint name is the only thing that differs from the LastModified URL. The
                // same arguments therefore produce the same query after "LoadSummaryData".
                urlBuilder_.Append("LoadSummaryData");
                urlBuilder_.Append('?');
                if (untrusted_user_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (teamTelbevex_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (proj_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (xo_id != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("xo_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(xo_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Example: proj_id 1 and xo_id 9 give "LoadSummaryData?proj_id=1&xo_id=9" after
                // the trim.
                urlBuilder_.Length--;

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                PrepareRequest(client_, request_, url_);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 200)
                    {
                        // Only a 200 reply reaches this parse. The headers are passed along with
                        // the response to ReadObjectResponseAsync.
                        var objectResponse_ = await ReadObjectResponseAsync<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_DataAtt>>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // An empty attribute list is returned as it is, while a null result raises
                        // an ApiException with the url, status 200 and raw text.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // The text is read before the response is disposed in the finally. For a
                        // reply without content, the exception carries null as its body.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <summary>
    /// Summary properties
    /// </summary>
    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">PCAD6 primitive identifier</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_DataAtt>> LoadSummaryData_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? xo_id)
    {
        // Passes CancellationToken.None and returns the inner task directly, so any ApiException
        // appears when the caller awaits the result.
        return LoadSummaryData_GETAsync(untrusted_user_id, teamTelbevex_id, proj_id, xo_id, System.Threading.CancellationToken.None);
    }

    /// <param name="untrusted_user_id">The provided user ID for access control</param>
    /// <param name="teamTelbevex_id">The provided team ID for access control</param>
    /// <param name="proj_id">The optional project ID override</param>
    /// <param name="xo_id">PCAD6 primitive identifier</param>
    /// <returns>Success</returns>
    /// <exception cref="global::Telbevex.TrafficRouter.BaseCore.ApiException">A server side error occurred.</exception>
    /// <exception cref="global::System.Threading.Tasks.TaskCanceledException">If the request is canceled.</exception>
    public virtual System.Threading.Tasks.Task<global::System.Collections.Generic.IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_DataAtt>> LoadSystemData_GETAsync(System.Int32? untrusted_user_id, System.Int32? teamTelbevex_id, int? proj_id, int? xo_id)
    {
        // Passes CancellationToken.None to the token-taking LoadSystemData_GETAsync overload with
        // the same four filters. This call cannot be cancelled by its caller, and the inner task
        // is returned without awaiting.
        return LoadSystemData_GETAsync(untrusted_user_id, teamTelbevex_id, proj_id, xo_id, System.Threading.CancellationToken.None);
    }
}

}

#pragma warning restore 108
#pragma warning restore 1591
