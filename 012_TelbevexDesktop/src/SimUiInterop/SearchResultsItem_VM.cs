/*
 * Row view model wrapping one XObj in the search results list. Name and id come from the object,
 * while Location and Type return fixed text. The icon is looked up from the object's B and C on
 * first read and then kept.
 */
using System;

using Telbevex.Base.Objects;
using Telbevex.Base.External;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.SimUiInterop
{
    public class SearchResultsItem_VM
    {
        public XObj _xo { get; set; }
        private MaterialIcon_VM _Icon;

        public string Name { get { return _xo.D; } }
        public string id { get { return _xo.id.ToString(); } }
        public string Location { get { return "Location"; } }
        public string Type { get { return ""; } }
        public MaterialIcon_VM Icon
        {
            get
            {
                // Looked up lazily, so only rows that are actually displayed and bound pay for the
                // lookup.
                if (_Icon == null)
                    _Icon = MaterialIcon_VM.GetIconForXObj(DbConnInfo.Category.ad_data, _xo.B, _xo.C);
                return _Icon;
            }
        }

        public SearchResultsItem_VM(XObj xo, CachedImages ci)
        {
            _xo = xo;
        }
    }
}
