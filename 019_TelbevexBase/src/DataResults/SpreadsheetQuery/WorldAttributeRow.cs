/*
 * Holds a header, an XObj view and a list of XObj attributes. The parameterless constructor leaves
 * all three null, while the other sets them from its arguments.
 */
using Telbevex.Base.External;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public class WorldAttributeRow
    {
        public string? header { get; set; }
        public XObj? view { get; set; }
        public List<XObj>? attribs { get; set; }

        public WorldAttributeRow()
        {
        }

        public WorldAttributeRow(string header, XObj view, List<XObj> attribs)
        {
            this.header = header;
            this.view = view;
            this.attribs = attribs;
        }
    }
}
