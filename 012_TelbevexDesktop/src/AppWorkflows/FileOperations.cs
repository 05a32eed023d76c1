/*
 * Gives the application layer one place to reach the data lake file operations. Each method builds
 * a new DataLakeInterfaces.FileOperations with a project id and the temporary documents folder,
 * then forwards the call, passing GeneralContext.Tools where the target needs it. Most methods
 * read GeneralContext.proj.id directly, so they need a project to be open. OpenFileOnWindows falls
 * back to 0 when no project is open, and LoadFileContents_Telbevex_TryCache always passes 0.
 * OpenFileButCheckIfItExistAndPromptUser picks one of three ways to open an attachment, depending
 * on where its file lies.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.DataLakeInterfaces;
using Telbevex.Desktop.ActivityDetails;
using Telbevex.Desktop.ToolHost.Files;
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Threading.Tasks;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// File access for the application layer.
    /// </summary>
    public static class FileOperations
    {
        public static async Task<string> GetFilename_AE_UsingJustTheId(int bf_id)
        {
            // If no project is open, proj is null and this line throws before any file work
            // starts.
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).GetFilename_AE_UsingJustTheId(bf_id);
        }

        public static async Task<Telbevex.Base.Objects.BlobFile> GetBlobFile_AE_JustFromFilename(string quick_filename)
        {
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).GetBlobFile_AE_JustFromFilename(quick_filename);
        }

        public static async Task<string> GetFilename_AE(BlobFile bf)
        {
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).GetFilename_AE(GeneralContext.Tools, bf);
        }

        public static async Task<string> GetFilename_Telbevex(BlobFile bf)
        {
            int proj_id = GeneralContext.proj.id; 
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).GetFilename_Telbevex(bf);
        }

        public static async Task<string> GetFilename_DAD(Telbevex.Base.External.XObj xo)
        {
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).GetFilename_DAD(GeneralContext.Tools, xo);
        }

        public static async Task<string> LoadFileContents_AE_TryCache(BlobFile bf, bool openFile)
        {
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).LoadFileContents_AE_TryCache(GeneralContext.Tools, bf, openFile);
        }

        public static async Task LoadFileContents_Telbevex_TryCache(BlobFile bf, bool openFile)
        {
            // The project id is always 0 here, whichever project is open, so this call does not
            // depend on GeneralContext.proj.
            int proj_id = 0;
            await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).LoadFileContents_Telbevex_TryCache(GeneralContext.Tools, bf, openFile);
        }

        public static async Task<BlobFile> LoadFileContents_DAD_TryCache(Telbevex.Base.External.XObj xo, bool openFile)
        {
            int proj_id = GeneralContext.proj.id;
            return await new Telbevex.DataLakeInterfaces.FileOperations(proj_id, App.MyDocumentsTemp()).LoadFileContents_DAD_TryCache(GeneralContext.Tools, xo, openFile);
        }

        /// <summary>
        /// Opens a file on windows.
        /// </summary>
        public static void OpenFileOnWindows(string filename)
        {
            // A missing project is turned into id 0, so a file can be opened even when no project
            // is loaded.
            new Telbevex.DataLakeInterfaces.FileOperations(GeneralContext.proj == null ? 0 : GeneralContext.proj.id, App.MyDocumentsTemp()).OpenFileOnWindows(filename);
        }

        public static async Task OpenFileButCheckIfItExistAndPromptUser(AttachmentFileObject selectedFile)
        {
            if (selectedFile != null)
            {
                // Attachments from the local file system are opened directly, with no cache check
                // or download.
                if (selectedFile is Desktop.GeneralControls.Attachments.AttachmentFileObject_FromFileSystem)
                {
                    await selectedFile.Open();
                }
                else
                {
                    // A fresh event aggregator is given to both the view model and, at Init, the
                    // window, so the two are linked only to each other.
                    var ea = new Prism.Events.EventAggregator();
                    var vm = new OpenFileOptions_VM(ea, selectedFile);
                    await vm.Init();

                    string filename = await selectedFile.GetFilename();
                    // There are three cases. A file that exists outside the cache folder is opened
                    // as it is. A file that exists inside the cache folder shows the options
                    // dialog. A missing file is deleted, downloaded again and opened.
                    var fileExists = System.IO.File.Exists(filename);
                    if (fileExists && !Telbevex.Base.Business.CachedFileRules.IsInsideCache(filename, App.MyDocumentsTemp()))
                    {
                        await vm.OpenExistingFile(); 
                    }
                    else if (fileExists)
                    {
                        OpenFileOptions w = new OpenFileOptions();
                        await w.Init(ea);
                        w.DataContext = vm;
                        w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                        // ShowDialog blocks until the user closes the options window, so the
                        // method completes only after that choice.
                        w.ShowDialog();
                    }
                    else
                    {
                        await vm.DeleteDownloadAndOpenFile();
                    }
                }
            }

        }

    }
}
