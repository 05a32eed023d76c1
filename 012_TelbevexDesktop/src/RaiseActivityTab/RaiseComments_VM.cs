/*
 * View model for a comments box plus attached files; GetResults packages both into a
 * CommentsAndFiles_Results and Reset empties them. Files is not created here and stays null until
 * assigned from outside.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.WpfInterop;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls;

namespace Telbevex.Desktop.RaiseActivityTab
{
    public class RaiseComments_VM : Base_VM
    {
        private string _comments = "";
        /// <summary>
        /// Null is stored as an empty string, so Comments is never null.
        /// </summary>
        public string Comments { get => _comments; set { _comments = value ?? ""; RaisePropertyChanged(nameof(Comments)); } }

        public ObservableCollection<AttachmentFileObject> Files { get; set; }

        public CommentsAndFiles_Results GetResults()
        {
            CommentsAndFiles_Results result = new CommentsAndFiles_Results();
            result.Comments = Comments;

            if (Files != null)
            {
                List<FileAddition> fileAdditions = AttachAFileToSomething.GetFileAdditions_ForChangeSet(Files);
                // A null from the helper makes the whole result null, so callers must treat null
                // as a failed collection rather than as no files.
                if (fileAdditions == null)
                    return null;
                result.FileAdditions.AddRange(fileAdditions);
            }

            return result;
        }

        public void Reset()
        {
            Comments = "";
            Files?.Clear();
        }
    }
}
