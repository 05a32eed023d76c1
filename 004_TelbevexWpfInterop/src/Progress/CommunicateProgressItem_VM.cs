/*
 * Holds one node of a progress tree: a title, four severity lists of messages, and child nodes
 * created on demand. AddSubItem derives each child's depth and font size from its parent. Clear
 * empties the children and all messages but keeps the node's own title, level and font size.
 */
using System.Collections.ObjectModel;

namespace Telbevex.WpfInterop.Progress;

public class CommunicateProgressItem_VM : Base_VM
{
    public int Level { get; set; }
    public ObservableCollection<CommunicateProgressItem_VM>? SubItems { get; private set; }

    public string? TitleExplainer { get; set; }
    public int FontSize { get; set; } = 16; 
    
    public ObservableCollection<string> ErrorMessages { get; set; } = new ObservableCollection<string>();
    public ObservableCollection<string> InfoMessages { get; set; } = new ObservableCollection<string>();
    public ObservableCollection<string> WarningMessages { get; set; } = new ObservableCollection<string>();
    public ObservableCollection<string> SuccessMessages { get; set; } = new ObservableCollection<string>();

    public CommunicateProgressItem_VM(string title)
    {
        Title = title;
    }

    public void AddSubItem(CommunicateProgressItem_VM subitem)
    {
        if (SubItems == null)
        {
            // SubItems stays null until the first child is added, so a leaf item exposes null
            // rather than an empty collection.
            SubItems = new();
        }
        // The values are copied when the child is added, e.g. root 16 gives child 14 and
        // grandchild 12. Later changes to the parent's FontSize or Level do not reach children
        // already added.
        subitem.FontSize = FontSize - 2; 
        subitem.Level = Level + 1;
        SubItems.Add(subitem);
    }

    public void Clear()
    {
        if (SubItems != null)
        {
            SubItems.Clear();
        }
        ErrorMessages.Clear();
        InfoMessages.Clear();
        WarningMessages.Clear();
        SuccessMessages.Clear();
    }
}
