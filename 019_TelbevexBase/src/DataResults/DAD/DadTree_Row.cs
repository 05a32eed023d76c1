/*
 * Extends XObj with one settable flag, HasChildren.
 */
using Telbevex.Base.External;

namespace Telbevex.Base.DataResults.DAD;

public class DADTree_Row : XObj
{
    public bool HasChildren
    {
        get;
        set;
    }
}
