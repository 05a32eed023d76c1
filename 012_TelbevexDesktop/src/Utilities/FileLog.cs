using System;
using System.IO;

namespace Telbevex.Desktop.Utilities {

  /// <summary>
  /// Simple text-file logger.
  /// Write() does not throw; logging failures are swallowed so the call site is never affected.
  /// </summary>
  public sealed class FileLog {

    public string Filename          { get; }
    public bool   IncludeDateAndTime { get; set; }

    public FileLog(string filename) {
      if (string.IsNullOrEmpty(filename))
        throw new ArgumentException("Filename must be supplied.");
      Filename = filename;
    }

    /// <summary>
    /// Appends (or overwrites) the log file with an optional prefixed message.
    /// </summary>
    public void Write(string message, bool append = true, bool appendAsLine = true) {
      try {
        // append false truncates the file; the writer is disposed per call, so nothing stays open
        // between writes.
        using (StreamWriter writer = new StreamWriter(Filename, append)) {
          string msg = "";
          // A null or empty message writes an empty string, or a bare line break when appendAsLine
          // is set, with no timestamp.
          if (!string.IsNullOrEmpty(message)) {
            if (IncludeDateAndTime)
              msg = "/* " + DateTime.Now.ToString() + " */";
            msg += message;
          }

          if (appendAsLine)
            writer.WriteLine(msg);
          else
            writer.Write(msg);
        }
      }
      catch (Exception) {
        // Logging is best-effort; suppress any I/O or access exception.
      }
    }
  }

}
