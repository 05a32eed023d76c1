/*
 * A pivot node with a pt_id and four properties that JSON leaves out; GetRawValues joins the raw
 * values from the root down to this node.
 */
using Newtonsoft.Json;

using Telbevex.Base;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Base.DataResults;

#nullable enable
namespace Telbevex.Base.MobileUser
{
    public class PivotNode_ForMobile : PivotNode_VM
    {
        public int pt_id { get; set; }

        [JsonIgnore]
        public int? CappedTotalRows { get; set; }

        [JsonIgnore]
        public object? GlyphColor { get; set; }

        [JsonIgnore]
        public string? ParentHierarchy { get; set; }

        [JsonIgnore]
        public object? ChangeSet { get; set; }

        public PivotNode_ForMobile() : base()
        {

        }

        public string? GetRawValues()
        {
            // Recursion stops at the first parent that is not of this type; a root "A" with a
            // child "B" gives "A", then Delim1, then "B".
            if (ParentNode is PivotNode_ForMobile parent)
                return parent.GetRawValues() + Telbevex.Base.TelbevexConstants.Delim1 + RawAttribValue;
            else
                return RawAttribValue;
        }
    }
}
