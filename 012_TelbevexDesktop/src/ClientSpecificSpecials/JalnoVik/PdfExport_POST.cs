/*
 * Sends a JSON body to a fixed HTTP endpoint with a subscription key header and returns the
 * response body as text. Failures while writing the body or reading the response are not thrown;
 * they come back as a small JSON string with an errorMessages array holding the exception message.
 */
using System;
using System.IO;
using System.Net;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    public class PdfExport_POST
    {
        public enum httpVerb
        {
            GET, POST, PUT, DELETE
        }

        public enum authenticationType
        {
            Basic, NTLM
        }

        public string endPoint { get; set; } = "https://apidev.docupload.example/docstore/ae/uploadfile";
        public httpVerb httpMethod { get; set; } = httpVerb.POST;
        const string ApiKey = "YOUR_SUBSCRIPTION_KEY";

        /// <summary>
        /// Returns the raw response text, which may be empty if the server sends no stream.
        /// </summary>
        public async System.Threading.Tasks.Task<string> Go(string postJSON)
        {
            string strResponseValue = string.Empty;

            //request and authenticate
            var request = (HttpWebRequest)WebRequest.Create(endPoint);

            //define the verb
            request.Method = httpMethod.ToString();
            request.Headers.Add("Ocp-Apim-Subscription-Key", ApiKey);
            //if our verb involves a post/put then there will be content
            if (request.Method == "POST")
            {
                // Sends no body when postJSON is empty.
                if (postJSON != string.Empty)
                {
                    try
                    {
                        request.ContentType = "application/json";
                        using (var writer = new StreamWriter(request.GetRequestStream()))
                        {
                            writer.Write(postJSON);
                            writer.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure while opening or writing the request stream returns the error
                        // JSON at once, without trying to read a response.
                        return "{\"errorMessages\":[\"" + ex.Message.ToString() + "\"],\"errors\":{}}";
                    }
                }
            }

            //were going to try to get a response
            HttpWebResponse response = null;
            try
            {
                //get them here
                response = (HttpWebResponse)request.GetResponse();
                // Get the stream containing content returned by the server.  
                using (System.IO.Stream? dataStream = response.GetResponseStream())
                {
                    // With no stream, the empty default string is returned.
                    if (dataStream != null)
                    {
                        using (StreamReader stRdr = new StreamReader(dataStream))
                        {
                            strResponseValue = stRdr.ReadToEnd();
                        }
                    }
                }//end using

                return strResponseValue;

            }
            catch (System.Exception ex)
            {
                // HttpWebRequest.GetResponse throws WebException for HTTP error statuses, so those
                // also end up here as error JSON.
                strResponseValue = "{\"errorMessages\":[\"" + ex.Message.ToString() + "\"],\"errors\":{}}";
            }
            finally
            {
                // Disposed in finally, so the response closes on both the success and the error
                // paths.
                if (response != null) { ((IDisposable)response).Dispose(); }
            }
            // Reached only after the catch block, so it returns the error JSON.
            return strResponseValue;
        }//end fx

    }
}
