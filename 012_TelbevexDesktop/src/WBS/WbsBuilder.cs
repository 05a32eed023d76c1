/*
 * Turns a tree of suggested nodes into stored WBS folders and work packages under a project or
 * team, one awaited tool call at a time. Each root starts at level 1 with the project or team as
 * its parent. Nodes above the last level become folders whose new id parents their children one
 * level deeper. Nodes at the last level become work packages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.WBS
{
public static class WBSBuilder
{
	public static async Task BuildFromSuggestionAsync(
	List<WBSSuggestionNode> rootNodes,
	Obj projOrTeam,
	int levelCount)
	{
		var parentId = projOrTeam.id;

		foreach (var node in rootNodes)
		{
			await CreateNodeAsync(node, parentId, 1, levelCount, projOrTeam);
		}
	}

	private static async Task CreateNodeAsync(
		WBSSuggestionNode node,
		int parentId,
		int currentLevel,
		int levelCount,
		Obj projOrTeam)
	{
		// With levelCount 3, levels 1 and 2 make folders and level 3 makes work packages. A
		// levelCount of 1 or less makes every root a work package, and its children are skipped.
		if (currentLevel >= levelCount)
		{
			await CreateWorkPackageAsync(node.Name, parentId, projOrTeam);
		}
		else
		{
			// The new folder's id becomes the parent for every child, so each folder must exist
			// before its children are created; a folder that failed takes no children.
			var folderId = await CreateFolderAsync(node.Name, parentId, currentLevel);
			if (node.Children is not null && folderId > 0)
			{
				foreach (var child in node.Children)
				{
					await CreateNodeAsync(child, folderId, currentLevel + 1, levelCount, projOrTeam);
				}
			}
		}
	}

	private static async Task<int> CreateFolderAsync(string name, int parentId, int level)
	{
		// The tool result's Value is used as the new folder's id, and the caller only recurses
		// when it is above zero.
		return (await GeneralContext.Tools.Execute(
			new Telbevex.L4.Toolbox.AE.Tools.Wbs.CreateWbsFolderTool(),
			new Telbevex.L4.Toolbox.AE.Tools.Wbs.CreateWbsFolderInput(name, parentId, level))).Value;
	}

	private static async Task CreateWorkPackageAsync(string name, int parentFolderId, Obj projOrTeam)
	{
		await GeneralContext.Tools.Execute(
			new Telbevex.L4.Toolbox.AE.Tools.Wbs.CreateWbsWorkPackageTool(),
			new Telbevex.L4.Toolbox.AE.Tools.Wbs.CreateWbsWorkPackageInput(name, parentFolderId, projOrTeam));
	}
}
}
