/*
 * Abstract base holding the state of a resequencing dialog: a parent object, its list of child
 * objects, an integer relation type and a boolean dialog result, all stored in fields behind
 * get/set method pairs. Subclasses supply error reporting, the mapping from an object to a
 * ResequenceItem for display, and an asynchronous UpdateDatabase that receives an ArrangePanel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.WpfInterop.ResequenceItems;

public abstract class BaseResequence_VM
{
    private List<object> ChildObjs;

    private bool DialogResult;

    private object ParentObj;

    private int RelType;

    public abstract void ErrorEncountered(string msg);

    public abstract ResequenceItem GetItemFromObj(object obj);

    public List<object> ChildObjs_get()
    {
        return this.ChildObjs;
    }

    public void ChildObjs_set(List<object> value)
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

    public object ParentObj_get()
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

    public abstract Task UpdateDatabase(ArrangePanel arrangePanel);
}
