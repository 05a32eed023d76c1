/*
 * View model node for a tree of progress entries. Each node has a title, a tree level, a font size
 * and four message lists sorted by kind. Children are attached through AddSubItem, which derives
 * their font size and level from the parent at that moment. Clear empties the node's own lists and
 * child list without touching the children's contents.
 */
using Telbevex.Base.Threading.Message;
using Telbevex.Base.Threading.Message.Abstract;
using System;
using System.Collections.ObjectModel;

namespace Telbevex.WpfInterop.Progress
{
    public class CommunicateProgressItem_VM : Base_VM
    {
        public int FontSize { get; set; } = 16;
        public int Level {get; set;}
        /// <summary>
        /// Stays null until the first AddSubItem call, so bindings see no collection for a leaf
        /// node.
        /// </summary>
        public ObservableCollection<CommunicateProgressItem_VM> SubItems { get; private set; }
        public ObservableCollection<string> ErrorMessages { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> InfoMessages { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> WarningMessages { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> SuccessMessages { get; set; } = new ObservableCollection<string>();
        public string TitleExplainer { get; set; }

        public CommunicateProgressItem_VM(string title)
        {
            // Title is inherited from Base_VM.
            Title = title;
        }


        public void AddSubItem(CommunicateProgressItem_VM subitem)
        {
            if(SubItems is null)
            {
                SubItems = new ObservableCollection<CommunicateProgressItem_VM>();
            }
            // Font shrinks by 2 per level, so 16 becomes 14, then 12; later changes to the
            // parent's FontSize are not passed down.
            subitem.FontSize = FontSize - 2;
            subitem.Level = Level + 1;
            SubItems.Add(subitem);
        }

        public void Clear()
        {
            // Keeps the same collection instance, so bound views stay attached and just show it
            // empty.
            if(SubItems is not null )
            SubItems.Clear();
            ErrorMessages.Clear();
            InfoMessages.Clear();
            WarningMessages.Clear();
            SuccessMessages.Clear();
        }
        
    }
}
