namespace Telbevex.Base.Business.Xer;

/// <summary>One P6 task to import as a work package under the node with key <paramref name="NodeKey"/> (0: the project itself).</summary>
public sealed record XerImportTask(string TaskCode, string? Name, int NodeKey, DateTime Start, DateTime Finish, double? DurationDays);

/// <summary>
/// What a P6 schedule imports as: its WBS as folders (<see cref="Nodes"/>, parents before
/// children) and its tasks as work packages, with a count of the tasks left out and why.
/// </summary>
public sealed record XerWbsImportPlan(
    IReadOnlyList<XerImportNode> Nodes,
    IReadOnlyList<XerImportTask> Tasks,
    int SkippedNoCode,
    int SkippedNoDates,
    int SkippedDuplicateCode)
{
    /// <summary>
    /// The WBS nodes keyed by wbs_id. A project node stands for the project, so it is not a folder
    /// and its children, like every other root, get parent key 0. A task is kept when it has a
    /// code and both planned dates, and only the first task with a code is kept. A task whose WBS
    /// node is not a folder goes under the project.
    /// </summary>
    public static XerWbsImportPlan From(XerSchedule schedule)
    {
        ArgumentNullException.ThrowIfNull(schedule);

        List<XerImportNode> nodes = [];
        HashSet<int> folderIds = [];
        // Depth first with an explicit stack, children in file order; the set stops a node being
        // visited twice.
        Stack<(XerWbsNode Node, int ParentKey)> stack = new();
        for (int i = schedule.WbsRoots.Count - 1; i >= 0; i--)
            stack.Push((schedule.WbsRoots[i], 0));
        while (stack.Count > 0)
        {
            var (node, parentKey) = stack.Pop();
            int key = parentKey;
            if (!node.IsProjectNode)
            {
                if (!folderIds.Add(node.WbsId))
                    continue;
                nodes.Add(new XerImportNode(node.WbsId, parentKey, node.Name ?? node.ShortName ?? node.WbsId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                key = node.WbsId;
            }
            for (int i = node.Children.Count - 1; i >= 0; i--)
                stack.Push((node.Children[i], key));
        }

        List<XerImportTask> tasks = [];
        HashSet<string> codes = new(StringComparer.Ordinal);
        int noCode = 0, noDates = 0, duplicate = 0;
        foreach (XerActivity activity in schedule.Activities)
        {
            if (string.IsNullOrWhiteSpace(activity.TaskCode))
                noCode++;
            else if (activity.PlannedStart is not DateTime start || activity.PlannedFinish is not DateTime finish)
                noDates++;
            else if (!codes.Add(activity.TaskCode))
                duplicate++;
            else
                tasks.Add(new XerImportTask(activity.TaskCode, activity.Name,
                    activity.WbsId is int wbs && folderIds.Contains(wbs) ? wbs : 0,
                    start, finish, activity.PlannedDurationDays));
        }

        return new XerWbsImportPlan(nodes, tasks, noCode, noDates, duplicate);
    }
}
