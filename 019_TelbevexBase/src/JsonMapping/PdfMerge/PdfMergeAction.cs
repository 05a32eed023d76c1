/*
 * Describes one PDF merge job as a JSON-mappable object and round-trips it through a file with
 * Newtonsoft.Json. SerializeToPath writes the whole object, and DeserializeFromPath reads one
 * back.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Telbevex.Base.JsonMapping.PdfMerge;

public class PdfMergeAction
{
    public bool CreateThumbnail { get; set; }
    public string OriginalFilename { get; set; }
    public string FinalFileName { get; set; }
    public List<PdfMergeFile> LeadingFileList { get; set; }
    public List<PdfMergeFile> InputFileList { get; set; }
    public bool RotateLandscapeImages { get; set; }
    public string ShortFilenameNoExtension { get; set; }
    public string WorkingDirectory { get; set; }

    public void SerializeToPath(string path)
    {
        // Null properties, such as an unset list or filename, are left out of the file rather than
        // written as null.
        var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };
        // StreamWriter creates or overwrites the file. The using blocks dispose both writers, so
        // the JSON is flushed before the method returns.
        using (var sw = new StreamWriter(path))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            serializer.Serialize(writer, this);
        }
    }

    public static PdfMergeAction DeserializeFromPath(string path)
    {
        var serializer = new JsonSerializer();
        using (var sr = new StreamReader(path))
        using (var reader = new JsonTextReader(sr))
        {
            return serializer.Deserialize<PdfMergeAction>(reader);
        }
    }
}
