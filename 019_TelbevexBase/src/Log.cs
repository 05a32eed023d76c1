/*
 * Appends or overwrites text in a file. An instance fixes the file name, rejecting a null or empty
 * name at construction, and forwards each Write to the static WriteUnsafe with its own
 * IncludeDateAndTime setting. WriteUnsafe opens the file, optionally prefixes a timestamp, writes
 * the message and ignores any failure, closing the writer in every case.
 */
namespace Telbevex.Base;

public class Log(string filename)
{
    public string Filename { get; } = filename is {Length: > 0} ? filename : throw new ArgumentException("Filename must be supplied.");

    public bool IncludeDateAndTime { get; set; }

    public void Write(string? message, bool append = true, bool appendAsLine = true)
    {
        WriteUnsafe(Filename, message, append, IncludeDateAndTime, appendAsLine);
    }

    public static void WriteUnsafe(string filename, string? message, bool append = true, bool includeDataAndTime = true, bool appendAsLine = true)
    {
        if (filename is not { Length: > 0 })
            throw new ArgumentException("Filename must be supplied.");

        StreamWriter? sw = null;
        var line = "";

        try
        {
            sw = new StreamWriter(filename, append);

            if (message is { Length: > 0 })
            {
                if (includeDataAndTime)
                    line = $"/* {DateTime.Now} */";

                line += message;
            }

            if (appendAsLine)
                sw.WriteLine(line);
            else
                sw.Write(line);
        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            sw?.Close();
        }
    }
}
