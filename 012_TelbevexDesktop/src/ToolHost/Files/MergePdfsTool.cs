using Telbevex.Base;
using Telbevex.Base.JsonMapping.PdfMerge;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop.PdfMerge;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ToolHost.Files
{
    /// <summary>
    /// The merge action describing the files to join into one PDF.
    /// </summary>
    public sealed record MergePdfsInput(PdfMergeAction PdfInfo);

    /// <summary>
    /// Merges the listed PDF files into one document on disk, off the UI thread.
    /// </summary>
    public sealed class MergePdfsTool : IAETool<MergePdfsInput, bool>
    {
        public string ToolId => "ae.files.merge-pdfs";
        public ToolKind Kind => ToolKind.Read;
        /// <summary>
        /// Read and idempotent on the runner's terms, although the tool writes the merged file to
        /// disk.
        /// </summary>
        public bool IsIdempotent => true;

        public string[] Tags => new[] { "wpf-only", "local-only" };

        public string BusyLabel(MergePdfsInput _) => "Merging PDFs...";

        public async Task<AEToolResult<bool>> ExecuteAsync(MergePdfsInput input, ToolContext ctx, CancellationToken ct)
        {
            var info = input.PdfInfo;

            // File names are made relative to the working directory before merging.
            if (info.InputFileList != null)
            {
                foreach (var file in info.InputFileList)
                    file.Filename = file.Filename.Replace(info.WorkingDirectory + "\\", "");
            }

            // The token only stops the merge before it starts; once running, it finishes.
            await Task.Run(() => PdfMergeUtility.MergePdfs(info), ct);

            var callInfo = new TrafficRouterCallInfo(ToolId);
            // Always returns true; a failed merge reaches the caller as an exception from
            // MergePdfs.
            return AEToolResult<bool>.Ok(true, callInfo);
        }
    }
}
