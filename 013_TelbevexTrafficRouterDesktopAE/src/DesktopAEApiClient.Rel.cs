/*
 * Calls HTTP GET endpoints of the Rel resource and turns their JSON replies into lists, single
 * composite objects or an integer. Each overload that takes a cancellation token follows the same
 * path: it builds a URL from _baseUrl, the endpoint name and whichever arguments are non-null. It
 * then passes the request to PrepareRequest, sends it over the shared _httpClient and treats only
 * a 200 reply as success. Any other status becomes an ApiException that carries the URL, status
 * code, body text and merged headers. For object results, a 200 reply whose parsed object is null
 * also becomes an ApiException. The overloads without a token forward to their token-taking
 * counterpart with CancellationToken.None.
 */
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.TrafficRouter.Base.Net7.ApiClientHelpers;
using Microsoft.Rest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public partial class DesktopAEApiClient : ServiceClient<DesktopAEApiClient>
    {
        /// <summary>
        /// Rel - by idPs
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual async System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>> RelGetChildMatchesByIdps_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> rtA, string idPs, System.Threading.CancellationToken cancellationToken)
        {
            // The request goes through the instance's HttpClient rather than a new one, so any
            // base address, default headers or handlers configured on that instance also apply to
            // this call.
            var _client = this._httpClient;
            // Set to false and never changed in this method, so the outer finally block leaves the
            // shared client open for the other methods that use _httpClient.
            var _disposeClient = false;
            try
            {
                // The using block disposes the request message once the response has been handled
                // or an exception leaves the block, and this includes the early return on success.
                using (var _req = new System.Net.Http.HttpRequestMessage())
                {
                    _req.Method = new System.Net.Http.HttpMethod("GET");
                    // Asks the server for JSON, because the 200 branch below passes the body to
                    // ReadObjectResponseAsync to build the declared result type.
                    _req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    // The URL is built by hand: the base URL, the endpoint name and '?', then one
                    // name=value& pair for each non-null argument; the trailing separator is cut
                    // off afterwards.
                    var _sb = new System.Text.StringBuilder();
                    // When _baseUrl is null or empty, nothing is put in front and the URL stays
                    // relative, for example RelGetChildMatchesByIdps?proj_id=5.
                    if (!string.IsNullOrEmpty(_baseUrl))
                    {
                        _sb.Append(_baseUrl);
                    }
                    // The endpoint name is appended straight after _baseUrl with no separator in
                    // between, so _baseUrl must already end in a slash for the path to come out as
                    // base/RelGetChildMatchesByIdps.
                    _sb.Append("RelGetChildMatchesByIdps");
                    // The '?' is written even when every argument turns out to be null; the Length
                    // decrement further down then removes it again.
                    _sb.Append('?');
                    // A null argument is left out of the query entirely rather than sent with an
                    // empty value, so the server sees no untrusted_user_id key at all.
                    if (untrusted_user_id != null)
                    {
                        // The key and the value both pass through Uri.EscapeDataString, and
                        // ConvertToString is given the invariant culture rather than the current
                        // one, so the machine's regional settings do not take part in formatting
                        // the number.
                        _sb.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // idPs is a string and is escaped as data, so separators inside it are
                    // percent-encoded: idPs = "1,2" goes out as idPs=1%2C2. An empty string is not
                    // null, so it is still sent, as idPs= with no value.
                    if (idPs != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idPs")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idPs, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Removes the last character, which is either the '&' after the final pair or,
                    // when no argument was set, the lone '?'. Example after any _baseUrl prefix:
                    // proj_id = 5 and idPs = "7" leave RelGetChildMatchesByIdps?proj_id=5&idPs=7&
                    // before this line and RelGetChildMatchesByIdps?proj_id=5&idPs=7 after it.
                    _sb.Length--;

                    // This exact string is kept for the request URI and for every ApiException
                    // thrown below, so error reports show the query that was actually sent.
                    var _url = _sb.ToString();
                    // RelativeOrAbsolute accepts both forms. A relative result, which comes from
                    // an empty _baseUrl, is resolved by HttpClient against its BaseAddress when
                    // the request is sent.
                    _req.RequestUri = new System.Uri(_url, System.UriKind.RelativeOrAbsolute);
                    // PrepareRequest runs after the URI is set and before the request is sent, so
                    // whatever it changes on _req or the client takes effect for this call; it
                    // also receives the final URL string.
                    PrepareRequest(_client, _req, _url);


                    // With ResponseHeadersRead, SendAsync completes as soon as the status line and
                    // headers arrive and leaves the body unread, which is why the response is
                    // disposed in the finally block below. Network failures and cancellation
                    // through the token come out of this await as exceptions and skip the status
                    // handling.
                    var _httpResponse = await _client.SendAsync(_req, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                    // Always true here, so the finally block disposes the response on every path,
                    // whether the method returns or throws.
                    var _disposeResponse = true;
                    try
                    {
                        // Response headers and content headers are gathered into one dictionary.
                        // That dictionary goes to ReadObjectResponseAsync and into any
                        // ApiException, so callers can inspect the headers there.
                        var _headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var _header in _httpResponse.Headers)
                        {
                            _headers[_header.Key] = _header.Value;
                        }
                        // Content headers such as Content-Type belong to the content object, not
                        // the response. They are copied after the response headers, so a key
                        // present in both ends up with the content header's values.
                        if (_httpResponse.Content != null && _httpResponse.Content.Headers != null)
                        {
                            foreach (var _header in _httpResponse.Content.Headers)
                            {
                                _headers[_header.Key] = _header.Value;
                            }
                        }
                        // The status is compared as a plain integer, so only exactly 200 counts as
                        // success; 201, 204 or any redirect that reaches this point all take the
                        // error branch.
                        var _statusCode = (int)_httpResponse.StatusCode;
                        if (_statusCode == 200)
                        {
                            // ReadObjectResponseAsync reads the body into a list of
                            // Telbevex_Base_Rel_Rel and also exposes a Text value, which the null
                            // check below attaches to its exception.
                            ObjectResponseResult<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>> objectResponse = await ReadObjectResponseAsync<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>>(_httpResponse, _headers, cancellationToken).ConfigureAwait(false);
                            // If the parsed list is null, the method throws rather than returning
                            // null, so a caller that gets a result from a 200 reply always gets a
                            // list object.
                            if (objectResponse.Object == null)
                            {
                                throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "Response was null which was not expected.", (int)_statusCode, objectResponse.Text, _headers, null);
                            }
                            // The list is returned from inside the using and try blocks, and the
                            // finally blocks still run, so the response and the request are
                            // disposed before the caller receives the result.
                            return objectResponse.Object;
                        }
                        else
                        {
                            // On failure the body is read as text so the exception can carry
                            // whatever the server sent. If the response has no content object,
                            // null is passed instead.
                            var responseData = _httpResponse.Content == null ? null : await ReadAsStringAsync(_httpResponse.Content, cancellationToken).ConfigureAwait(false);
                            // Example: a 404 reply produces the message The HTTP status code of
                            // the response was not expected (404). together with status 404, the
                            // body text and the merged headers.
                            throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "The HTTP status code of the response was not expected (" + (int)_statusCode + ").", (int)_statusCode, responseData, _headers, null);
                        }
                    }
                    finally
                    {
                        if (_disposeResponse)
                        {
                            _httpResponse.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // Because _disposeClient stays false, this block does not run its dispose call,
                // and the client outlives this method.
                if (_disposeClient)
                {
                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Rel - by idPs, childA or childB, Proj
        /// </summary>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>> RelGetChildMatchesByIdpsAndRts_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, string idPs, string rtA, string rtB, string rtC, string childA, string childB)
        {
            // Forwards to the overload below with CancellationToken.None, so this call cannot be
            // cancelled and waits until the request completes or fails.
            return RelGetChildMatchesByIdpsAndRts_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, idPs, rtA, rtB, rtC, childA, childB, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Rel - by idPs, childA or childB, Proj
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual async System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>> RelGetChildMatchesByIdpsAndRts_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, string idPs, string rtA, string rtB, string rtC, string childA, string childB, System.Threading.CancellationToken cancellationToken)
        {
            // Uses the same shared HttpClient as the other endpoint methods; no client is created
            // or released here.
            var _client = this._httpClient;
            var _disposeClient = false;
            try
            {
                using (var _req = new System.Net.Http.HttpRequestMessage())
                {
                    _req.Method = new System.Net.Http.HttpMethod("GET");
                    _req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    // The query string is built by the same append-then-trim pattern, with a
                    // longer list of optional keys.
                    var _sb = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                    {
                        _sb.Append(_baseUrl);
                    }
                    // The endpoint name is the only part of the path that changes between methods;
                    // the query string that follows can carry up to nine keys.
                    _sb.Append("RelGetChildMatchesByIdpsAndRts");
                    _sb.Append('?');
                    if (untrusted_user_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // This method takes idPs, rtA, rtB, rtC, childA and childB as strings, so
                    // their values are sent as given after percent-encoding, not formatted as
                    // integers.
                    if (idPs != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idPs")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idPs, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtB != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtB")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtB, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtC != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtC")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtC, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // childA and childB are each sent only when non-null; if both are null,
                    // neither key appears in the query.
                    if (childA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("childA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(childA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (childB != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("childB")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(childB, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Example with only proj_id = 3 and rtB = "x y": the builder holds
                    // RelGetChildMatchesByIdpsAndRts?proj_id=3&rtB=x%20y& and this line drops the
                    // final '&'.
                    _sb.Length--;

                    var _url = _sb.ToString();
                    // The URI is fixed before PrepareRequest runs, so PrepareRequest sees the
                    // finished address together with the url string.
                    _req.RequestUri = new System.Uri(_url, System.UriKind.RelativeOrAbsolute);
                    PrepareRequest(_client, _req, _url);


                    // Awaited with ConfigureAwait(false), so the rest of the method can resume on
                    // a thread-pool thread instead of the caller's synchronization context, such
                    // as a desktop UI thread.
                    var _httpResponse = await _client.SendAsync(_req, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                    var _disposeResponse = true;
                    try
                    {
                        // Headers are merged the same way as in the other methods so that callers
                        // get one combined view of them in an ApiException.
                        var _headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var _header in _httpResponse.Headers)
                        {
                            _headers[_header.Key] = _header.Value;
                        }
                        if (_httpResponse.Content != null && _httpResponse.Content.Headers != null)
                        {
                            foreach (var _header in _httpResponse.Content.Headers)
                            {
                                _headers[_header.Key] = _header.Value;
                            }
                        }
                        var _statusCode = (int)_httpResponse.StatusCode;
                        // Any status other than 200 goes to the else branch and throws; no status
                        // gets special handling.
                        if (_statusCode == 200)
                        {
                            ObjectResponseResult<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>> objectResponse = await ReadObjectResponseAsync<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>>(_httpResponse, _headers, cancellationToken).ConfigureAwait(false);
                            // The result type here is a list of
                            // Telbevex_Base_CompositeObjects_Tier1. A null parse result at status
                            // 200 raises ApiException with the parsed Text as its response data.
                            if (objectResponse.Object == null)
                            {
                                throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "Response was null which was not expected.", (int)_statusCode, objectResponse.Text, _headers, null);
                            }
                            return objectResponse.Object;
                        }
                        else
                        {
                            // The token is passed to ReadAsStringAsync as well, so cancellation
                            // can also interrupt reading an error body.
                            var responseData = _httpResponse.Content == null ? null : await ReadAsStringAsync(_httpResponse.Content, cancellationToken).ConfigureAwait(false);
                            throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "The HTTP status code of the response was not expected (" + (int)_statusCode + ").", (int)_statusCode, responseData, _headers, null);
                        }
                    }
                    finally
                    {
                        // Runs after either the return or the throw above and releases the
                        // response, including any body left unread.
                        if (_disposeResponse)
                        {
                            _httpResponse.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // _disposeClient is false throughout, so the shared client stays open for later
                // calls.
                if (_disposeClient)
                {
                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Rel - based on IDP, rtA, rtB, Proj
        /// </summary>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>> RelGetMatches_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> rtA, System.Nullable<int> rtB, System.Nullable<int> idP, System.Nullable<int> idC)
        {
            // Forwards with CancellationToken.None to the overload that takes a token, so the
            // request runs until the server answers or the send fails.
            return RelGetMatches_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, rtA, rtB, idP, idC, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Rel - based on IDP, rtA, rtB, Proj
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual async System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>> RelGetMatches_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> rtA, System.Nullable<int> rtB, System.Nullable<int> idP, System.Nullable<int> idC, System.Threading.CancellationToken cancellationToken)
        {
            // The shared client is used and is not disposed afterwards, as in the other methods.
            var _client = this._httpClient;
            var _disposeClient = false;
            try
            {
                using (var _req = new System.Net.Http.HttpRequestMessage())
                {
                    _req.Method = new System.Net.Http.HttpMethod("GET");
                    _req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var _sb = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                    {
                        _sb.Append(_baseUrl);
                    }
                    // Every argument of this endpoint is a nullable integer, so each value that is
                    // present goes through ConvertToString before it is escaped.
                    _sb.Append("RelGetMatches");
                    _sb.Append('?');
                    if (untrusted_user_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtB != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtB")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtB, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // idP and idC are nullable integers here, unlike the string idPs of
                    // RelGetChildMatchesByIdps, so each is sent as a single number.
                    if (idP != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idP")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idP, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (idC != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idC")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idC, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // With every argument null, the builder holds RelGetMatches? and this line
                    // leaves RelGetMatches, a request with no query string.
                    _sb.Length--;

                    var _url = _sb.ToString();
                    _req.RequestUri = new System.Uri(_url, System.UriKind.RelativeOrAbsolute);
                    PrepareRequest(_client, _req, _url);


                    // If cancellationToken is cancelled while waiting, this await throws and none
                    // of the status handling below runs.
                    var _httpResponse = await _client.SendAsync(_req, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                    var _disposeResponse = true;
                    try
                    {
                        var _headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var _header in _httpResponse.Headers)
                        {
                            _headers[_header.Key] = _header.Value;
                        }
                        if (_httpResponse.Content != null && _httpResponse.Content.Headers != null)
                        {
                            foreach (var _header in _httpResponse.Content.Headers)
                            {
                                _headers[_header.Key] = _header.Value;
                            }
                        }
                        var _statusCode = (int)_httpResponse.StatusCode;
                        // Only status 200 leads to a returned list; every other status is turned
                        // into an ApiException below.
                        if (_statusCode == 200)
                        {
                            ObjectResponseResult<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>> objectResponse = await ReadObjectResponseAsync<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>>(_httpResponse, _headers, cancellationToken).ConfigureAwait(false);
                            // A null list after parsing is treated as an error even though the
                            // status was 200.
                            if (objectResponse.Object == null)
                            {
                                throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "Response was null which was not expected.", (int)_statusCode, objectResponse.Text, _headers, null);
                            }
                            return objectResponse.Object;
                        }
                        else
                        {
                            // The error body is read only when content exists; otherwise the
                            // exception's response data is null.
                            var responseData = _httpResponse.Content == null ? null : await ReadAsStringAsync(_httpResponse.Content, cancellationToken).ConfigureAwait(false);
                            throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "The HTTP status code of the response was not expected (" + (int)_statusCode + ").", (int)_statusCode, responseData, _headers, null);
                        }
                    }
                    finally
                    {
                        if (_disposeResponse)
                        {
                            _httpResponse.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (_disposeClient)
                {
                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Rel - next Telbevex_Seq in a series
        /// </summary>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual System.Threading.Tasks.Task<int> RelGetNextSequence_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> rtA, System.Nullable<int> idP)
        {
            // Calls the token-taking overload with CancellationToken.None, so it cannot be
            // cancelled from here.
            return RelGetNextSequence_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, rtA, idP, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Rel - next Telbevex_Seq in a series
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual async System.Threading.Tasks.Task<int> RelGetNextSequence_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> rtA, System.Nullable<int> idP, System.Threading.CancellationToken cancellationToken)
        {
            var _client = this._httpClient;
            var _disposeClient = false;
            try
            {
                using (var _req = new System.Net.Http.HttpRequestMessage())
                {
                    _req.Method = new System.Net.Http.HttpMethod("GET");
                    _req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var _sb = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                    {
                        _sb.Append(_baseUrl);
                    }
                    // The endpoint name is followed by up to five optional keys, handled like
                    // those of the other methods.
                    _sb.Append("RelGetNextSequence");
                    _sb.Append('?');
                    if (untrusted_user_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (idP != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idP")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idP, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Example: rtA = 2 and idP = 10 give RelGetNextSequence?rtA=2&idP=10 once the
                    // trailing '&' is removed.
                    _sb.Length--;

                    var _url = _sb.ToString();
                    _req.RequestUri = new System.Uri(_url, System.UriKind.RelativeOrAbsolute);
                    PrepareRequest(_client, _req, _url);


                    // The await resumes without the caller's context, and a cancelled token or a
                    // failed connection ends the method here with an exception.
                    var _httpResponse = await _client.SendAsync(_req, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                    var _disposeResponse = true;
                    try
                    {
                        var _headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var _header in _httpResponse.Headers)
                        {
                            _headers[_header.Key] = _header.Value;
                        }
                        if (_httpResponse.Content != null && _httpResponse.Content.Headers != null)
                        {
                            foreach (var _header in _httpResponse.Content.Headers)
                            {
                                _headers[_header.Key] = _header.Value;
                            }
                        }
                        var _statusCode = (int)_httpResponse.StatusCode;
                        if (_statusCode == 200)
                        {
                            // The body is read as an int. Because int is a value type, there is no
                            // null check as in the list and object methods, and the parsed Object
                            // is returned as it is.
                            ObjectResponseResult<int> objectResponse = await ReadObjectResponseAsync<int>(_httpResponse, _headers, cancellationToken).ConfigureAwait(false);
                            int result = objectResponse.Object;

                            return result;
                        }
                        else
                        {
                            // As in the other methods, a non-200 status is reported through
                            // ApiException with the raw body text, or null when there is no
                            // content.
                            var responseData = _httpResponse.Content == null ? null : await ReadAsStringAsync(_httpResponse.Content, cancellationToken).ConfigureAwait(false);
                            throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "The HTTP status code of the response was not expected (" + (int)_statusCode + ").", (int)_statusCode, responseData, _headers, null);
                        }
                    }
                    finally
                    {
                        if (_disposeResponse)
                        {
                            _httpResponse.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (_disposeClient)
                {
                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Rel - Parent of C requested
        /// </summary>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual System.Threading.Tasks.Task<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> RelGetParent_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> idC, System.Nullable<int> rtA, System.Nullable<int> rtB)
        {
            // Forwards with CancellationToken.None to the overload below, so this call waits until
            // the request completes or fails.
            return RelGetParent_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, idC, rtA, rtB, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Rel - Parent of C requested
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual async System.Threading.Tasks.Task<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> RelGetParent_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> idC, System.Nullable<int> rtA, System.Nullable<int> rtB, System.Threading.CancellationToken cancellationToken)
        {
            // The shared client handles this request and is left open when the method ends.
            var _client = this._httpClient;
            var _disposeClient = false;
            try
            {
                using (var _req = new System.Net.Http.HttpRequestMessage())
                {
                    _req.Method = new System.Net.Http.HttpMethod("GET");
                    _req.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var _sb = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                    {
                        _sb.Append(_baseUrl);
                    }
                    // The endpoint name is followed by up to six optional keys, with idC placed
                    // before the rt keys.
                    _sb.Append("RelGetParent");
                    _sb.Append('?');
                    if (untrusted_user_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // idC is appended before rtA and rtB, so the keys follow the parameter order:
                    // for idC = 8 and rtB = 1 the URL ends RelGetParent?idC=8&rtB=1.
                    if (idC != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("idC")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(idC, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtA != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtA")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtA, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (rtB != null)
                    {
                        _sb.Append(System.Uri.EscapeDataString("rtB")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(rtB, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Drops the trailing '&', or the '?' when no argument was set, so the URL
                    // never ends in a separator.
                    _sb.Length--;

                    var _url = _sb.ToString();
                    _req.RequestUri = new System.Uri(_url, System.UriKind.RelativeOrAbsolute);
                    PrepareRequest(_client, _req, _url);


                    // Returns as soon as the headers arrive; the body is read later, inside the
                    // try block whose finally disposes the response.
                    var _httpResponse = await _client.SendAsync(_req, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);

                    var _disposeResponse = true;
                    try
                    {
                        var _headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var _header in _httpResponse.Headers)
                        {
                            _headers[_header.Key] = _header.Value;
                        }
                        if (_httpResponse.Content != null && _httpResponse.Content.Headers != null)
                        {
                            foreach (var _header in _httpResponse.Content.Headers)
                            {
                                _headers[_header.Key] = _header.Value;
                            }
                        }
                        var _statusCode = (int)_httpResponse.StatusCode;
                        // The reply is expected to be one Telbevex_Base_CompositeObjects_Tier1,
                        // not a list, and only status 200 is accepted.
                        if (_statusCode == 200)
                        {
                            ObjectResponseResult<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1> objectResponse = await ReadObjectResponseAsync<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>(_httpResponse, _headers, cancellationToken).ConfigureAwait(false);
                            // A null parse result at status 200 becomes an ApiException, so a
                            // caller never receives null for a successful status.
                            if (objectResponse.Object == null)
                            {
                                throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "Response was null which was not expected.", (int)_statusCode, objectResponse.Text, _headers, null);
                            }
                            return objectResponse.Object;
                        }
                        else
                        {
                            // The exception message embeds the numeric status, for example (500),
                            // and the body text is kept for diagnosis.
                            var responseData = _httpResponse.Content == null ? null : await ReadAsStringAsync(_httpResponse.Content, cancellationToken).ConfigureAwait(false);
                            throw new Telbevex.TrafficRouter.BaseCore.ApiException(_url, "The HTTP status code of the response was not expected (" + (int)_statusCode + ").", (int)_statusCode, responseData, _headers, null);
                        }
                    }
                    finally
                    {
                        if (_disposeResponse)
                        {
                            _httpResponse.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (_disposeClient)
                {
                    _client.Dispose();
                }
            }
        }

        /// <summary>
        /// Rel - Parents of Cs
        /// </summary>
        /// <returns>
        /// Successful
        /// </returns>
        /// <exception cref="Telbevex.TrafficRouter.BaseCore.ApiException">
        /// Thrown when the operation returned an invalid status code
        /// </exception>
        public virtual System.Threading.Tasks.Task<System.Collections.Generic.IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tier1>> RelGetParentMatches_GETAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, string idCs, System.Nullable<int> rtA)
        {
            // Forwards idCs and the other arguments with CancellationToken.None to the overload
            // that takes a token, so this call cannot be cancelled.
            return RelGetParentMatches_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, idCs, rtA, System.Threading.CancellationToken.None);
        }

    }
}
#pragma warning restore 1591
