/*
 * Collects a free-text comment and a set of attached files for a change set. Init resets the
 * attachment control without an object and focuses the comment box. SeedAttachments adds existing
 * files to the same _files list that GetForChangeSet later reads. GetForChangeSet packages the
 * comment and the file additions together. Any change in the attachments returns focus to the
 * comment box.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls.Attachments;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for CommentsAndAttachments.xaml
    /// </summary>
    public partial class CommentsAndAttachments : UserControl
    {
        public CommentsAndAttachments()
        {
            InitializeComponent();
            this.attachments.SomethingChangedEvent += OnAttachments_SomethingChangedEvent;
        }

        public void Init()
        {

            this.attachments.Init_NoObj(false);
            this.txtComments.Focus();
        }

        public CommentsAndFiles_Results GetForChangeSet()
        {
            var fileAdditions = AttachAFileToSomething.GetFileAdditions_ForChangeSet(this.attachments._files);
            // A null result from the file step drops the whole result, comment included, so
            // callers must treat null as "nothing to submit".
            if (fileAdditions == null) return null;
            var results = new CommentsAndFiles_Results { Comments = this.txtComments.Text};
            results.FileAdditions.AddRange(fileAdditions);
            return results;
        }

        /// <summary>
        /// Seeds the control's working file list from a list of on-disk paths.
        /// Blank paths and paths that don't exist are skipped silently.
        /// </summary>
        public void SeedAttachments(System.Collections.Generic.IEnumerable<string> fullPaths)
        {
            if (fullPaths == null || this.attachments._files == null) return;
            foreach (var path in fullPaths)
            {
                if (string.IsNullOrWhiteSpace(path)) continue;
                if (!System.IO.File.Exists(path)) continue;
                // The display name is the file name part of the path, so "C:\docs\a.txt" becomes
                // "a.txt".
                this.attachments._files.Add(new AttachmentFileObject_FromFileSystem(path, System.IO.Path.GetFileName(path)));
            }
        }

        private void OnAttachments_SomethingChangedEvent(object sender, System.EventArgs e) => this.txtComments.Focus();
    }

    public class CommentsAndFiles_Results
    {
        public string Comments { get; set; }
        /// <summary>
        /// Starts as an empty list so AddRange in GetForChangeSet can append to it directly.
        /// </summary>
        public List<Telbevex.Base.Business.FileAddition> FileAdditions { get; set; } = new List<Base.Business.FileAddition>();
    }
}
