using System;
using System.IO;
using Telbevex.Base;
using Telbevex.Base.ViewModels.ProjectSelection;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// Remembers the project, team and client last opened, as the <c>ProjectID|TeamID|ClientID</c>
    /// string of <see cref="LastSelection"/>, in the file <c>Telbevex.LastProject</c> under the
    /// app's root folder.
    /// </summary>
    public static class ProjectSelectionMemory
    {
        const string FileName = "Telbevex.LastProject";

        static string FilePath => Path.Combine(AppPaths.MyDocumentsRoot(), FileName);

        public static void Save(int projectId, int teamId, int clientId)
        {
            // Team ids below 0 (Project Control) are stored as 0, as the selection rules compare them.
            try { File.WriteAllText(FilePath, new LastSelection(projectId, Math.Max(teamId, 0), clientId).Format()); }
            catch (Exception) { }
        }

        /// <summary>The last selection, or <see cref="LastSelection.None"/> when none is stored or it can't be read.</summary>
        public static LastSelection Read()
        {
            try { return File.Exists(FilePath) ? LastSelection.Parse(File.ReadAllText(FilePath)) : LastSelection.None; }
            catch (Exception) { return LastSelection.None; }
        }
    }
}
