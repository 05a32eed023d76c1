/*
 * Variant of the attribute list view model built with no control and no context object, always as
 * an attribute list. It produces AttributeListItemExtended_VM rows and replaces the post-refresh
 * step with an empty one.
 */
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using Tuple5 = Telbevex.Base.CompositeObjects.Tuples.Tuple5_ObjObjIntIntInt;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    public class AttributeListExtended_VM : AttributeList_VM
    {
        public AttributeListExtended_VM() : base(null, null, true)
        {
        }

        protected override GenericListItem_VM GetNewListItem(Tuple5_ObjObjIntIntInt t, Telbevex.WpfInterop.CachedImages ci)
        {
            return new AttributeListItemExtended_VM(t, ci);
        }

        protected override async Task RefreshPostProcess()
        {
        }
    }
}
