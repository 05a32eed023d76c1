/*
 * Base view model for a dialog that assigns one category to a set of list items, chosen as an
 * existing category, a new typed name or none. SaveChanges shows a saving progress state, resolves
 * the chosen option to a category string and hands it to the subclass's DoActualSaving.
 */
using Telbevex.Base.Objects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Telbevex.WpfInterop.List
{
    public abstract class BaseCategoriseListItems_VM : Base_VM
    {
        private bool _IsExisting;
        public bool IsExisting { get { return _IsExisting; } set { _IsExisting = value; RaisePropertyChanged("IsExisting"); } }

        private bool _IsNew;
        public bool IsNew { get { return _IsNew; } set { _IsNew = value; RaisePropertyChanged("IsNew"); } }

        private bool _IsNone;
        public bool IsNone { get { return _IsNone; } set { _IsNone = value; RaisePropertyChanged("IsNone"); } }

        private string _NewText;
        public string NewText { get { return _NewText; } set { _NewText = value; RaisePropertyChanged("NewText"); } }

        private object _SelectedExistingItem;
        public object SelectedExistingItem { get { return _SelectedExistingItem; } set { _SelectedExistingItem = value; RaisePropertyChanged("SelectedExistingItem"); } }

        public ObservableCollection<string> ExistingItems { get; private set; } = new ObservableCollection<string>();

        protected List<Obj> _Selected_Objs;

        protected GenericList_VM source_vm;

        public async Task SaveChanges()
        {
            ProgressHeader = "Saving";
            ProgressCaption = "Saving changes...";
            ProgressVisibility = System.Windows.Visibility.Visible;

            // IsExisting is checked before IsNew, so if both are set the existing choice wins.
            // With IsNone or no flag set, the category passed on is the empty string.
            // SelectedExistingItem must hold a string or null, since it is cast directly.
            string newCategory = "";

            if (IsExisting)
            {
                newCategory = (string)SelectedExistingItem;
            }
            else if (IsNew)
            {
                newCategory = NewText;
            }

            await DoActualSaving(newCategory);
        }

        protected abstract Task DoActualSaving(string newCategory);
    }
}
