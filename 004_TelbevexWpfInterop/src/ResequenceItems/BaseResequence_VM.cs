/*
 * Abstract view model for a resequencing dialog. Subclasses turn each child object into a
 * ResequenceItem, write the arranged order back to storage, and report errors. The child list,
 * parent object, relation type and dialog result are kept in private fields behind paired get/set
 * methods.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Telbevex.WpfInterop.ResequenceItems;

public abstract class BaseResequence_VM
{
    public abstract ResequenceItem GetItemFromObj(object obj);
    public abstract Task UpdateDatabase(ArrangePanel arrangePanel);
    public abstract void ErrorEncountered(string msg);

    private List<object>? ChildObjs;
    private bool DialogResult;
    private object? ParentObj;
    private int RelType;

    /// <summary>
    /// ResequenceItemsControl.Init reads this list without a null check, so it must be set before
    /// Init runs.
    /// </summary>
    public List<object>? ChildObjs_get()
    {
        return this.ChildObjs;
    }

    public void ChildObjs_set(List<object>? value)
    {
        this.ChildObjs = value;
    }

    public bool DialogResult_get()
    {
        return this.DialogResult;
    }

    public void DialogResult_set(bool value)
    {
        this.DialogResult = value;
    }

    public object? ParentObj_get()
    {
        return this.ParentObj;
    }

    public void ParentObj_set(object value)
    {
        this.ParentObj = value;
    }

    public int RelType_get()
    {
        return this.RelType;
    }

    public void RelType_set(int value)
    {
        this.RelType = value;
    }
}
