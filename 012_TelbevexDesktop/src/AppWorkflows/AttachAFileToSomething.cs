using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.WpfInterop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Workflows for picking files from disk and reading them into change-set file additions, with
    /// all read failures reported in one notice.
    /// </summary>
    public static class AttachAFileToSomething
    {
        private const string MessageTitle = "Attach Files";

        public static List<AttachmentFileObject_FromFileSystem> AskForFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            var result = dialog.ShowDialog();
            // A cancelled or closed dialog gives null, not an empty list, so callers can tell "no
            // choice" from "nothing chosen".
            if (result != true)
                return null;
            var returnThis = new List<AttachmentFileObject_FromFileSystem>();
            foreach (var filename in dialog.FileNames)
            {
                var short_filename = Path.GetFileName(filename);
                // Keeps the full path for reading later and the bare file name for display.
                var addMe = new AttachmentFileObject_FromFileSystem(filename, short_filename);
                returnThis.Add(addMe);
            }
            return returnThis;
        }

        /// <summary>
        /// Build the change set's file additions: one <see cref="FileAddition"/>
        /// per attachment from the file system that reads.
        /// <para>
        /// Tries every file and reports all of the ones that did not read,
        /// instead of stopping at the first. If any failed, nothing is returned.
        /// </para>
        /// </summary>
        public static List<FileAddition> GetFileAdditions_ForChangeSet(ObservableCollection<AttachmentFileObject> files)
        {
            List<FileAddition> returnThis = new List<FileAddition>();
            if (files == null)
            {
                // A null collection is treated as "no attachments" and gives an empty list, which
                // is different from the null returned on failure.
                return returnThis;
            }

            List<AttachmentReadRules.Failure> failures = new List<AttachmentReadRules.Failure>();
            foreach (var file in files)
            {
                // Only attachments coming from the file system are read; others already exist
                // elsewhere and are skipped without counting as failures.
                if (file is not AttachmentFileObject_FromFileSystem fileSystem)
                {
                    continue;
                }
                var changeSetFile = TryRead(fileSystem, failures);
                if (changeSetFile != null)
                {
                    returnThis.Add(changeSetFile);
                }
            }

            if (failures.Count > 0)
            {
                // Say what the whole batch did, not what the first file did.
                ShowNotice(AttachmentReadRules.SaveStoppedMessage(failures));
                // Null, not a partial list, so the caller cannot save a change set that silently
                // drops the files that failed.
                return null;
            }
            return returnThis;
        }

        /// <summary>
        /// Read every file there is, and leave out the ones that cannot be
        /// read - but report every one that gets left out.
        /// <para>
        /// Returned WITH the file, so the caller knows which one each
        /// addition belongs to.
        /// </para>
        /// </summary>
        public static List<(AttachmentFileObject_FromFileSystem file, FileAddition addition)> GetFileAdditions_SkipUnreadable(
            IEnumerable<AttachmentFileObject_FromFileSystem> files)
        {
            var returnThis = new List<(AttachmentFileObject_FromFileSystem, FileAddition)>();
            if (files == null)
            {
                return returnThis;
            }

            List<AttachmentReadRules.Failure> failures = new List<AttachmentReadRules.Failure>();
            foreach (var file in files)
            {
                var changeSetFile = TryRead(file, failures);
                if (changeSetFile != null)
                {
                    returnThis.Add((file, changeSetFile));
                }
            }

            if (failures.Count > 0)
            {
                // Unlike the change-set path, the readable files are still returned; the notice
                // only lists what was dropped.
                ShowNotice(AttachmentReadRules.SkippedMessage(failures));
            }
            return returnThis;
        }

        /// <summary>
        /// Returns null on any exception and appends the failure, so one bad file never stops the
        /// loop over the rest.
        /// </summary>
        private static FileAddition TryRead(AttachmentFileObject_FromFileSystem file, List<AttachmentReadRules.Failure> failures)
        {
            try
            {
                var changeSetFile = new FileAddition();
                changeSetFile.LoadFromFilename(file.filenameLong);
                return changeSetFile;
            }
            catch (Exception ex)
            {
                // Falls back to the file name from the path when there is no usable display name,
                // so every failure has a name in the message.
                string name = string.IsNullOrWhiteSpace(file.DisplayName)
                                  ? Path.GetFileName(file.filenameLong)
                                  : file.DisplayName;
                failures.Add(new AttachmentReadRules.Failure(name, AttachmentReadRules.Classify(ex)));
                return null;
            }
        }

        private static void ShowNotice(string text)
        {
            // Callers may run on a worker thread; the notice window must be created on the UI
            // dispatcher.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Desktop.ProjectControl.Attributes.AttributeSetMessageWindow.Notice(MessageTitle, text);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Desktop.ProjectControl.Attributes.AttributeSetMessageWindow.Notice(MessageTitle, text);
                });
            }
        }
    }
}
