/*
 * Attribute row subtype that only forwards its tuple and image cache to the base constructor,
 * giving the extended list its own row type.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using Tuple5 = Telbevex.Base.CompositeObjects.Tuples.Tuple5_ObjObjIntIntInt;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    internal class AttributeListItemExtended_VM : AttributeListItem_VM
    {
        public AttributeListItemExtended_VM(Tuple5_ObjObjIntIntInt t, Telbevex.WpfInterop.CachedImages ci) 
            : base(t, ci)
        {
        }
    }
}
