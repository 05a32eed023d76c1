namespace Telbevex.Base.Business.Xer;

/// <summary>One PROJWBS row, placed in the WBS tree by <see cref="XerSchedule.From"/>.</summary>
public sealed class XerWbsNode
{
    private readonly List<XerWbsNode> _children = [];

    public int WbsId { get; init; }

    /// <summary>parent_wbs_id as written; null when missing or not a number.</summary>
    public int? ParentWbsId { get; init; }

    public int? ProjId { get; init; }
    public string? Name { get; init; }
    public string? ShortName { get; init; }

    /// <summary>proj_node_flag = Y: the node that stands for the project itself.</summary>
    public bool IsProjectNode { get; init; }

    /// <summary>The child nodes in the file's row order.</summary>
    public IReadOnlyList<XerWbsNode> Children => _children;

    public void AddChild(XerWbsNode child) => _children.Add(child);

    public void RemoveChild(XerWbsNode child) => _children.Remove(child);
}
