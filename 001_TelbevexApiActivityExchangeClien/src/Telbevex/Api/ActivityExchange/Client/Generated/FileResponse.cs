namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    /// <summary>
    /// A file answer: the open body stream and the response headers. Disposing it releases the
    /// stream and the HTTP response behind it.
    /// </summary>
    public partial class FileResponse : System.IDisposable
    {
        private System.IDisposable _response;

        public int StatusCode { get; private set; }

        public System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> Headers { get; private set; }

        public System.IO.Stream Stream { get; private set; }

        /// <summary>True for a 206 answer, which holds only part of the file.</summary>
        public bool IsPartial
        {
            get { return StatusCode == 206; }
        }

        public FileResponse(int statusCode, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, System.IO.Stream stream, System.IDisposable response)
        {
            StatusCode = statusCode;
            Headers = headers;
            Stream = stream;
            _response = response;
        }

        public void Dispose()
        {
            Stream.Dispose();
            if (_response != null)
                _response.Dispose();
        }
    }
}
