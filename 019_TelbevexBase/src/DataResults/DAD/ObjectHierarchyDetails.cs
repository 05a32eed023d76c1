/*
 * Plain holder of settable values: a string of ids, a description, layer, parent and view ids, and
 * two hierarchy strings, one of them named as having no view.
 */
namespace Telbevex.Base.DataResults.DAD;

public class ObjectHierarchyDetails
{
    public string ids
    {
        get; set;
    }

    public string Description
    {
        get; set;
    }

    public int Layer_id
    {
        get; set;
    }

    public int Parent_id
    {
        get; set;
    }

    public int View_id
    {
        get; set;
    }

    public string HierarchyString
    {
        get; set;
    }

    public string HierarchyString_NoView
    {
        get; set;
    }
}
