/*
 * Holds one multipart file part: the stream that is sent plus an optional file name and content
 * type.
 */
namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    /// <summary>
    /// A file sent as one part of a multipart/form-data request.
    /// </summary>
    public partial class FileParameter
    {
        public FileParameter(System.IO.Stream data)
            : this(data, null, null)
        {
        }

        public FileParameter(System.IO.Stream data, string fileName)
            : this(data, fileName, null)
        {
        }

        /// <summary>
        /// Both optional values may be null. The client then uses the form field name as the file
        /// name and sets no content type on the part.
        /// </summary>
        public FileParameter(System.IO.Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public System.IO.Stream Data { get; private set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }
    }
}
