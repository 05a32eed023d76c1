/*
 * Partial client, built on the Microsoft.Rest ServiceClient base, that calls a router service over
 * the instance's HttpClient. Each operation starts from _baseUrl, adds a fixed operation path, and
 * adds an escaped query parameter for each non-null argument. It then sends a GET or a PUT. The
 * overloads without a token forward to the cancellable version with CancellationToken.None. In
 * every shown request, PrepareRequest runs after the URI is set and before SendAsync. Only status
 * 200 counts as success: GETs deserialize the JSON body through ReadObjectResponseAsync and reject
 * a null result, and any other status raises ApiException with the URL, status, body text and
 * merged headers.
 */
using System = global::System;
using scg = global::System.Collections.Generic;
using sco = global::System.Collections.ObjectModel;
using global::Telbevex.TrafficRouter.Base.Net7.ApiClientHelpers;
using global::Telbevex.TrafficRouter.BaseCore;



namespace Telbevex.TrafficRouter.DesktopAE {
    public partial class DesktopAEApiClient : global::Microsoft.Rest.ServiceClient<DesktopAEApiClient> {
        /// <summary>
        /// Sends a PUT to LogAccessAE2 carrying all twelve arguments as optional query values, with
        /// nothing meaningful in the body. It completes with no value on 200 and throws
        /// ApiException on any other status. A null argument is left out of the query, but an empty
        /// string is not null and is sent as an empty value, so a team_d of "" produces "team_d=".
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task LogAccessAE2_PUTAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string team_d, string team_abbrev, string user_d, int? project_id, int? team_id, int? userTelbevex_id, string deviceDetails, string versionInfo, string errorMessage, global::System.Threading.CancellationToken cancellationToken)
        {
            // Uses the instance's shared HttpClient. disposeClient_ is false, so the outer finally
            // leaves the client open and the same client serves later calls.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                // Disposing the request message at the end of this block also disposes the content
                // attached to it. The response is disposed separately, in the inner finally.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // An empty body typed as application/json. The PUT goes out with that
                    // Content-Type and zero length, and all of its data travels in the query
                    // string.
                    var content_ = new global::System.Net.Http.StringContent(string.Empty, global::System.Text.Encoding.UTF8, "application/json");
                                        request_.Content = content_;
                    // No Accept header is added here, unlike the GET operations, because the body
                    // of a 200 reply to this PUT is never read.
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");


                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // No separator is inserted between _baseUrl and the operation path. A base of
                    // "api" therefore yields "apiLogAccessAE2", while an empty or null base leaves
                    // just the path, which then becomes a relative URI.
                    if (!string.IsNullOrEmpty(_baseUrl))
                        urlBuilder_.Append(_baseUrl);
                    // Operation Path: "LogAccessAE2"
                    urlBuilder_.Append("LogAccessAE2");
                    // The '?' is always appended, and each parameter below ends with '&'. The
                    // single Length-- after the last parameter removes whichever of these
                    // characters ends up last.
                    urlBuilder_.Append('?');
                    if (untrusted_user_id != null)
                    {
                        // Both the key and the converted value go through EscapeDataString.
                        // ConvertToString is given InvariantCulture rather than the current
                        // culture, so the text it returns for a number does not depend on the
                        // caller's regional settings.
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Only null skips a string parameter. Whitespace or empty text is still
                    // appended as key=value.
                    if (team_d != null)
                    {
                        // Whatever text ConvertToString returns is percent-escaped, so an '&' or
                        // '=' inside a team value becomes %26 or %3D and cannot split off a new
                        // parameter.
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("team_d")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(team_d, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (team_abbrev != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("team_abbrev")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(team_abbrev, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (user_d != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("user_d")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(user_d, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // project_id and proj_id are separate keys. When both are set, both are sent
                    // as given and this method does not compare them.
                    if (project_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("project_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(project_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (team_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("team_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(team_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // The flow is the same as for the id parameters above: the key is written only
                    // when the nullable int has a value.
                    if (userTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("userTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(userTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (deviceDetails != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("deviceDetails")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(deviceDetails, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (versionInfo != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("versionInfo")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(versionInfo, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (errorMessage != null)
                    {
                        // Free text such as errorMessage goes into the URL, not the body, so each
                        // space becomes %20 and a long message lengthens the request URI.
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("errorMessage")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(errorMessage, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Removes the last character. Example with an empty base: proj_id 7 and user_d
                    // "x" build "LogAccessAE2?proj_id=7&user_d=x&", which becomes
                    // "LogAccessAE2?proj_id=7&user_d=x". With every argument null, "LogAccessAE2?"
                    // becomes "LogAccessAE2".
                    urlBuilder_.Length--;

                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts either form. A relative result, produced when
                    // _baseUrl is empty, is resolved by HttpClient against its BaseAddress.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    // PrepareRequest runs after the method, content and URI are set and before
                    // sending. Whatever it changes on the request is what goes out, but url_ stays
                    // the string built above and is the one reported in exceptions.
                    PrepareRequest(client_, request_, url_);

                    // ResponseHeadersRead lets SendAsync return once the headers arrive, before
                    // the body is buffered. That is why the response must be disposed in the
                    // finally below, including on the throwing paths. A cancelled token ends the
                    // call here with an exception, before any status handling.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // disposeResponse_ is true on every path in this method, so the finally
                    // disposes the response whether the call returns or throws.
                    var disposeResponse_ = true;
                    try
                    {
                        // The header snapshot is built before the status check so that every error
                        // path can attach it to ApiException. Response headers go in first and
                        // content headers second; a name present in both keeps the content
                        // header's values, because the indexer overwrites.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        // A response may have no content object, so content headers are merged
                        // only when one exists.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        // The status is cast to int so it can be compared and reported as a
                        // number, including codes that have no HttpStatusCode name.
                        var status_ = ((int)response_.StatusCode);
                        // Exactly 200 is required. A 201 or 204 reply, although it is 2xx, goes to
                        // the else branch and throws with "(204)." or "(201)." in the message.
                        if (status_ == 200)
                        {
                            // The body of a successful reply is never read; disposing the response
                            // in the finally discards it.
                            return;
                        }
                        else
                        {
                            // On failure the body is read as text so the server's error payload
                            // reaches the caller. When there is no content object, the text passed
                            // on is null.
                            var responseText_ = ( response_.Content == null ) ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            // The exception receives url_, the message, the numeric status, the
                            // body text and the merged headers, with null as the last argument. A
                            // 500 reply, for example, produces a message ending in "(500).".
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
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
                // Because disposeClient_ is never set to true in this method, this branch leaves
                // the shared client open for later calls.
                if (disposeClient_)
                    client_.Dispose();
            }
        }



        /// <summary>
        /// Overload without a token that forwards with CancellationToken.None, so the caller cannot
        /// cancel the request once it has started.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_TrafficRouterCallInfo> Operations_BuildSidecar_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes, int? proj_orTeamAE_id)
        {
            return Operations_BuildSidecar_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, tempTableRef_noHashes, proj_orTeamAE_id, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// GET to Operations_BuildSidecar with up to five optional query values. On 200 it returns
        /// the deserialized call-info object, and it throws if that object is null or the status is
        /// not 200.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_TrafficRouterCallInfo> Operations_BuildSidecar_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes, int? proj_orTeamAE_id, global::System.Threading.CancellationToken cancellationToken)
        {
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // A GET carries no content, so, unlike the PUT operations, no StringContent is
                    // attached.
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    // The GET asks for application/json because the body of a 200 reply is parsed
                    // into the return type.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                        urlBuilder_.Append(_baseUrl);
                    // Operation Path: "Operations_BuildSidecar"
                    urlBuilder_.Append("Operations_BuildSidecar");
                    urlBuilder_.Append('?');
                    if (untrusted_user_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // The text is escaped like every other value, so characters such as '/' or '?'
                    // in it become %2F and %3F and stay inside this one parameter.
                    if (tempTableRef_noHashes != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("tempTableRef_noHashes")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(tempTableRef_noHashes, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_orTeamAE_id != null)
                    {
                        // The key on the wire is "Proj_orTeamAE_id", with a capital P. It is
                        // written literally, so renaming the C# parameter does not change what the
                        // server receives.
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("Proj_orTeamAE_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_orTeamAE_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Example with an empty base: proj_id 3 and proj_orTeamAE_id 9, with the rest
                    // null, give "Operations_BuildSidecar?proj_id=3&Proj_orTeamAE_id=9&". The
                    // trailing '&' is then removed.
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

                        var status_ = ((int)response_.StatusCode);
                        if (status_ == 200)
                        {
                            // ReadObjectResponseAsync receives the response and the merged headers
                            // and yields an Object together with its Text. Text is kept so that a
                            // failure can report what the server actually sent.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_TrafficRouterCallInfo>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 whose body deserializes to null is treated as an error, so
                            // this method never completes with a null result.
                            if (objectResponse_.Object == null)
                            {
                                // This exception reports status 200 together with the raw text.
                                // Callers can tell it apart from a non-200 failure by its status
                                // and message.
                                throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            var responseText_ = ( response_.Content == null ) ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            // Same failure handling as the PUT calls. The body is read as text
                            // only here, on the non-200 path, after the object path has been
                            // skipped.
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is disposed after ReadObjectResponseAsync has finished with
                        // it, because the return statement inside the try completes before this
                        // finally runs.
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
        /// Overload without a token. It forwards to the cancellable version below with
        /// CancellationToken.None.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<scg::IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_AgingBucket_Row>> Operations_GetAgingBuckets_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes)
        {
            return Operations_GetAgingBuckets_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, tempTableRef_noHashes, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// GET to Operations_GetAgingBuckets returning a list of rows. Only a null list is
        /// rejected; a list with zero rows is returned as is.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<scg::IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_AgingBucket_Row>> Operations_GetAgingBuckets_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes, global::System.Threading.CancellationToken cancellationToken)
        {
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                        urlBuilder_.Append(_baseUrl);
                    // Operation Path: "Operations_GetAgingBuckets"
                    urlBuilder_.Append("Operations_GetAgingBuckets");
                    urlBuilder_.Append('?');
                    // The first three query values are the same optional ids used by the other
                    // operations, under the same keys.
                    if (untrusted_user_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (tempTableRef_noHashes != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("tempTableRef_noHashes")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(tempTableRef_noHashes, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // With all four arguments null and an empty base,
                    // "Operations_GetAgingBuckets?" is trimmed to "Operations_GetAgingBuckets",
                    // which is sent with no query string.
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

                        var status_ = ((int)response_.StatusCode);
                        if (status_ == 200)
                        {
                            // The type argument is the list type, so the whole JSON body is read
                            // as one collection of rows rather than as a single row.
                            var objectResponse_ = await ReadObjectResponseAsync<scg::IList<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_AgingBucket_Row>>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A null list is reported as an ApiException with status 200 and
                                // the raw body, the same way as a null single object.
                                throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            var responseText_ = ( response_.Content == null ) ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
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
        /// Overload without a token. It forwards with CancellationToken.None, and the result is a
        /// single KPI row object, not a list.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_Kpis_Row> Operations_GetKpis_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes)
        {
            return Operations_GetKpis_GETAsync(untrusted_user_id, proj_id, teamTelbevex_id, tempTableRef_noHashes, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// GET to Operations_GetKpis with the same four optional query values as the aging-bucket
        /// call. On 200 it returns one row object and rejects a null one.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_Kpis_Row> Operations_GetKpis_GETAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, string tempTableRef_noHashes, global::System.Threading.CancellationToken cancellationToken)
        {
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                        urlBuilder_.Append(_baseUrl);
                    // Operation Path: "Operations_GetKpis"
                    urlBuilder_.Append("Operations_GetKpis");
                    urlBuilder_.Append('?');
                    if (untrusted_user_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (tempTableRef_noHashes != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("tempTableRef_noHashes")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(tempTableRef_noHashes, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Example: untrusted_user_id 5 and tempTableRef_noHashes "t1" give
                    // "Operations_GetKpis?untrusted_user_id=5&tempTableRef_noHashes=t1&". The
                    // trailing '&' is then dropped.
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

                        var status_ = ((int)response_.StatusCode);
                        if (status_ == 200)
                        {
                            // The type argument is the single row type, so the JSON body is
                            // deserialized as one object.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_Operations_spOps_Kpis_Row>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "Response was null which was not expected.", status_, objectResponse_.Text, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            var responseText_ = ( response_.Content == null ) ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            // Any status other than 200, including 404 or 401, ends here with the
                            // status and body text attached to the exception.
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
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
        /// Overload without a token for the PrepareForDelete PUT. It forwards with
        /// CancellationToken.None.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task PrepareForDelete_PUTAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, int? o_id, int? role)
        {
            return PrepareForDelete_PUTAsync(untrusted_user_id, proj_id, teamTelbevex_id, o_id, role, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Sends a PUT to PrepareForDelete with o_id and role added to the usual ids as query
        /// values. It completes with no value on 200 and throws ApiException otherwise.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task PrepareForDelete_PUTAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, int? o_id, int? role, global::System.Threading.CancellationToken cancellationToken)
        {
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // As in LogAccessAE2, the body is empty and typed as JSON; every value travels
                    // in the query string.
                    var content_ = new global::System.Net.Http.StringContent(string.Empty, global::System.Text.Encoding.UTF8, "application/json");
                                        request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");


                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(_baseUrl))
                        urlBuilder_.Append(_baseUrl);
                    // Operation Path: "PrepareForDelete"
                    urlBuilder_.Append("PrepareForDelete");
                    urlBuilder_.Append('?');
                    if (untrusted_user_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (proj_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("proj_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(proj_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (teamTelbevex_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (o_id != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("o_id")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(o_id, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // A role of 0 is not null, so it is sent as "role=0". Only a null role leaves
                    // the key out of the query.
                    if (role != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("role")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(role, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Example: o_id 12 and role 0, with the ids null, give
                    // "PrepareForDelete?o_id=12&role=0&", which becomes
                    // "PrepareForDelete?o_id=12&role=0".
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

                        var status_ = ((int)response_.StatusCode);
                        if (status_ == 200)
                        {
                            // Success returns without reading or checking the body; the finally
                            // disposes the response.
                            return;
                        }
                        else
                        {
                            // A failed PUT still reads the body as text, so any error the server
                            // sent is attached to the exception.
                            var responseText_ = ( response_.Content == null ) ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
                            throw new global::Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseText_, (scg::IReadOnlyDictionary<string, scg::IEnumerable<string>>)headers_, null);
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
        /// Overload without a token for PrepareForDelete2. It takes the same five arguments as
        /// PrepareForDelete, forwards them with CancellationToken.None, and produces the
        /// tuple-shaped result type declared here.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple2_TrafficRouterCallInfo_BoolString> PrepareForDelete2_PUTAsync(int? untrusted_user_id, int? proj_id, int? teamTelbevex_id, int? o_id, int? role)
        {
            return PrepareForDelete2_PUTAsync(untrusted_user_id, proj_id, teamTelbevex_id, o_id, role, global::System.Threading.CancellationToken.None);
        }
    }


}
