using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings
{
    /// <summary>
    /// One folder of the activity scope: the pivot node itself, shown under its
    /// own name with its line of ancestors for context, and a Remove button.
    /// </summary>
    public class ScopeFolderItem_VM : Base_VM
    {
        public PivotNode_VM Node { get; }

        /// <summary>The folder's own name.</summary>
        public string Name { get; }

        /// <summary>The folders above it, joined "Root › Sub ›", empty at the top.</summary>
        public string Path { get; }

        public ICommand RemoveCommand { get; }

        public ScopeFolderItem_VM(PivotNode_VM node, System.Action<ScopeFolderItem_VM> remove)
        {
            Node = node;
            Name = node.Description;

            var above = new List<string>();
            // The loop walks up through parents while they are PivotNode_VM. The ancestors are
            // inserted at the front, so the path reads from the root down. For example, a folder
            // under Root then Sub gets the path "Root › Sub ›".
            for (var parent = node.ParentNode as PivotNode_VM; parent != null; parent = parent.ParentNode as PivotNode_VM)
                above.Insert(0, parent.Description);
            Path = above.Count == 0 ? "" : string.Join(" › ", above) + " ›";

            // The removal is handed back to the owner's delegate, which removes this item from its
            // list and records the change.
            RemoveCommand = new CommandHandler(() => remove(this), () => true);
        }
    }
}
