/*
 * Maps project documents from three stores (AE, Telbevex, DAD) to file paths under rootDir. It
 * serves their bytes from that folder when the file is already there, and otherwise fetches them
 * through a ToolDispatcher and writes them there. Each LoadFileContents_*_TryCache method first
 * builds the path with the matching GetFilename_* method, reads the local file on a hit, and on a
 * miss loads through a tool and calls WriteBlobFileToFileSystem; it can then open the file with
 * the shell. Attribute and DAD file lookups throw through EnsureOk on failure. AE and Telbevex
 * byte downloads return null instead, so nothing is written. Instances share only proj_id and
 * rootDir.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.External;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.DataLakeInterfaces
{
    /// <summary>
    /// Local cache of project documents under rootDir, named per store: "AE{proj_id}_{id} name.ext"
    /// for AE, "bm..." for Telbevex, and a path built by DadLocalFileRules for DAD.
    /// </summary>
    public class FileOperations
    {
        /// <summary>
        /// Part of every AE name and passed to DadLocalFileRules.LocalPath; Telbevex names do not
        /// use it.
        /// </summary>
        public int proj_id { get; set; }
        public string rootDir { get; set; } = string.Empty;

        public FileOperations(int proj_id, string rootDir)
        {
            this.proj_id = proj_id;
            this.rootDir = rootDir;
        }

        /// <summary>
        /// Finds a cached AE file knowing only its id. Directory.GetFiles returns paths prefixed
        /// with rootDir as given, so the Path.Combine prefix lines up. The match is case-sensitive.
        /// The trailing space in the prefix keeps id 12 from matching "AE5_123 x.pdf".
        /// </summary>
        public async Task<String> GetFilename_AE_UsingJustTheId(int bf_id)
        {
            string[] aeList = Directory.GetFiles(rootDir);
            List<string> files = aeList.ToList();

            // The prefix is the one GetFilename_AE writes: "AE{proj_id}_{id} ".
            List<string> fileMatches = files.Where(f => f.StartsWith(Path.Combine(rootDir, $"AE{proj_id}_{bf_id} "))).ToList();
            // Zero matches or several (for example the same id cached under two extensions) both
            // give null; only a single match is returned.
            if(fileMatches == null || fileMatches.Count() != 1)
            {
                return null;
            }

            return fileMatches.ToList()[0];
        }

        /// <summary>
        /// Builds a BlobFile from a local file alone, with no store call. Slot 1 gets the byte
        /// length, slot 2 the whole file name (still carrying the "AE{proj_id}_{id} " prefix), slot
        /// 3 the extension with its dot such as ".pdf", slot 4 false and slot 0 zero. A new
        /// BlobFile must already hold at least five SystemAtts entries, or the indexing throws.
        /// </summary>
        public async Task<BlobFile> GetBlobFile_AE_JustFromFilename(string quick_filename)
        {
            FileInfo fInfo = new FileInfo(quick_filename);

            BlobFile bf = new BlobFile
            {
                Contents = System.IO.File.ReadAllBytes(fInfo.FullName),
            };
            bf.SystemAtts[1].DataRec = new DataRec { v = fInfo.Length };
            bf.SystemAtts[0].DataRec = new DataRec { v = 0 };
            bf.SystemAtts[3].DataRec = new DataRec { v = fInfo.Extension };
            bf.SystemAtts[4].DataRec = new DataRec { v = false };
            bf.SystemAtts[2].DataRec = new DataRec { v = fInfo.Name };

            return bf;
        }


        /// <summary>
        /// Example: proj_id 5, id 12, original name "report" and extension "pdf" give
        /// "rootDir/AE5_12 report.pdf". The name "report.pdf" with extension ".pdf" is returned
        /// unchanged. This call can replace bf.SystemAtts, and the extension test lowercases both
        /// sides, so a locally known "PDF" still matches.
        /// </summary>
        public async Task<String> GetFilename_AE(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, BlobFile bf)
        {
            string fileExtension = bf.GetFileExtension();

            // The store is only asked for system attributes when no extension is known locally and
            // the file has an id; the fetched list replaces bf.SystemAtts entirely.
            if ((fileExtension == null || fileExtension.Length == 0) && bf.id > 0)
            {
                //just grab all system atts from AE
                bf.SystemAtts = await LoadAeSystemAttsAsync(tools, bf);

                // The fetched attributes may still carry no extension.
                fileExtension = bf.GetFileExtension()?.ToLower();
            }

            // A missing extension is empty here, which every name ends with, so nothing is
            // appended below.
            fileExtension = ToFileNamePart(fileExtension);

            string filename = Path.Combine(rootDir, $"AE{proj_id}_{bf.id} {ToFileNamePart(bf.GetOriginalName())}");

            if (filename.ToLower().EndsWith(fileExtension.ToLower()))
            {
                return filename;
            }

            //likely BlobFile atts were not set during upload to persist, or not set during processing
            //potentially could be .BM, so don't assume any extension here

            //if SystemAtt filename indicating an extension was set...
            if (fileExtension.Contains("."))
            {
                return filename + fileExtension;
            }

            //otherwise add the extension with a leading dot
            return filename + "." + fileExtension;
        }

        /// <summary>
        /// Telbevex names carry only the id. Extension ".bm" gives "bm_7.bm", "bm" gives "bm7.bm",
        /// and an empty extension gives "bm7.". The underscore appears only in the dotted case, so
        /// how the extension was stored changes the cache name.
        /// </summary>
        public async Task<String> GetFilename_Telbevex(BlobFile bf)
        {
            string fileExtension = ToFileNamePart(bf.GetFileExtension());

            if (fileExtension.Contains("."))
            {
                return Path.Combine(rootDir, $"bm_{bf.id}{fileExtension}");
            }

            return Path.Combine(rootDir, $"bm{bf.id}.{fileExtension}");
        }

        public async Task<String> GetFilename_DAD(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, XObj xo)
        {
            // Attributes are fetched only when none are loaded or the first has no DataRec. A
            // fetch replaces the whole list, and a null result becomes an empty list.
            if (xo.SystemAtts == null || xo.SystemAtts.Count == 0 || xo.SystemAtts[0].DataRec == null)
            {
                Telbevex.L4.Toolbox.Core.AEToolResult<List<DataAtt>> sysRes = await tools.Execute<
                    Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadSystemDataInput,
                    List<DataAtt>>(
                    new Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadSystemDataTool(),
                    new Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadSystemDataInput(xo.id));

                // Throws before the assignment below, so xo keeps its old attributes on failure.
                EnsureOk(sysRes, "DAD/Obj/SystemAtts");

                xo.SystemAtts = sysRes.Value ?? new List<DataAtt>();
            }

            string fileExtension = "";
            // The first attribute with id 2294 supplies the extension, lowercased. Without one the
            // extension stays empty.
            foreach (Telbevex.Base.Objects.DataAtt att in xo.SystemAtts)
            {
                if (att.id == 2294)
                {
                    fileExtension = att.DataRec?.vString()?.ToLower() ?? "";
                    break;
                }
            }

            fileExtension = ToFileNamePart(fileExtension);

            return Telbevex.Base.Objects.Dad.DadLocalFileRules.LocalPath(rootDir, proj_id, xo.id, xo.D, fileExtension);
        }

        public async Task<String> LoadFileContents_AE_TryCache(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, BlobFile bf, bool openFile)
        {
            // The name is computed first, possibly loading attributes, so lookups and writes use
            // the same path.
            string filename = await GetFilename_AE(tools, bf);

            // On a hit, bytes from disk replace whatever bf.Contents held.
            if (new FileInfo(filename).Exists)
            {
                bf.Contents = System.IO.File.ReadAllBytes(filename);
                if (openFile)
                {
                    OpenFileOnWindows(filename);
                }

                return filename;
            }

            // A download happens only when the caller supplied no bytes and the id is positive;
            // caller-supplied Contents are written to the cache as they are.
            if (bf.Contents == null && bf.id > 0)
            {
                bf.Contents = await LoadAeFileContentsAsync(tools, bf.id);
            }

            if (bf.Contents == null)
            {
                // The path is returned even when nothing could be loaded, so callers must check
                // bf.Contents or whether the file exists.
                return filename;
            }

            await WriteBlobFileToFileSystem(bf, filename);
            if (openFile)
            {
                // Opening errors after a fresh write are discarded so the path is still returned.
                // The cache-hit branch above lets them reach the caller.
                try { OpenFileOnWindows(filename); } catch (Exception ex) { }
            }

            return filename;
        }

        //fetch from DM
        public async Task LoadFileContents_Telbevex_TryCache(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, BlobFile bf, bool openFile)
        {
            // Unlike the AE path, a miss always downloads, overwrites any Contents the caller set,
            // and does not check the id. The result is left only in bf.Contents.
            string filename = await GetFilename_Telbevex(bf);

            FileInfo fi = new FileInfo(filename);
            if (fi.Exists)
            {
                bf.Contents = System.IO.File.ReadAllBytes(filename);
                if (openFile)
                {
                    OpenFileOnWindows(filename);
                }

                return;
            }

            bf.Contents = await LoadTelbevexFileContentsAsync(tools, bf.id);
            if (bf.Contents == null)
            {
                return;
            }

            await WriteBlobFileToFileSystem(bf, filename);
            if (openFile)
            {
                try { OpenFileOnWindows(filename); } catch (Exception ex) { }
            }
        }


        public async Task<BlobFile?> LoadFileContents_DAD_TryCache(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, XObj xo, bool openFile)
        {
            // Both branches call LoadDadFileViaTool, so even a cache hit makes a tool call. On a
            // hit it skips the binary and the bytes come from disk.
            string filename = await GetFilename_DAD(tools, xo);

            if (new FileInfo(filename).Exists)
            {
                BlobFile localBf = await LoadDadFileViaTool(tools, xo, includeBinary: false);
                localBf.Contents = System.IO.File.ReadAllBytes(filename);
                if (openFile)
                {
                    OpenFileOnWindows(filename);
                }

                return localBf;
            }

            BlobFile bf = await LoadDadFileViaTool(tools, xo, includeBinary: true);
            // If the returned file carries no Contents, nothing is written but bf is still
            // returned.
            await WriteBlobFileToFileSystem(bf, filename);
            if (openFile)
            {
                try { OpenFileOnWindows(filename); } catch (Exception ex) { }
            }

            return bf;
        }

        private static async Task<BlobFile> LoadDadFileViaTool(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, XObj xo, bool includeBinary)
        {
            Telbevex.L4.Toolbox.Core.AEToolResult<BlobFile> res = await tools.Execute<
                Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadXObjFileInput,
                BlobFile>(
                new Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadXObjFileTool(),
                new Telbevex.L4.Toolbox.Dad.Tools.Objects.LoadXObjFileInput(xo.id, includeBinary));

            EnsureOk(res, "DAD/Obj/File");

            // A successful result with a null Value yields a BlobFile carrying only the id, never
            // null.
            return res.Value ?? new BlobFile { id = xo.id };
        }

        private async Task WriteBlobFileToFileSystem(BlobFile bf, string filename)
        {
            if (bf.Contents == null) { return; }

            Telbevex.Base.Objects.Dad.DadLocalFileRules.EnsureFolder(filename);

            // A null flag counts as not compressed. Compressed contents are unpacked into the
            // target path, so a later cache hit reads the unpacked bytes into bf.Contents.
            if (bf.GetIsCompressed() == true)
            {
                Telbevex.Base.ZipHelpers.UnzipToFile(bf.Contents, filename);
            }
            else
            {
                System.IO.File.WriteAllBytes(filename, bf.Contents);
            }
        }

        /// <summary>
        /// With UseShellExecute the OS opens the document in its associated application.
        /// Process.Start throws if the file is missing or has no association.
        /// </summary>
        public void OpenFileOnWindows(String filename)
        {
            // go ahead and open that file on the HDD
            var process = new Process()
            {
                StartInfo = new ProcessStartInfo(filename) { UseShellExecute = true }
            };

            process.Start();
        }

        /// <summary>
        /// Each character found in GetInvalidFileNameChars, or any backslash, slash or colon,
        /// becomes '_' one for one, so the length is kept. For example "a/b:c" becomes "a_b_c", and
        /// null or empty gives "". The explicit characters matter where the platform list omits
        /// them. Dots are kept, so ".pdf" survives.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value)) { return ""; }

            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => (invalid.Contains(c) || c == '\\' || c == '/' || c == ':') ? '_' : c).ToArray());
        }

        /// <summary>
        /// The message is UserMessage if set, else the Callinfo text, else "{what} failed.".
        /// </summary>
        private static void EnsureOk<T>(Telbevex.L4.Toolbox.Core.AEToolResult<T> r, string what)
        {
            if (!r.Success)
            {
                throw new Exception(r.UserMessage ?? r.Callinfo?.ToString() ?? (what + " failed."));
            }
        }

        /// <summary>
        /// Asks AE for the system attributes of bf.id with bf.A cast to int. A null Value becomes
        /// an empty list, which GetFilename_AE then installs in bf.SystemAtts.
        /// </summary>
        private static async Task<List<Telbevex.Base.Objects.DataAtt>> LoadAeSystemAttsAsync(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, Telbevex.Base.Objects.BlobFile bf)
        {
            Telbevex.L4.Toolbox.Core.AEToolResult<List<Telbevex.Base.Objects.DataAtt>> res = await tools.Execute<
                Telbevex.L4.Toolbox.AE.Tools.Primitives.GetObjSystemAttsInput,
                List<Telbevex.Base.Objects.DataAtt>>(
                new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetObjSystemAttsTool(),
                new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetObjSystemAttsInput(bf.id, (int)bf.A, Telbevex.L4.Toolbox.Core.ToolDbTarget.AE));

            EnsureOk(res, "AE/Obj/SystemAtts");
            return res.Value ?? new List<Telbevex.Base.Objects.DataAtt>();
        }

        private static async Task<byte[]?> LoadAeFileContentsAsync(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, int blobFileObjId)
        {
            return await LoadFileContentsAsync(tools, blobFileObjId, Telbevex.L4.Toolbox.Core.ToolDbTarget.AE, "AE/File/Get");
        }

        private static async Task<byte[]?> LoadTelbevexFileContentsAsync(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, int blobFileObjId)
        {
            return await LoadFileContentsAsync(tools, blobFileObjId, Telbevex.L4.Toolbox.Core.ToolDbTarget.Telbevex, "Telbevex/File/Get");
        }

        /// <summary>
        /// Shared by the AE and Telbevex downloads, which differ only in target.
        /// </summary>
        private static async Task<byte[]?> LoadFileContentsAsync(Telbevex.L4.Toolbox.Core.ToolDispatcher tools, int blobFileObjId, Telbevex.L4.Toolbox.Core.ToolDbTarget target, string what)
        {
            try
            {
                Telbevex.L4.Toolbox.Core.AEToolResult<Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileOutput> res = await tools.Execute<
                    Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileInput,
                    Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileOutput>(
                    new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileTool(),
                    new Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileInput(blobFileObjId, target));

                // An unsuccessful result, a null value, or an exception from the call or the copy
                // all end as null, which callers treat as no contents.
                if (!res.Success || res.Value == null) { return null; }

                using Telbevex.L4.Toolbox.AE.Tools.Primitives.GetFileOutput output = res.Value;
                using MemoryStream ms = new MemoryStream();
                // The output and stream are disposed after the copy. ToArray returns a separate
                // array, so the bytes outlive both.
                await output.Content.CopyToAsync(ms);
                return ms.ToArray();
            }
            catch (Exception) { return null; }
        }

    }

}
