/*
 * Merges PDF files by passing a PdfMergeAction to MergePdfsTool, silently and with no busy host.
 * The second overload builds that action from a directory and a list of file paths.
 */
using Telbevex.Base.JsonMapping;
using Telbevex.Base.JsonMapping.PdfMerge;
using Telbevex.Desktop.ToolHost.Files;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Workflow for merging PDF files, run through a tool.
    /// </summary>
    public static class MergePdfs
    {
        public static async Task Go(PdfMergeAction pdf_info)
        {
            // The tool result is not inspected, so a failed merge is not reported from here.
            await GeneralContext.Tools.Execute(new MergePdfsTool(), new MergePdfsInput(pdf_info), busy: null, silent: true);
        }

        public static async Task Go(string dir, List<string> listOfFilenamesForPdfMerging, string shortFilenameNoExtension, bool openFile)
        {
            PdfMergeAction pdf_info = new PdfMergeAction();
            // For example, "report" gives "report.pdf" as the original name and "report_final.pdf"
            // as the final name.
            pdf_info.OriginalFilename = shortFilenameNoExtension + ".pdf";
            pdf_info.FinalFileName = $"{shortFilenameNoExtension}_final.pdf";
            pdf_info.WorkingDirectory = dir;
            pdf_info.ShortFilenameNoExtension = shortFilenameNoExtension;
            pdf_info.InputFileList = new List<PdfMergeFile>();
            foreach (var file in listOfFilenamesForPdfMerging)
                pdf_info.InputFileList.Add(new PdfMergeFile(){Filename = file.Replace(dir + "\\", "")});
            await Go(pdf_info);
        }
    }
}
