/*
 * Uploads one file to the WriteBlob endpoint as a multipart form POST and returns the integer from
 * a 200 response. User, project and team ids, length, filename and extension go into the query
 * string, and the file itself goes in the body. The request runs on the shared _httpClient, which
 * the method never disposes. The response is disposed in every case. Any status other than 200
 * becomes an ApiException that carries the URL, status, body text and headers.
 */
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using Microsoft.Rest;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.TrafficRouter.DesktopAE
{
	/// <summary>
/// Upload a file related to the WriteBlob process.
/// </summary>
partial class DesktopAEApiClient
{
	/// <summary>
	/// Every argument except ff may be null, and a null one is simply left out of the query string.
	/// A null ff throws ArgumentNullException before any request is sent.
	/// </summary>
	public virtual async Task<int>  WriteBlob_POSTAsync(System.Nullable<int> untrusted_user_id, System.Nullable<int> proj_id, System.Nullable<int> teamTelbevex_id, System.Nullable<int> length, string filename, string fileExtension, Telbevex.TrafficRouter.BaseCore.FileParameter ff, System.Threading.CancellationToken cancellationToken)
    {
    	
        var client_ = _httpClient;
        // Stays false, so the shared client outlives this call and the finally block leaves it
        // open.
        var disposeClient_ = false;
        try
        {

            using (var request_ = new System.Net.Http.HttpRequestMessage())
            {
            	// A fresh GUID boundary per request keeps it from colliding with the file bytes.
            	var boundary = System.Guid.NewGuid().ToString();
var content_ = new System.Net.Http.MultipartFormDataContent(boundary);
// The header is rewritten by hand so the boundary parameter appears exactly as generated,
// bypassing header validation.
content_.Headers.Remove("Content-Type");
content_.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            	
     if (ff == null)
    throw new System.ArgumentNullException("ff");
else
{
    var content_ff = new System.Net.Http.StreamContent(ff.Data);
    if (!string.IsNullOrEmpty(ff.ContentType))
        content_ff.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(ff.ContentType);
    // The form field is named "ff", and the filename falls back to "ff" when the caller gave none.
    content_.Add(content_ff, "ff", ff.FileName ?? "ff");
}

            	request_.Content = content_;
            	request_.Method = new System.Net.Http.HttpMethod("POST");
            	request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            	
            	var urlBuilder_ = new System.Text.StringBuilder();
          		// With no base URL the result is a relative URI, which the client resolves against
          		// its BaseAddress.
          		if (!string.IsNullOrEmpty(_baseUrl)) urlBuilder_.Append(_baseUrl);
          		urlBuilder_.Append("WriteBlob");
            	// Each parameter that is present appends a trailing '&'.
            	urlBuilder_.Append('?');
           		if (untrusted_user_id != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("untrusted_user_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(untrusted_user_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}
				if (proj_id != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("proj_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(proj_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}
				if (teamTelbevex_id != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("teamTelbevex_id")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(teamTelbevex_id, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}
				if (length != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("length")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(length, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}
				if (filename != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("filename")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(filename, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}
				if (fileExtension != null)
				{
					urlBuilder_.Append(System.Uri.EscapeDataString("fileExtension")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(fileExtension, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
				}

            	// Drops the last character: the final '&', or the '?' itself when every parameter
            	// is null. For example, with only proj_id = 7, "WriteBlob?proj_id=7&" becomes
            	// "WriteBlob?proj_id=7".
            	urlBuilder_.Length--;
            	
            	var url_ = urlBuilder_.ToString();
                request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);
                PrepareRequest(client_, request_, url_);
                
                // ResponseHeadersRead returns once the headers arrive, so the body is read below,
                // before the finally block disposes the response.
                var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
	                // Response headers and content headers are merged into one map; on a duplicate
	                // key the content header wins because it is written second.
	                var headers_ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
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
						// A 200 body is deserialised as an int, and that int is the method's
						// result.
						var objectResponse_ = await ReadObjectResponseAsync<int>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                    return objectResponse_.Object;
					}
					else
					{
	                    // For any other status the body is read as text, or stays null when there
	                    // is no content, and is attached to the exception.
	                    var responseData_ = response_.Content == null ? null : await ReadAsStringAsync(response_.Content, cancellationToken).ConfigureAwait(false);
	                    throw new Telbevex.TrafficRouter.BaseCore.ApiException(url_, "The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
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
    
}
}
