using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The rules for when an attached file cannot be read: what went wrong, and the
    /// messages a screen shows for it, worded the same way everywhere.
    /// </summary>
    public static class AttachmentReadRules
    {
        /// <summary>What is wrong with a file that could not be read.</summary>
        public enum Problem
        {
            InUse,
            Missing,
            NoPermission,
            Other,
        }

        /// <summary>One file, and what is wrong with it.</summary>
        public sealed record Failure(string FileName, Problem Problem);

        /// <summary>
        /// Sorts the exception raised while reading a file into a <see cref="Problem"/>.
        /// A missing file or folder is checked before other I/O errors, which are
        /// taken to mean the file is held open elsewhere.
        /// </summary>
        public static Problem Classify(Exception ex)
        {
            // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
            // they must be matched before the IOException case or every missing file would be
            // reported as in use.
            switch (ex)
            {
                case FileNotFoundException:
                case DirectoryNotFoundException:
                    return Problem.Missing;
                // UnauthorizedAccessException is not an IOException, so its place in the order
                // does not matter; anything outside these types falls to Other.
                case UnauthorizedAccessException:
                    return Problem.NoPermission;
                case IOException:
                    return Problem.InUse;
                default:
                    return Problem.Other;
            }
        }

        /// <summary>The words that follow a file's name when it could not be read.</summary>
        public static string Reason(Problem problem) {
            // Each sentence is written to follow the file name directly, as Lines does: "•
            // report.pdf is no longer there. ..."
            switch (problem)
            {
                case Problem.InUse: return "is open in another program. Close it there.";
                case Problem.Missing: return "is no longer there. It may have been moved, renamed or deleted.";
                case Problem.NoPermission: return "cannot be read with your Windows account.";
                default: return "could not be read.";
            }
        }

        /// <summary>
        /// The name is quoted only when there is one file; with several, the count heads the
        /// message and the names follow one per line.
        /// </summary>
        static string Heading(IReadOnlyList<Failure> failures)
            => failures.Count == 1
                ? "\"" + failures[0].FileName + "\" could not be attached."
                : $"{failures.Count} files could not be attached.";

        static string Lines(IReadOnlyList<Failure> failures)
            => string.Join("\n", failures.Select(f => "• " + f.FileName + " " + Reason(f.Problem)));

        /// <summary>
        /// Save was pressed and a file could not be read, so nothing is saved; the
        /// message says so and names each file.
        /// </summary>
        public static string SaveStoppedMessage(IReadOnlyList<Failure> failures)
        {
            // An empty string means there is nothing to show, so a caller can skip the message box
            // when it gets one.
            if (failures == null || failures.Count == 0) return "";
            return Heading(failures) + "\n\n" + Lines(failures)
                + "\n\nNothing has been saved. Your comments and files are still here: fix the file"
                + (failures.Count == 1 ? "" : "s") + " and save again.";
        }

        /// <summary>
        /// An attach or drop read some of the files and not others. Those are kept in
        /// the list, the rest are named.
        /// </summary>
        public static string SkippedMessage(IReadOnlyList<Failure> failures)
        {
            // The ending says "it" or "them" and "file" or "files" to match the count, so one
            // failure reads "Fix the file and add it again."
            if (failures == null || failures.Count == 0) return "";
            return Heading(failures) + "\n\n" + Lines(failures)
                + "\n\nThe other files were added. Fix the file"
                + (failures.Count == 1 ? "" : "s") + " and add " + (failures.Count == 1 ? "it" : "them") + " again.";
        }
    }
}
