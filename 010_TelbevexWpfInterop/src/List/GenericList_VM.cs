/*
 * Base view model for a filterable, categorised list. Refresh can first reload the category list
 * from the subclass's GetCategories. It then rebuilds AllItems from GetItems via GetNewListItem
 * and copies into Children only the rows that pass the selected category and Filter. Changing
 * Combo_SelectedIndex or Filter re-runs that selection over AllItems without reloading, and
 * _disableAutoRefreshOnComboChange suppresses the rerun while categories are rebuilt. Init must be
 * awaited once to load the first data.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.List.UserList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Telbevex.WpfInterop.List
{
    public abstract class GenericList_VM : Base_VM
    {
        #region Variables

        public ObservableCollection<GenericListItem_VM> Children { get; private set; }

        /// <summary>
        /// Every row loaded by the last refresh; Children is the filtered subset of it that the
        /// list shows.
        /// </summary>
        public List<GenericListItem_VM> AllItems { get; private set; }

        public List<GenericListItem_VM> _selecteds { get; set; }

        public ObservableCollection<string> Categories { get; private set; }

        public Obj _parent;

        public GenericListItem_VM _selected;

        private int _Combo_SelectedIndex;

        private string _Filter;

        /// <summary>
        /// True while categories are reloaded, so setting Combo_SelectedIndex there does not filter
        /// the old items; RefreshChildren filters afterwards anyway.
        /// </summary>
        private bool _disableAutoRefreshOnComboChange = false;

        #endregion

        #region Properties

        public string SelectedCategory
        {
            get
            {
                // Index 0 ("All") and index 1 ("Uncategorised") both give an empty string. With
                // Categories ["All","Uncategorised","A"], index 2 gives "A".
                if (Combo_SelectedIndex <= 1)
                    return "";
                else
                    return Categories[Combo_SelectedIndex];
            }
        }

        public int Combo_SelectedIndex
        {
            get { return _Combo_SelectedIndex; }
            set { _Combo_SelectedIndex = value; RaisePropertyChanged("Combo_SelectedIndex"); if (!_disableAutoRefreshOnComboChange) ApplyCategoryAndFilter(); }
        }

        public string Filter
        {
            get { return _Filter; }
            set { _Filter = value; RaisePropertyChanged("Filter"); ApplyCategoryAndFilter(); }
        }

        #endregion

        #region Constructors

        public GenericList_VM(Obj parent)
        {
            _parent = parent;
            AllItems = new List<GenericListItem_VM>();
            Categories = new ObservableCollection<string>();
            Children = new ObservableCollection<GenericListItem_VM>();
            // Starts busy so the view shows loading until the first RefreshChildren clears the
            // busy state in its finally block.
            Update_Busy_Status(true, "Loading...");
        }

        public async Task Init()
        {
            await Refresh(true);
        }

        #endregion

        #region Methods

        #region Async Lifecycle

        public async Task Refresh(bool reloadCategoriesFromServer)
        {
            if (reloadCategoriesFromServer)
            {
                // The try/finally turns auto-refresh back on even if loading the categories
                // throws.
                _disableAutoRefreshOnComboChange = true;
                try
                {
                    await ReloadCategories();
                }
                finally
                {
                    _disableAutoRefreshOnComboChange = false;
                }
            }

            await RefreshChildren();
        }

        private async Task ReloadCategories()
        {
            // Remembers the current choice by name so it can be reselected after the list is
            // rebuilt; null stands for "All" at index 0.
            string categorySelected = null;
            if (Combo_SelectedIndex == 1)
                categorySelected = "";
            else if (Combo_SelectedIndex > 0)
                categorySelected = Categories[Combo_SelectedIndex];

            List<string> cats = null;

            try
            {
                Update_Busy_Status(true, "Loading...");
                cats = await GetCategories();
            }
            finally
            {
                Update_Busy_Status(false, "");
            }

            // Rebuilt as "All", then "Uncategorised" and the non-blank server names, but only when
            // the server returned at least one name. For example, ["A"," ","B"] gives
            // ["All","Uncategorised","A","B"], while an empty or null result leaves just "All".
            Categories.Clear();
            Categories.Add("All");
            if (cats != null && cats.Count > 0)
            {
                Categories.Add("Uncategorised");
                foreach (string c in cats)
                    if (c != null && c.Trim().Length > 0)
                        Categories.Add(c);
            }

            if (categorySelected == null)
                Combo_SelectedIndex = 0;
            else
            {
                // A name no longer present, where IndexOf gives -1, falls back to "All".
                int i = Categories.IndexOf(categorySelected);
                if (i > 0)
                    Combo_SelectedIndex = i;
                else
                    Combo_SelectedIndex = 0;
            }
        }

        private async Task RefreshChildren()
        {
            try
            {
                Update_Busy_Status(true, "Loading...");
                List<Tuple5_ObjObjIntIntInt> tables = await GetItems();

                // One image cache is shared by all rows built in this pass.
                var ci = new CachedImages();

                AllItems = new List<GenericListItem_VM>();
                foreach (Tuple5_ObjObjIntIntInt t in tables)
                {
                    AllItems.Add(GetNewListItem(t, ci));
                }

                await ApplyCategoryAndFilter();

                // Runs after Children is rebuilt, so overrides see the filtered rows; the default
                // does nothing.
                await RefreshPostProcess();
            }
            finally
            {
                Update_Busy_Status(false, "");
            }
        }

        protected virtual async Task RefreshPostProcess()
        {
        }

        #endregion

        #region Virtuals to be Overridden

        protected abstract Task<List<Tuple5_ObjObjIntIntInt>> GetItems();

        protected abstract Task<List<string>> GetCategories();

        protected abstract GenericListItem_VM GetNewListItem(Tuple5_ObjObjIntIntInt t, CachedImages ci);

        public abstract void MenuButtonClicked();

        public abstract void RightMouseButtonDown();

        #endregion

        #region Standard Methods

        private async Task ApplyCategoryAndFilter()
        {
            // Index 1 maps to "Uncategorised", which MeetsCategory treats as rows without a
            // category. Null at index 0 lets every row through.
            string categorySelected = null;
            if (Combo_SelectedIndex == 1)
                categorySelected = "Uncategorised";
            else if (Combo_SelectedIndex > 0)
                categorySelected = Categories[Combo_SelectedIndex];

            Children.Clear();
            foreach (GenericListItem_VM l in AllItems)
            {
                if (l.MeetsCategory(categorySelected))
                {
                    if (Filter != null && Filter.Length > 0)
                    {
                        // The filter is lowercased once here, so MeetsFilter overrides compare
                        // against lowercase text.
                        if (l.MeetsFilter(Filter.ToLower()))
                            Children.Add(l);
                    }
                    else
                        Children.Add(l);
                }
            }
        }
        #endregion

        #endregion
    }
}
