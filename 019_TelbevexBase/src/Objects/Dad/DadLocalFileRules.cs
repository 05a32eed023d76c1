using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telbevex.Base.External;

namespace Telbevex.Base.Objects.Dad
{
    /// <summary>
    /// Where a world (dad) document is kept on this computer, and which document a saved layout
    /// opens.
    /// </summary>
    public static class DadLocalFileRules
    {
        /// <summary>
        /// "DAD{projId}_{id} {name}.{ext}" under root, named like the AE cache. The name's
        /// separators and invalid characters become "_", and an extension the name already ends
        /// with is not added twice.
        /// </summary>
        public static string LocalPath(string root, int projId, int id, string D, string ext)
        {
            string dotted = WithLeadingDot(ext);
            string name = $"DAD{projId}_{id} {SafeName(D)}";
            if (dotted.Length > 0 && !name.EndsWith(dotted, System.StringComparison.OrdinalIgnoreCase))
                name += dotted;
            return Path.Combine(root ?? string.Empty, name);
        }

        /// <summary>Creates the folder that will hold the file, if it has one.</summary>
        public static void EnsureFolder(string file)
        {
            string folder = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        }

        /// <summary>"pdf" and ".pdf" both give ".pdf"; null or blank gives "".</summary>
        public static string WithLeadingDot(string ext)
        {
            if (string.IsNullOrWhiteSpace(ext)) return string.Empty;
            ext = ext.Trim();
            return ext.StartsWith(".") ? ext : "." + ext;
        }

        /// <summary>
        /// Deletes the local copy so the next open downloads it again. A file held open by another
        /// program throws IOException or UnauthorizedAccessException.
        /// </summary>
        public static void ClearForDownload(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path);
        }

        /// <summary>The document a saved layout opens: its first reference file, or null.</summary>
        public static XObj SavedLayoutDocument(List<XObj> refFiles)
        {
            return refFiles?.FirstOrDefault(f => f != null);
        }

        /// <summary>
        /// The layout's name with the document's extension, e.g. "Level 2" and "drw-0041.pdf"
        /// give "Level 2.pdf". A blank layout name keeps the document's own name.
        /// </summary>
        public static string SavedLayoutDocumentName(string objD, string refD)
        {
            if (string.IsNullOrWhiteSpace(objD)) return refD;
            string ext = Path.GetExtension(refD ?? string.Empty);
            return ext.Length == 0 || objD.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase) ? objD : objD + ext;
        }

        private static string SafeName(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) || c == '\\' || c == '/' || c == ':' ? '_' : c).ToArray());
        }
    }
}
