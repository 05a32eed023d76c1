/*
 * Base view models for a categorised, filterable list. GenericList_VM loads raw tuples from
 * GetItems and turns each into a GenericListItem_VM through GetNewListItem, storing them in
 * AllItems. The matching subset is copied into the observable Children. Categories holds the combo
 * box entries: the LeadingChoices, then "Uncategorised" and the names from GetCategories when
 * there are any. Changing Combo_SelectedIndex or Filter re-runs ApplyCategoryAndFilter, which maps
 * the index to a category and asks each item's MeetsChoice, MeetsCategory and MeetsFilter. Callers
 * await Init or Refresh to build the lists; the constructor leaves the busy state on until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;

namespace Telbevex.WpfInterop.List;

public abstract class GenericListItem_VM : Base_VM
{
    public string CategoryDescription { get; set; }

    public abstract bool MeetsFilter(string filter);

    /// <summary>
    /// Null and the literal string "null" both match every item. "Uncategorised" matches a
    /// CategoryDescription that is null, empty or "(no category)". Any other value needs an exact,
    /// case-sensitive match.
    /// </summary>
    public virtual bool MeetsCategory(string cat)
    {
        if (cat == null)
            return true;

        if (cat == "null")
            return true;

        if (cat == "Uncategorised")
            return CategoryDescription == null || CategoryDescription.Length == 0 || CategoryDescription == "(no category)";

        return CategoryDescription == cat;
    }
}

public abstract class GenericList_VM : Base_VM
{
    public ObservableCollection<string> Categories { get; private set; }
    public ObservableCollection<GenericListItem_VM> Children { get; private set; }

    public Obj _parent;
    public List<GenericListItem_VM> AllItems { get; private set; }
    public GenericListItem_VM _selected;
    public List<GenericListItem_VM> _selecteds { get; set; }

    public string SelectedCategory
    {
        get
        {
            // With the single default leading choice, index 0 and index 1 (the "Uncategorised"
            // entry) both give the empty string. Only index 2 onwards returns a real category
            // name.
            if (Combo_SelectedIndex <= LeadingChoices.Count)
                return "";

            return Categories[Combo_SelectedIndex];
        }
    }

    private int _Combo_SelectedIndex;
    public int Combo_SelectedIndex
    {
        get => _Combo_SelectedIndex;
        set
        {
            _Combo_SelectedIndex = value;
            RaisePropertyChanged("Combo_SelectedIndex");
            // Suppressed while ReloadCategories rebuilds Categories, because RefreshChildren
            // rebuilds AllItems afterwards and filters once. ApplyCategoryAndFilter has no await,
            // so this un-awaited call finishes before the setter returns.
            if (!_disableAutoRefreshOnComboChange)
                ApplyCategoryAndFilter();
        }
    }

    private string _Filter;
    public string Filter
    {
        get => _Filter;
        set
        {
            _Filter = value;
            RaisePropertyChanged("Filter");
            ApplyCategoryAndFilter();
        }
    }

    /// <summary>
    /// Judges items only for the leading choices. ItemsToShow calls it just when the selected index
    /// is below LeadingChoices.Count, passing that index. The default accepts every item.
    /// </summary>
    protected virtual bool MeetsChoice(GenericListItem_VM item, int leadingIndex) => true;

    /// <summary>
    /// These entries open Categories, and their count sets where "Uncategorised" and the real
    /// categories begin.
    /// </summary>
    protected virtual IReadOnlyList<string> LeadingChoices { get; } = new[] { "All" };

    /// <summary>
    /// Override to inject synthetic rows before the loaded items in <see cref="AllItems"/>.
    /// </summary>
    protected virtual IEnumerable<GenericListItem_VM> ExtraItemsFirst()
    {
        return Array.Empty<GenericListItem_VM>();
    }

    /// <summary>
    /// Override to do async work after the main child list is built.
    /// </summary>
    protected virtual Task RefreshPostProcess()
    {
        return Task.CompletedTask;
    }

    protected virtual IEnumerable<GenericListItem_VM> ItemsToShow(string cat)
    {
        int lead = LeadingChoices.Count;
        foreach (GenericListItem_VM item in AllItems)
        {
            // An index at or past the leading choices skips MeetsChoice and relies only on the
            // category match.
            if (Combo_SelectedIndex >= lead || MeetsChoice(item, Combo_SelectedIndex))
            {
                if (item.MeetsCategory(cat))
                {
                    if (Filter != null && Filter.Length > 0)
                    {
                        // The filter is lower-cased before the call, so MeetsFilter overrides
                        // always receive lower-case text.
                        if (item.MeetsFilter(Filter.ToLower()))
                            yield return item;
                    }
                    else
                        yield return item;
                }
            }
        }
    }

    public GenericList_VM(Obj parent)
    {
        _parent = parent;
        AllItems = new List<GenericListItem_VM>();

        Categories = new ObservableCollection<string>();
        Children = new ObservableCollection<GenericListItem_VM>();

        // Busy state is switched off again by the finally blocks in ReloadCategories and
        // RefreshChildren once Init runs.
        Update_Busy_Status(true, "Loading...");
    }

    public async Task Init()
    {
        await Refresh(true);
    }

    public async Task Refresh(bool reloadCategoriesFromServer)
    {
        if (reloadCategoriesFromServer)
        {
            // The flag is reset in finally, so an exception from GetCategories cannot leave
            // automatic refresh switched off.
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

        // Children are rebuilt whether or not categories were reloaded.
        await RefreshChildren();
    }

    // We want to be able to hold onto the Combo_SelectedIndex for as long as it remains valid, and we manage children refresh manually right below.
    // But we only want to reload the categories when needed.
    private bool _disableAutoRefreshOnComboChange;

    private async Task ReloadCategories()
    {
        string? currentCategory = null; // we are going to try to restore the last selected category.

        // Index 0 is not captured, so a selection on the first entry simply falls back to 0 below.
        if (Combo_SelectedIndex > 0 && Combo_SelectedIndex < Categories.Count) // must be a valid index
        {
            currentCategory = Categories[Combo_SelectedIndex]; // grab whatever the last selected category was out of the combobox.
        }

        List<string>? allNewCategories = null;

        try
        {
            Update_Busy_Status(true, "Loading...");
            allNewCategories = await GetCategories(); // get new categories from the server. If there are any, Uncategorised is offered in the dropdown menu as well.
        }
        finally
        {
            Update_Busy_Status(false, "");
        }

        // The rebuild order fixes the index layout. Example: GetCategories returns ["A", " ", "B"]
        // with the default leading choice, giving ["All", "Uncategorised", "A", "B"]. A null or
        // empty result gives just ["All"].
        Categories.Clear();

        foreach (string a in LeadingChoices)
            Categories.Add(a);

        if (allNewCategories != null && allNewCategories.Count > 0)
        {
            Categories.Add("Uncategorised");

            foreach (string categoryDescription in allNewCategories)
            {
                if (categoryDescription != null && categoryDescription.Trim().Length > 0)
                    Categories.Add(categoryDescription);
            }
        }

        if (currentCategory == null)
        {
            Combo_SelectedIndex = 0;
        }
        else
        {
            // The previous selection is restored by name, since its position may have moved. A
            // name that is no longer present resets the index to 0.
            var oldIndex = Categories.IndexOf(currentCategory);

            if (oldIndex > 0) // less than zero not allowed, zero is all
                Combo_SelectedIndex = oldIndex;
            else
                Combo_SelectedIndex = 0;
        }
    }

    private async Task RefreshChildren()
    {
        try
        {
            Update_Busy_Status(true, "Loading...");

            var allNew = await GetItems();

            // One CachedImages instance is shared by every GetNewListItem call in this refresh.
            var cachedImages = new CachedImages();

            // AllItems is replaced by a new list that starts with the ExtraItemsFirst rows, so
            // synthetic rows come before loaded ones.
            AllItems = [.. ExtraItemsFirst()];

            foreach (Tuple5_ObjObjIntIntInt t in allNew)
            {
                AllItems.Add(GetNewListItem(t, cachedImages));
            }

            // Filtering runs first, so RefreshPostProcess overrides see Children already filled.
            await ApplyCategoryAndFilter();
            await RefreshPostProcess();
        }
        finally
        {
            Update_Busy_Status(false, "");
        }
    }

    private async Task ApplyCategoryAndFilter()
    {
        string cat = null;
        int leadingCount = LeadingChoices.Count;
        // With one leading choice, index 0 gives null (all categories), 1 gives "Uncategorised",
        // and 2 or more gives that Categories entry. With several leading choices, every index
        // below the count gives null and MeetsChoice decides instead.
        if (Combo_SelectedIndex == leadingCount)
            cat = "Uncategorised";
        else if (Combo_SelectedIndex > leadingCount)
            cat = Categories[Combo_SelectedIndex];

        // Children is cleared and refilled in place, so bindings to the same collection see the
        // change.
        Children.Clear();

        foreach (GenericListItem_VM item in ItemsToShow(cat))
        {
            Children.Add(item);
        }

        // Runs after every rebuild of Children, including rebuilds triggered by Filter or
        // Combo_SelectedIndex changes.
        AfterFilterApplied();
    }

    protected virtual void AfterFilterApplied() { }

    protected abstract Task<List<Tuple5_ObjObjIntIntInt>> GetItems();

    protected abstract Task<List<string>> GetCategories();

    protected abstract GenericListItem_VM GetNewListItem(Tuple5_ObjObjIntIntInt t, CachedImages ci);

    public abstract void MenuButtonClicked();

    public abstract void RightMouseButtonDown();
}
