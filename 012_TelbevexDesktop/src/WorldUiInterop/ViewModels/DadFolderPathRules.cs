namespace Telbevex.Desktop.WorldUiInterop.ViewModels
{
    /// <summary>
    /// Which dad folder path an exported row carries: only a row that creates its dad object
    /// places it in a folder, so every other row sends an empty path and its object stays where it is.
    /// </summary>
    public static class DadFolderPathRules
    {
        /// <summary>The folder path for a creation row; empty otherwise (a null path reads as empty).</summary>
        public static string ForRow(string folderPath, bool doCreations) =>
            doCreations ? (folderPath ?? "").Trim() : "";
    }
}
