/*
 * Appends text lines to a single named file. Each write opens, writes and closes the file, and an
 * optional timestamp is placed before the message. File errors during a write are swallowed, so
 * logging can never make the caller fail.
 */
using System;
using System.IO;

namespace Telbevex.Ext.ADO.Connectivity
{
    public class Log
    {
        public bool IncludeDateAndTime { get; set; }

        public string Filename { get;  }

        /// <summary>
        /// An empty or null filename is rejected here, so Write always has a path to use.
        /// </summary>
        public Log(string filename)
        {
            if ((filename == null) || (filename.Length == 0))
            {
                throw new ArgumentException(@"Filename must be supplied.");
            }

            Filename = filename;
        }

        /// <summary>
        /// Passes the instance's IncludeDateAndTime, which defaults to false, in place of the
        /// static method's default of true.
        /// </summary>
        public void Write(string message, bool append = true, bool appendAsLine = true)
        {
            WriteUnsafe(Filename, message, append, IncludeDateAndTime, appendAsLine);
        }

        /// <summary>
        /// With append false, the file is overwritten. A new StreamWriter is created for every
        /// call, and the finally block closes it even after a failure.
        /// </summary>
        public static void WriteUnsafe(string filename, string message, bool append = true, bool includeDataAndTime = true, bool appendAsLine = true)
        {
            if ((filename == null) || (filename.Length == 0))
            {
                throw new ArgumentException(@"Filename must be supplied.");
            }

            StreamWriter sw = null;

            var s = "";
            try
            {
                sw = new StreamWriter(filename, append);

                // A null or empty message still writes an empty string, which becomes a blank line
                // when appendAsLine is true. The timestamp is added only when there is a message.
                if ((message != null) && (message.Length > 0))
                {
                    if (includeDataAndTime)
                    {
                        s = "/* " + DateTime.Now + " */";
                    }
                    s += message;
                }

                if (appendAsLine)
                {
                    sw.WriteLine(s);
                }
                else
                {
                    sw.Write(s);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                sw?.Close();
            }
        }
    }
}
