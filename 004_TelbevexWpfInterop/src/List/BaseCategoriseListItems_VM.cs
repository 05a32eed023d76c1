/*
 * Base view model for choosing one category string. The flags IsExisting, IsNew and IsNone pick
 * the source: an item from ExistingItems, the typed NewText, or neither. Each property raises a
 * change notification. SaveChanges shows the progress state, resolves the flags to a single string
 * and awaits the subclass's DoActualSaving with it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop.List;

public abstract class BaseCategoriseListItems_VM : Base_VM
{
    public ObservableCollection<string> ExistingItems { get; private set; } = new ObservableCollection<string>();

    private bool _IsExisting;
    public bool IsExisting
    {
        get => _IsExisting;
        set
        {
            _IsExisting = value;
            RaisePropertyChanged("IsExisting");
        }
    }

    private bool _IsNew;
    public bool IsNew
    {
        get => _IsNew;
        set
        {
            _IsNew = value;
            RaisePropertyChanged("IsNew");
        }
    }

    private bool _IsNone;
    public bool IsNone
    {
        get => _IsNone;
        set
        {
            _IsNone = value;
            RaisePropertyChanged("IsNone");
        }
    }

    private string _NewText;
    public string NewText
    {
        get => _NewText;
        set
        {
            _NewText = value;
            RaisePropertyChanged("NewText");
        }
    }

    private object _SelectedExistingItem;
    public object SelectedExistingItem
    {
        get => _SelectedExistingItem;
        set
        {
            _SelectedExistingItem = value;
            RaisePropertyChanged("SelectedExistingItem");
        }
    }

    public async Task SaveChanges()
    {
        ProgressHeader = "Saving";
        ProgressCaption = "Saving changes...";
        ProgressVisibility = Visibility.Visible;

        // IsExisting wins if both flags are set. With neither set, as with IsNone, the empty
        // string is passed on. The cast needs SelectedExistingItem to be a string or null.
        string newCategory = "";
        if (IsExisting)
            newCategory = (string)SelectedExistingItem;
        else if (IsNew)
            newCategory = NewText;

        await DoActualSaving(newCategory);
    }

    protected List<Obj> _Selected_Objs;

    protected GenericList_VM source_vm;

    protected abstract Task DoActualSaving(string newCategory);
}
