/*
 * Collects the ids of every descendant folder below a parent by recursing depth-first over
 * parent-to-child links fetched through ERel, so each child's id comes just before its own
 * descendants.
 */
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions;

public static class EFolder
{
    public static List<int> GetChildFolders(DbConn dbAE, int parent_folder_id)
    {
        List<int> grandchildren;
        List<int> result = new List<int>();

        Rel_WBSViewFolders rel = new() { idP = parent_folder_id };

        List<Rel> child_links = ERel.GetMatches_backendOnly(rel, dbAE);
        // A null match list gives an empty result, which is how a folder with no children ends the
        // recursion.
        if (child_links == null) return result;

        foreach (Rel child_link in child_links)
        {
            result.Add(child_link.idC);

            grandchildren = GetChildFolders(dbAE, child_link.idC);
            if (grandchildren != null && grandchildren.Count > 0)
                result.AddRange(grandchildren);
        }

        return result;
    }
}
