/*
 * Covers the local file cache in FileOperations and the export of an activity into the world
 * import table. Files are fetched through an AeHarness dispatcher and written under a root folder
 * with a name built from the project, the blob id, the original name and the extension. Later
 * loads are served from that file without another request. The export writes a row, processes the
 * import to get the world object, and links the activity to it. Attachments are exported one by
 * one, with failures collected. Attribute rows are split into chunks of 100.
 */
using System.Text;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.DataLakeInterfaces;
using Telbevex.Tests.AeTools;
using Xunit;

namespace Telbevex.Tests.UICore;

/// <summary>020: the local file cache and the export of an activity into the world import table.</summary>
public class DataLakeTests
{
    /// <summary>
    /// An uncompressed blob named report with a pdf extension, so the cached bytes match what the
    /// store served.
    /// </summary>
    static BlobFile Blob(int id) => new() { id = id, OriginalName = "report", FileExtension = "pdf", IsCompressed = false };

    [Fact]
    public async Task Ae_file_is_downloaded_once_into_the_cache_and_found_again_by_its_id()
    {
        using var h = new AeHarness();
        h.Api.Reply("api/AEFile/Get", 200, "PDF-BYTES");
        string dir = Directory.CreateTempSubdirectory("datalake").FullName;
        // The 7 appears in cached names as the "AE7_" prefix.
        var ops = new FileOperations(7, dir);

        string written = await ops.LoadFileContents_AE_TryCache(h.Dispatcher, Blob(12), openFile: false);
        var again = Blob(12);
        // A fresh BlobFile with the same id is filled from the cache; only one request reaches the
        // store.
        string cached = await ops.LoadFileContents_AE_TryCache(h.Dispatcher, again, openFile: false);

        // Name layout: "AE" + 7 + "_" + 12 + " " + report + "." + pdf.
        Assert.Equal(Path.Combine(dir, "AE7_12 report.pdf"), written);
        Assert.Equal((written, "PDF-BYTES"), (cached, Encoding.UTF8.GetString(again.Contents)));
        Assert.Single(h.Requests, r => r.Path == "/api/AEFile/Get");
        Assert.Equal(written, await ops.GetFilename_AE_UsingJustTheId(12));
        // Id 1 has no cached file, so the lookup gives null.
        Assert.Null(await ops.GetFilename_AE_UsingJustTheId(1));
    }

    [Fact]
    public async Task A_file_with_no_extension_is_cached_under_its_name_alone_and_opened_again_from_the_cache()
    {
        using var h = new AeHarness();
        // the store's system attributes name the file but carry no extension either
        h.Answer("Data/GetSystemAtts", "[{},{},{\"dataRec\":{\"value\":{\"raw\":\"report\"}}},{},{}]");
        h.Api.Reply("api/AEFile/Get", 200, "AE-BYTES");
        h.Api.Reply("api/TelbevexFile/Get", 200, "BM-BYTES");
        var ops = new FileOperations(7, Directory.CreateTempSubdirectory("datalake").FullName);

        string written = await ops.LoadFileContents_AE_TryCache(h.Dispatcher, new BlobFile { id = 12 }, openFile: false);
        // The BlobFile is rebuilt from the cached file name, and loading it again is served from
        // the cache.
        var reopened = await ops.GetBlobFile_AE_JustFromFilename(await ops.GetFilename_AE_UsingJustTheId(12));
        await ops.LoadFileContents_AE_TryCache(h.Dispatcher, reopened, openFile: false);
        // The master-store file with the same id is cached apart from the AE file; its second load
        // is served from the cache, so one request is made and its bytes differ.
        await ops.LoadFileContents_Telbevex_TryCache(h.Dispatcher, new BlobFile { id = 12 }, openFile: false);
        var again = new BlobFile { id = 12 };
        await ops.LoadFileContents_Telbevex_TryCache(h.Dispatcher, again, openFile: false);

        Assert.Equal((Path.Combine(ops.rootDir, "AE7_12 report"), "AE-BYTES"), (written, Encoding.UTF8.GetString(reopened.Contents)));
        Assert.Equal("BM-BYTES", Encoding.UTF8.GetString(again.Contents));
        Assert.Single(h.Requests, r => r.Path == "/api/TelbevexFile/Get");
    }

    [Fact]
    public async Task Export_creates_the_world_object_and_links_the_activity_to_it()
    {
        using var h = new AeHarness();
        h.Answer("Write/Row", "501");
        // Processing the import maps row 501 to world object 88.
        h.Answer("Write/ProcessImport", "[{\"item1\":501,\"item2\":88,\"item3\":\"Created P-101\"}]");
        h.Answer("PrimitivesRel/Create", "60");
        var export = new dad_api_export_row_item { activity = new ActivityInstance { id = 42 }, DoCreations = true, match_new_tag_value = "P-101", proj_id = 7, user_id = 5 };

        await export.DoApiExport_InsertIntoApiTableAsync(h.Dispatcher, true, new XObj { D = "Pumps" }, "Site/A", "Pump");

        Assert.Equal((88, "Activity successfully linked to DAD object."), (export.xo_id, export.Results));
        // The written row id is passed to the import.
        Assert.Contains("501", h.Only("Write/ProcessImport").RawQuery);
        var link = h.Only("PrimitivesRel/Create").Body;
        Assert.Contains("\"parentId\":42", link);
        Assert.Contains("\"relTypeB\":88", link);
        // The link's parent is activity 42 and its relTypeB is the new world object 88.
        Assert.Contains("\"relTypeId\":37", link);
    }

    [Fact]
    public async Task An_attachment_that_cannot_be_read_is_reported_and_the_next_one_still_exports()
    {
        using var h = new AeHarness();
        h.Answer("Write/AddRefFileBinary", "0");
        h.Answer("Write/File", "301");
        string dir = Directory.CreateTempSubdirectory("datalake").FullName;
        // 12 is in the cache; 13 is not, and the store has no answer for it
        File.WriteAllText(Path.Combine(dir, "AE7_12 report.pdf"), "PDF-BYTES");
        var ude = new UserDrivenEvent { Files = new List<BlobFile> { Blob(13), Blob(12) } };
        var export = new dad_api_export_row_item { activity = new ActivityInstance { id = 42, UserDrivenEvents = new List<UserDrivenEvent> { ude } }, proj_id = 7, xo_id = 88, rootDir = dir };

        await export.DoApiExport_AddAttachmentsAsync(h.Dispatcher);

        // The storing call is the one with checkOnly=0; it links file 12 to binary 301 returned by
        // Write/File.
        var stored = Assert.Single(h.Requests, r => r.Path == "/api/Write/AddRefFileBinary" && r.Query["checkOnly"] == "0");
        Assert.Equal(("12", "301"), (stored.Query["fileId"], stored.Query["binaryId"]));
        // Attachment 13 could not be read, so it is named in Errors and 12 is still exported.
        Assert.Contains("Attachment 13", export.Errors);
    }

    [Fact]
    public void Export_rows_carry_at_most_100_attributes_each()
    {
        // 250 attributes with ids 1 to 250.
        var atts = Enumerable.Range(1, 250).Select(i => new Tuple2_IntString(i, "v" + i)).ToList();

        var rows = dad_api_export_row_item.GetBaseDataExportRows(7, 5, 42, atts, "P-101", "", "", "Pumps", "Site", "Pump");

        // Chunks of 100 give 100, 100 and 50, and the third row starts at id 201.
        Assert.Equal(new[] { 100, 100, 50 }, rows.Select(r => r.columns_for_insert));
        Assert.StartsWith("id:201", rows[2].column_values);
        // An empty attribute list makes no rows.
        Assert.Empty(dad_api_export_row_item.GetBaseDataExportRows(7, 5, 42, new(), "", "", "", "", "", ""));
    }
}
