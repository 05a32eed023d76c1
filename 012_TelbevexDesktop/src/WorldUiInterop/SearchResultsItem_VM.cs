/*
 * Wraps one XObj as a search result row. Name and id are read from the wrapped object on each
 * access, while Location and Type return fixed strings.
 */
using Telbevex.Base.External;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.WorldUiInterop
{
    public class SearchResultsItem_VM
    {
        private MaterialIcon_VM _Icon;

        public XObj _xo { get; set; }

        public string Name
        {
            get { return _xo.D; }
        }

        public string id
        {
            get { return _xo.id.ToString(); }
        }

        public string Location
        {
            get { return "Location"; }
        }

        public string Type
        {
            get { return ""; }
        }

        public MaterialIcon_VM Icon
        {
            get
            {
                if (_Icon == null)
                {
                    // The icon is built on the first request from the object's B and C values
                    // under the DAD_v14 category, then cached so later reads reuse it.
                    _Icon = MaterialIcon_VM.GetIconForXObj(Telbevex.Base.Objects.DbConnInfo.Category.DAD_v14, _xo.B, _xo.C);
                }
                return _Icon;
            }
        }

        public SearchResultsItem_VM(XObj xo, CachedImages ci)
        {
            _xo = xo;
        }
    }
}
