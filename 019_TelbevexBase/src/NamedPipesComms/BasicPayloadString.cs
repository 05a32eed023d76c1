using System;
// for inter-process communication
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Telbevex.Base.NamedPipesComms
{
    /// <summary>
    /// A frame is a two-byte big-endian length followed by that many bytes of UTF-16 text.
    /// </summary>
    public class BasicPayloadString
    {
        public BasicPayloadString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }
        /// <summary>
        /// Reads a string from a stream
        /// </summary>
        /// <returns>the string</returns>
        public string ReadString()
        {
            int len = 0;

            // High byte first: 1 then 4 gives 1 × 256 + 4 = 260 bytes, which is 130 UTF-16
            // characters.
            int high = ioStream.ReadByte();
            int low = ioStream.ReadByte();
            // A length of 0 is valid and reads as an empty string.
            if (high < 0 || low < 0)
                throw new EndOfStreamException("The stream ended before the length prefix was read.");

            len = high * 256;
            len += low;
            byte[] inBuffer = new byte[len];
            // ReadExactly throws EndOfStreamException when the stream ends before len bytes
            // arrive.
            ioStream.ReadExactly(inBuffer, 0, len);

            return streamEncoding.GetString(inBuffer);
        }
        /// <summary>
        /// Writes a string to a stream
        /// </summary>
        /// <param name="outString">the string of values to send</param>
        /// <returns>total bytes of the encoded string plus the length prefix</returns>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The prefix holds at most 65535, so only that many bytes of a longer string are sent.
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            // Flushed so the reader, which waits for exactly len bytes, gets them now.
            ioStream.Flush();

            return outBuffer.Length + 2;
        }

        /// <summary>
        /// Stream for reading/writing.
        /// </summary>
        private Stream ioStream;
        /// <summary>
        /// Encoding for unicode (utf-16).  
        /// </summary>
        private UnicodeEncoding streamEncoding;
    }
}
